/*
 * Follows each card thrown in a four-player trick game and updates the shared ai state that later
 * card choices read. CardThrownByPlayer records the teammate's and opponents' suits while a suit
 * is being watched and counts down the trumps still in play. When the fourth card lands, it
 * settles the trick into ai.pToPlay, ai.pNotPlay, the trump-lead counter and the highest unplayed
 * rank per suit in ai.pHigh. Subclasses pick the card to play through GetCardToPlayForPlayer,
 * working from the same ai fields.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;


namespace JalvaNor.Bulldog.Game.Kleurenwiezen
{
	public abstract class KleurenwiezenAIBase
	{
		/// <summary>
		/// Suit being watched. While it is not NONE, other players' suits are recorded, and it goes
		/// back to NONE once the teammate and both opponents have played.
		/// </summary>
		protected SUIT _suitToFollow;
		/// <summary>
		/// Suit the teammate played while watching. NONE means the teammate has not played yet.
		/// </summary>
		protected SUIT _teamMate;
		/// <summary>
		/// Opponent suits in throw order. It is set to null after each watch, so a new list must be
		/// assigned before _suitToFollow is set again, or the Add below throws.
		/// </summary>
		protected List<SUIT> _opponents;
		/// <summary>
		/// When true, the next completed trick may clear ai.pToPlay. It is then reset, so it
		/// applies to one trick only.
		/// </summary>
		protected bool _checkTrickWon;

		protected KleurenwiezenAI ai;
		protected ClassicCardGameManager ccgManager;

		public KleurenwiezenAIBase(KleurenwiezenAI ai, ClassicCardGameManager ccgManager)
		{
			this.ai = ai;
			this.ccgManager = ccgManager;
		}

		public abstract IRegionObject GetCardToPlayForPlayer(CobraPlayer p, List<IRegionObject> tableCards);

		/// <summary>
		/// tableCards is expected in play order with index 0 as the lead. The trick is settled only
		/// when it holds four cards.
		/// </summary>
		public virtual void CardThrownByPlayer(IRegionObject card, CobraPlayer thrower, List<IRegionObject> tableCards)
		{
			Log("CardThrownByPlayer: suitToFollow: " + _suitToFollow + ", thrower: " + thrower.IsMe());

			ClassicCard clCard = (ClassicCard)card.GetData();
			if (_suitToFollow != SUIT.NONE && !thrower.IsMe())
			{
				if (ccgManager.AreTeamMates(ccgManager.Me, thrower))
				{
					_teamMate = clCard.Suit;
				}
				else
				{
					_opponents.Add(clCard.Suit);
				}

				// Fires once the teammate and both opponents have answered the watched suit. Two
				// opponents that both left it add two rounds to the trump counter, and a teammate
				// who left it makes that suit ai.pToPlay.
				if (_opponents.Count == 2 && _teamMate != SUIT.NONE)
				{
					int countDifferent = 0;
					foreach (SUIT suit in _opponents)
					{
						if (suit != _suitToFollow)
							countDifferent++;
					}

					if (countDifferent == 2)
					{
						//Volg troef: verwittigt de AI de einde van de kleuren?
						ai.pNumRoundsPlayedTrump += 2;
					}

					if (_teamMate != _suitToFollow)
						ai.pToPlay = _teamMate;

					_suitToFollow = SUIT.NONE;
					_opponents = null;
					_teamMate = SUIT.NONE;
				}
			}

			// Every trump counts here, mine included, so pNumTrumpsInPlay minus the trumps in my
			// hand gives the trumps others may still hold.
			if (clCard.Suit == ai.pTroef)
			{
				ai.pNumTrumpsInPlay--;

				Log("verminder het aantal troeven dat in het spel overblijft voor speler: " + ccgManager.Me.Name() +
				". nu zijn er nog " + ai.pNumTrumpsInPlay + " in het spel beschikbaar.");
			}

			if (tableCards.Count == 4)
			{
				Log("CardThrownByPlayer: tableCards.Count == 4");

				// The first listed teammate is used to tell my side from the opponents.
				CobraPlayer teamPlayer = ccgManager.GetTeamMatesByPlayer(ccgManager.Me)[0].Player;
				IRegionObject cardPlayed = tableCards[0];
				ClassicCard cardPlayedClCard = (ClassicCard)cardPlayed.GetData();
				IRegionObject winningCard = Utils.GetWinningCard(tableCards, ai.pTroef);
				ClassicCard winningClCard = (ClassicCard)winningCard.GetData();
				bool trickWon = (winningCard.GetOwner().Id() == ccgManager.Me.Id()
					|| winningCard.GetOwner().Id() == teamPlayer.Id());

				if (_checkTrickWon)
				{
					//rusten in contratrondes
					if (!trickWon)
					{
						Log("pToPlay wordt: NONE, Indien slag niet gehaald (ook niet door medespeler) dan pToPlay=null");
						ai.pToPlay = SUIT.NONE;
					}

					List<IRegionObject> hand = ccgManager.GetRegion(ccgManager.Me, "hand").GetRegionObjectList();
					int nbTroefInHand = Utils.CountCardsOfSuit(hand, ai.pTroef);
					// For example, 3 trumps in play with 3 in my hand gives 0, so nobody else can
					// trump and the preference is dropped.
					if (ai.pNumTrumpsInPlay - nbTroefInHand <= 0)
					{
						Log("pToPlay wordt: NONE, indien pNbTrump-eigenTroef <= 0 dan pToPlay=null");
						ai.pToPlay = SUIT.NONE;
					}

					_checkTrickWon = false;
				}

				// Covers a lead by me or by an opponent. The loop finds the teammate's card and
				// stops there.
				if (tableCards[0].GetOwner().Id() != teamPlayer.Id())
				{
					foreach (IRegionObject tableCard in tableCards)
					{
						if (tableCard.GetOwner().Id() == teamPlayer.Id())
						{
							ClassicCard teamMatePlayedCard = (ClassicCard)tableCard.GetData();

							if (teamMatePlayedCard.Suit != cardPlayedClCard.Suit)
							{
								if (cardPlayedClCard.Suit != ai.pTroef)
								{
									int nbTroefInHand = Utils.CountCardsOfSuit(ccgManager.GetRegion(ccgManager.Me, "hand").GetRegionObjectList(), ai.pTroef);
									if (ai.pNumTrumpsInPlay - nbTroefInHand > 0)
									{
										Log("pToPlay wordt: " + cardPlayedClCard.Suit + " voor speler: " + ccgManager.Me.Name()
										+ ", reden: Indien medespeler de gespeelde soort niet heeft EN pNbTrump - eigen aantal troefkaarten > 0: pToPlay = deze soort (voor zover deze soort niet troef is).");
										ai.pToPlay = cardPlayedClCard.Suit;
									}
								}

								// If opponents took the trick, a preference just set for the led
								// suit is undone.
								CobraPlayer winningPlayer = winningCard.GetOwner();
								if (winningPlayer.Id() != ccgManager.Me.Id()
									&& winningPlayer.Id() != teamPlayer.Id()
									&& ai.pToPlay == cardPlayedClCard.Suit)
								{
									ai.pToPlay = SUIT.NONE;
									Log("pToPlay wordt: " + ai.pToPlay + " voor speler: " + ccgManager.Me.Name()
									+ ", reden: Indien medespeler de gespeelde soort niet heeft EN de slag is niet voor jullie EN pToPlay == deze soort > pToPlay = null.");
								}
							}

							break;
						}

					}
				}

				else
				{
					//player is teammate, check if playing tricks
					if (cardPlayedClCard.Suit != ai.pTroef)
					{
						ai.pToPlay = cardPlayedClCard.Suit;
						Log("pToPlay wordt: " + ai.pToPlay + " voor speler: " + ccgManager.Me.Name()
						+ ", reden: Indien soort werd uitgekomen door medespeler: pToPlay = deze soort (voor zover het niet troef is).");
					}
				}

				// Runs after the steps above and overrides them. pHigh still holds its value from
				// before this trick, so this catches a win with a card below the highest unplayed
				// rank.
				if (trickWon && (winningClCard.Suit != ai.pTroef) && winningClCard.Rank != ai.pHigh[winningClCard.Suit])
				{
					ai.pToPlay = winningClCard.Suit;
					Log("pToPlay wordt: " + ai.pToPlay + " voor speler: " + ccgManager.Me.Name()
					+ ", reden: Indien jullie de slag gehaald hebben zonder pHigh of gekocht: pToPlay = deze soort (voor zover het niet troef is).");
				}

				// Only an opponent's lead that my side lost marks the winning non-trump suit to
				// avoid.
				if (cardPlayed.GetOwner().Id() != ccgManager.Me.Id() &&
					cardPlayed.GetOwner().Id() != teamPlayer.Id() && !trickWon)
				{
					if (winningClCard.Suit != ai.pTroef)
					{
						ai.pNotPlay = winningClCard.Suit;
						Log("pNotPlay wordt: " + ai.pNotPlay + " voor speler: " + ccgManager.Me.Name()
						+ ", reden: Indien uitgekomen door tegenstanders en slag is niet voor jullie: pNotPlay = deze soort (voor zover het niet troef is).");
					}
				}

				// Winning a trick led in the avoided suit lifts the avoidance.
				if (cardPlayedClCard.Suit == ai.pNotPlay && trickWon)
				{
					ai.pNotPlay = SUIT.NONE;
					Log("pNotPlay wordt: " + ai.pNotPlay + " voor speler: " + ccgManager.Me.Name()
					+ ", reden: Indien uitgekomen soort = pNotPlay en slag is voor jullie: pNotPlay = null");
				}

				if (cardPlayedClCard.Suit == ai.pTroef)
				{
					ai.pNumRoundsPlayedTrump += 1;
					Log("pNumRoundsPlayedTrump wordt: "  + ai.pNumRoundsPlayedTrump + " voor speler: " + ccgManager.Me.Name()
						+ ", reden: Troef uitgekomen");

					if (cardPlayed.GetOwner().Id() == ccgManager.Me.Id()) // I'm the first player to play this round
					{
						List<CobraPlayer> opponents = ccgManager.GetOpponents(ccgManager.Me);
						int numOtherSuits = 0;

						foreach (IRegionObject trickCard in tableCards)
						{
							foreach (CobraPlayer opplayer in opponents)
							{
								if (trickCard.GetOwner().Id() == opplayer.Id())
								{
									ClassicCard opplayerCard = (ClassicCard)trickCard.GetData();
									if (opplayerCard.Suit != ai.pTroef)
										numOtherSuits++;

									break;
								}
							}
						}


						// Both opponents played a non-trump card on this player's trump
						// lead, so the counter gets two more on top of the one added above.
						if (numOtherSuits == 2)
						{
							ai.pNumRoundsPlayedTrump += 2;
							Log("pNumRoundsPlayedTrump wordt: " + ai.pNumRoundsPlayedTrump + " voor speler: " + ccgManager.Me.Name()
								+ ", reden: Troef uitgekomen en beide tegenstanders konden niet volgen.");
						}
					}
				}

				#region pHigh update
				// A copy is sorted so that tableCards keeps its play order with the lead at index
				// 0. Sorting descending lets a run of top cards step pHigh down in turn. For
				// example, with pHigh 13 and both 13 and 12 on the table, 13 sets it to 12 and
				// then 12 sets it to 11.
				List<IRegionObject> tableCardsCloned = new List<IRegionObject>(tableCards);
				tableCardsCloned.Sort(delegate(IRegionObject x, IRegionObject y) {return (((ClassicCard)y.GetData()).InternalValue).CompareTo(((ClassicCard)x.GetData()).InternalValue);});
				foreach (IRegionObject roCard in tableCardsCloned)
				{
					ClassicCard roClCard = (ClassicCard)roCard.GetData();
					if(ai.pHigh[roClCard.Suit] == roClCard.Rank)
					{
						// Rank 1 steps down to 13, so 1 is treated as above 13.
						if(ai.pHigh[roClCard.Suit] == 1)
							ai.pHigh[roClCard.Suit] = 13;
						else
							ai.pHigh[roClCard.Suit] = ai.pHigh[roClCard.Suit] - 1;

						Log("nieuwe pHigh voor speler: " + thrower.Name() + " > suit: " + roClCard.Suit + ", rank: " + ai.pHigh[roClCard.Suit]);
					}
				}
				#endregion
			}
		}

		/// <summary>
		/// The prefix marks AI lines in the shared debug console.
		/// </summary>
		protected void Log(string message)
		{
			DebugConsole.Log(" === AI: " + message);
		}
	}
}
