/*
 * Plays and scores a trick contract in which only the trick numbers listed in the points-per-trick
 * map carry points, with tricks counted from 1. UpdatePlayedCards advances the trick counter and
 * adds the listed points to each scored trick's winner in a per-player total, which GetPoints
 * reads back. GetBestMove checks the same counter to decide when to avoid winning a trick.
 */
using UnityEngine;
using System.Collections.Generic;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.KingenGame.Contracts
{
    public class NoSpecificTrickContract : LowTrickCountContract
    {
		protected Dictionary<int, int> _pointsPerTrick;
		/// <summary>
		/// The 1-based number of the trick in progress. It is both the lookup key into
		/// _pointsPerTrick and the value GetBestMove checks.
		/// </summary>
		protected int _currentTrick = 1;
		/// <summary>
		/// Latch that makes a finished trick count once, even if UpdatePlayedCards sees the same
		/// full table again. The first call that sees an unfinished round sets it again.
		/// </summary>
		protected bool _newTrick = true;
		protected Dictionary<int, int> _playerPoints = new Dictionary<int, int>();

		/// <summary>
		/// The base multiplier is fixed at 1 because the points come from _pointsPerTrick instead.
		/// </summary>
		public NoSpecificTrickContract(ClassicCardGameManager ccgManager, Dictionary<int, int> pointsPerTrick) : base (ccgManager, 1)
		{
			_pointsPerTrick = pointsPerTrick;
		}

		public override IRegionObject GetBestMove (List<IRegionObject> cards, List<IRegionObject> tableCards)
		{
			List<IRegionObject> validCards = GetValidCards (cards, tableCards);
			if (validCards.Count == 1)
			{
				return validCards [0];
			}

			List<IRegionObject> possibleCards = new List<IRegionObject> ();
			// Only scored tricks get the trick-avoiding choice. On other tricks possibleCards
			// stays empty, so the highest-card fallback below applies.
			if (_pointsPerTrick.ContainsKey (_currentTrick))
			{
				if (tableCards.Count > 0)
				{
					SUIT currentSuit = ((ClassicCard)validCards [0].GetData ()).Suit;
					ClassicCard winningCard = (ClassicCard)GetWinningCard (tableCards).GetData ();
					if (currentSuit == winningCard.Suit)
					{
						Debug.Log ("Find lower card.");
						possibleCards = ContractUtil.GetHighestValueCards (validCards, winningCard.InternalValue);
						if (possibleCards.Count == 0)
						{
							// A table holding one card for each other player means this player
							// plays last.
							if (tableCards.Count == GameManager.Singleton.CurrentRoom.Players.Count - 1)
							{
								Debug.Log ("Find highest card.");
								possibleCards = ContractUtil.GetHighestValueCards (validCards, int.MaxValue);
							}	
							else
							{
								Debug.Log ("Find lowest card.");
								possibleCards = ContractUtil.GetLowestValueCards (validCards, int.MinValue);
							}
						}
					}
				}
				else
				{
					Debug.Log ("Find lowest card.");
					possibleCards = ContractUtil.GetLowestValueCards (validCards, int.MinValue);
				}
			}

			if (possibleCards.Count == 0)
			{
				Debug.Log ("Find highest card.");
				possibleCards = ContractUtil.GetHighestValueCards (validCards, int.MaxValue);
			}

			int randomIndex = Random.Range (0, possibleCards.Count);
			return possibleCards [randomIndex];
		}

		public override int GetPoints (CobraPlayer player)
		{
			if (_playerPoints.ContainsKey (player.Id()))
			{
				return _playerPoints [player.Id ()];
			}

			return 0;
		}

		public override void UpdatePlayedCards (List<IRegionObject> tableCards)
		{
			base.UpdatePlayedCards (tableCards);

			if (IsRoundFinished (tableCards))
			{
				if (_newTrick)
				{
					if (_pointsPerTrick.ContainsKey (_currentTrick))
					{
						int winningPlayerID = GetWinningPlayer (tableCards).Id ();
						if (_playerPoints.ContainsKey (winningPlayerID))
						{
							_playerPoints [winningPlayerID] += _pointsPerTrick [_currentTrick];
						}
						else
						{
							_playerPoints [winningPlayerID] = _pointsPerTrick [_currentTrick];
						}
					}

					_currentTrick++;
					_newTrick = false;
				}
			}
			else
			{
				_newTrick = true;
			}
		}
    }
}
