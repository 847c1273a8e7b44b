/*
 * Gathers shared static helpers for Presidenten: deal patterns, switching card input on and off,
 * checking cards against the table pile, value searches over card lists and play-type checks. The
 * input helpers set CanDropCards on the table and hand regions. They rely on the static Game and
 * AdjustCardsToPlay, which must be assigned before use. GetValidCards builds on GetAmountWithValue
 * and GetSameValueCards to compare how many cards of one value lie on the table with what a hand
 * can match.
 */
namespace JalvaNor.Bulldog.Game.Presidenten.Utils
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using JalvaNor.Cobra.Core.Model;
	using JalvaNor.Cobra.Game.Manager.Classic;
	using JalvaNor.Cobra.Game.View.Region;
	using JalvaNor.Cobra.Game.View.RegionObject;

	public static class Util
	{
		/// <summary>
		/// Used without a null check by both input helpers, so it must be set before they run.
		/// </summary>
		public static PresidentenGame Game;
		/// <summary>
		/// Optional callback invoked when play is enabled; it decides which hand cards become
		/// playable.
		/// </summary>
		public static Action AdjustCardsToPlay;

		public static int[] GetDealPattern(int players)
		{
			switch (players)
			{
				case 4:
					return new int[] { 4, 5, 4 };
				case 5:
					return new int[] { 3, 4, 3, 1 };
				case 6:
					return new int[] { 3, 2, 3, 1 };
				case 7:
					return new int[] { 2, 3, 2, 1 };
			}

			// Only 4 to 7 players have a pattern; any other count logs an error and returns null,
			// which callers must handle.
			DebugConsole.LogError("Invalid number of players, cannot provide legit deal pattern.");
			return null;
		}

		public static void EnableCardPlay(ClassicCardGameManager manager, bool enable)
		{
			if (manager == null)
			{
				DebugConsole.LogError("Invalid manager passed on when enabinge/disabling player input");
			}
			else
			{
				manager.GetRegion("table").GetData().CanDropCards = enable;
				// Enabling only opens the table and leaves card selection to the callback;
				// disabling also greys out every card in the local player's hand.
				if (enable)
				{
					if (AdjustCardsToPlay != null)
						AdjustCardsToPlay();
				}
				else
				{
					IRegion handRegion = manager.GetRegion(manager.Me, "hand");
					if (handRegion != null)
					{
						List<IRegionObject> cardsInHand = handRegion.GetRegionObjectList();
						foreach (IRegionObject card in cardsInHand)
						{
							Game.EnableCard(card, false);
						}
					}
				}
			}
		}

		public static void EnableCardSwap(ClassicCardGameManager manager, CobraPlayer target, bool disable = false)
		{
			if (manager == null)
			{
				DebugConsole.LogError("Invalid manager passed on when enabinge/disabling player input");
				return;
			}
			else
			{
				// The disable flag affects only the target's hand: the table always refuses drops,
				// and every local hand card is enabled either way.
				manager.GetRegion(target, "hand").GetData().CanDropCards = !disable;
				manager.GetRegion("table").GetData().CanDropCards = false;
			}

			IRegion handRegion = manager.GetRegion(manager.Me, "hand");
			if (handRegion != null)
			{
				List<IRegionObject> cardsInHand = handRegion.GetRegionObjectList();
				foreach (IRegionObject card in cardsInHand)
				{
					Game.EnableCard(card, true);
				}
			}
		}

		public static List<IRegionObject> GetValidCards(CobraPlayer player, List<IRegionObject> tableCards, List<IRegionObject> cardsInHand, RoomData roomData)
		{
			if (tableCards.Count == 0)
			{
				// With an empty table the hand list itself is returned, not a copy.
				return cardsInHand;
			}

			// checking if there is something under the current card in case of Stacks rule
			IRegionObject tableCardUnder = tableCards[0];
			int valueUnder = tableCardUnder.GetData().Value;
			int depth = 0;
			// AddIfSameValue counts matching cards from any owner; otherwise only those laid by
			// the owner of the card being measured.
			if (roomData.ContainsRule(Rules.AddIfSameValue))
			{
				depth = GetAmountWithValue(tableCards, valueUnder);
			}
			else
			{
				depth = GetAmountWithValue(tableCards, valueUnder, tableCardUnder.GetOwner());
			}

			IRegionObject tableCard = tableCards[tableCards.Count - 1];
			int lastValue = tableCard.GetData().Value;
			int topDepth = 0;
			if (roomData.ContainsRule(Rules.AddIfSameValue))
			{
				topDepth = GetAmountWithValue(tableCards, lastValue);
			}
			else
			{
				topDepth = GetAmountWithValue(tableCards, lastValue, tableCard.GetOwner());
			}

			// A player who owns the top card may only add more of the same value, and only when
			// the top group is smaller than the bottom group or both share one value.
			if (tableCard.GetOwner() == player)
			{
				if (topDepth < depth || (valueUnder == lastValue))
				{
					// no depth rule or we can lay on top of the pile
					return GetSameValueCards(lastValue, cardsInHand);
				}

				return new List<IRegionObject>(); // no valid card to play
			}

			// AllowSameValue lets equal values beat the top card; otherwise a card must be
			// strictly higher.
			List<IRegionObject> cardsToPlayOn = cardsInHand.FindAll(card =>
				roomData.ContainsRule(Rules.AllowSameValue) ? card.GetData().Value >= lastValue : card.GetData().Value > lastValue);

			// Walking backward keeps RemoveAt from skipping entries, and each value group smaller
			// than the top group is dropped. For example, a pair of 7s from another player gives
			// topDepth 2, so a hand of 8, 9, 9 keeps only the two 9s.
			for (int i = cardsToPlayOn.Count - 1; i >= 0; i--)
			{
				int cardsAvailableWithValue = GetAmountWithValue(cardsToPlayOn, cardsToPlayOn[i].GetData().Value);
				if (cardsAvailableWithValue < topDepth)
				{
					cardsToPlayOn.RemoveAt(i);
				}
			}

			return cardsToPlayOn;
		}

		public static List<IRegionObject> GetSameValueCards(int value, List<IRegionObject> cardsInHand)
		{
			List<IRegionObject> cards = cardsInHand.FindAll(card => card.GetData().Value == value);

			return cards;
		}

		public static int GetHighestValue(List<IRegionObject> cards)
		{
			IRegionObject card = GetHighestValueCard(cards);
			if (card != null)
				return card.GetData().Value;

			return 0;
		}

		public static int GetHighestValue(List<IRegionObject> cards, int lowerThan)
		{
			IRegionObject card = GetHighestValueCard(cards, lowerThan);
			if (card != null)
				return card.GetData().Value;

			return 0;
		}

		public static IRegionObject GetHighestValueCard(List<IRegionObject> cards)
		{
			// Starts at 0 with a strict comparison, so cards valued 0 or less are never picked and
			// the first of equal highest cards wins; an empty list gives null, which
			// GetHighestValue turns into 0.
			int highestValue = 0;
			IRegionObject highestCard = null;
			foreach (IRegionObject card in cards)
			{
				if (card.GetData().Value > highestValue)
				{
					highestValue = card.GetData().Value;
					highestCard = card;
				}
			}

			return highestCard;
		}

		public static IRegionObject GetHighestValueCard(List<IRegionObject> cards, int lowerThan)
		{
			int highestValue = 0;
			IRegionObject highestCard = null;
			foreach (IRegionObject card in cards)
			{
				int value = card.GetData().Value;
				// Only values strictly below lowerThan qualify.
				if (value > highestValue && value < lowerThan)
				{
					highestValue = card.GetData().Value;
					highestCard = card;
				}
			}

			return highestCard;
		}

		public static int GetLowestValue(List<IRegionObject> cards)
		{
			int lowestValue = -1;
			foreach (IRegionObject card in cards)
			{
				// The -1 start is replaced by the first card, and any running value of 0 or less
				// is replaced by the next card. Values 5, 3, 8 give 5, then 3, then stay 3; an
				// empty list returns -1.
				if (lowestValue <= 0)
				{
					lowestValue = card.GetData().Value;
				}
				else if (card.GetData().Value < lowestValue)
				{
					lowestValue = card.GetData().Value;
				}
			}

			return lowestValue;
		}

		public static IRegionObject GetLowestValueCard(List<IRegionObject> cards)
		{
			int lowestValue = -1;
			IRegionObject lowestCard = null;
			foreach (IRegionObject card in cards)
			{
				// Same seeding as GetLowestValue; an empty list returns null, and the first of
				// equal lowest cards is kept.
				if (lowestValue <= 0 || card.GetData().Value < lowestValue)
				{
					lowestValue = card.GetData().Value;
					lowestCard = card;
				}
			}

			return lowestCard;
		}

		public static int GetAmountWithValue(List<IRegionObject> cards, int value, CobraPlayer owner = null)
		{
			int amount = 0;
			foreach (IRegionObject card in cards)
			{
				if (card.GetData().Value == value)
				{
					// A null owner counts every card with the value; otherwise owners are compared
					// with ==.
					if (owner != null)
					{
						if (card.GetOwner() == owner)
						{
							amount++;
						}
					}
					else
					{
						amount++;
					}
				}
			}

			return amount;
		}

		public static bool IsSinglePlayer()
		{
			return GameManager.Singleton.GamePlayType == GameManager.PlayType.SINGLE_PLAYER;
		}

		public static bool IsInvitePlay()
		{
			return GameManager.Singleton.GamePlayType == GameManager.PlayType.INVITE_PLAY;
		}

		public static bool IsQuickPlay()
		{
			return GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY;
		}

        /// <summary>
        /// Starts an iTween scale of obj to the given scale with easeOutExpo easing, waiting delay
        /// seconds and running for duration seconds.
        /// </summary>
        public static void ScaleTo(GameObject obj, Vector3 scale, float delay, float duration)
		{
			iTween.ScaleTo(obj, iTween.Hash(new object[] {
					"easeType", "easeOutExpo",
					"time", duration,
					"scale", scale,
					"delay", delay
				}));
		}
	}
}
