/*
 * Holds the per-room state of a Presidenten round: seat order, finishing order, pass flags, card
 * debts and active rule flags. GetNextActivePlayer drives turns by walking PlayOrderByID and
 * moving players with empty hands into FinishedOrderByID. Once at most one player still holds
 * cards, HasRoundEnded closes the order, and SetNextPlayOrder makes the finishing order the next
 * round's seat order. CalculateCardDebt then pairs the first and last seats. ReplacePlayer swaps
 * an id across every collection while keeping its position and values.
 */
namespace JalvaNor.Bulldog.Game.Presidenten.Utils
{
	using UnityEngine;
	using System.Collections.Generic;
	using System.Linq;
	using JalvaNor.Cobra.Core;
	using JalvaNor.Cobra.Core.Model;
	using JalvaNor.Cobra.Game.View.Region.Sort;
	using JalvaNor.Cobra.Game.View.RegionObject;
	using JalvaNor.Cobra.Game.Model;
	using JalvaNor.Cobra.Game.Manager.Classic;

	/// <summary>
	/// Tracks one card-exchange obligation between a holder and a collector; DebtsPayed counts
	/// cards already handed over.
	/// </summary>
	public struct Debt
	{
		public int DebtAmount;
		public int DebtHolderID;
		public int DebtCollectorID;
		public int DebtsPayed;

		public bool ValidateDebt(int player)
		{
			// True only for the collector and only while fewer than DebtAmount cards have been
			// paid.
			return player == DebtCollectorID && DebtsPayed < this.DebtAmount;
		}
	}

	public class RoomData
	{
		public string State;

		public RoomData(ClassicCardGameManager manager, List<CobraPlayer> players)
		{
			PlayOrderByID = new List<int>();
			FinishedOrderByID = new List<int>();
			PlayerIdWithRegion = new Dictionary<int, string>();
			// Every player starts as not passed; ResetPasses returns all flags to false.
			PlayerPassed = new Dictionary<int, bool>();

			CcgManager = manager;

			foreach (CobraPlayer player in players)
			{
				this.PlayOrderByID.Add(player.Id());
				this.PlayerPassed.Add(player.Id(), false);
			}
		}

		//rule vars
		public Rules Ruleset { get; private set; }
		public ClassicCardGameManager CcgManager { get; set; }
		public List<int> PlayOrderByID { get; set; }
		public List<int> FinishedOrderByID { get; set; }

		public List<string> DealRegions { get { return PlayerIdWithRegion.Values.ToList(); } }
		public Dictionary<int, string> PlayerIdWithRegion { get; set; }
		public Dictionary<int, bool> PlayerPassed { get; set; }

		//cardDebt rule
		public Dictionary<int, Debt> PlayerDebts { get; set; }
		/// <summary>
		/// Both throw if PlayOrderByID is empty; after SetNextPlayOrder they are the first and last
		/// finishers of the previous round.
		/// </summary>
		public CobraPlayer FirstPlayer { get { return CcgManager.GetPlayerById(this.PlayOrderByID[0]); } }
		public CobraPlayer LastPlayer { get { return CcgManager.GetPlayerById(this.PlayOrderByID[PlayOrderByID.Count - 1]); } }

		//rule voting var
		public bool RuleVoting { get; set; }

		//------------------------------------------------//
		//---------------LOGIC & OTHER VARS---------------//
		//------------------------------------------------//

		public int ActivePlayers { get { return PlayOrderByID.Count - FinishedOrderByID.Count; } }

		public int Passes
		{
			get
			{
				int passes = 0;
				foreach (bool passed in PlayerPassed.Values.ToList())
				{
					passes += passed == false ? 0 : 1;
				}

				return passes;
			}
		}

		public int AiPlayers
		{
			get
			{
				int ai = 0;
				foreach (CobraPlayer player in CcgManager.Room.Players)
				{
					if (player.IsAI())
						ai++;
				}
				return ai;
			}
		}

		/// <summary>
		/// Subtracts the AI count taken from CcgManager.Room.Players from the seat count, so both
		/// lists must describe the same players.
		/// </summary>
		public int HumanPlayers { get { return this.PlayOrderByID.Count - this.AiPlayers; } }

		public int GetTargetID(int id)
		{
			int currIndex = this.PlayOrderByID.IndexOf(id);
			int playerCount = this.PlayOrderByID.Count;
			// Mirrors the seat, mapping index i to count-1-i: with 5 players index 1 targets index
			// 3 and the middle seat targets itself. The id must be in PlayOrderByID, or the lookup
			// goes out of range.
			int indexOffset = ((playerCount - 1) - currIndex);
			return this.PlayOrderByID[indexOffset];
		}

		/// <summary>
		/// Input for player and calculates the amount of cards he needs to give out the CardDebt rule.
		/// </summary>
		public void CalculateCardDebt()
		{
			// Replaced on every call, so earlier debts and payment counts are dropped; with a
			// single player both entries share one key and Add throws.
			PlayerDebts = new Dictionary<int, Debt>();
			Debt debt = new Debt();
			debt.DebtAmount = CalculateCardDebt(this.FirstPlayer.Id());
			debt.DebtHolderID = this.FirstPlayer.Id();
			debt.DebtCollectorID = this.LastPlayer.Id();
			debt.DebtsPayed = 0;
			PlayerDebts.Add(this.FirstPlayer.Id(), debt);

			debt = new Debt();
			debt.DebtAmount = CalculateCardDebt(this.LastPlayer.Id());
			debt.DebtHolderID = this.LastPlayer.Id();
			debt.DebtCollectorID = this.FirstPlayer.Id();
			debt.DebtsPayed = 0;
			PlayerDebts.Add(this.LastPlayer.Id(), debt);
		}

		private int CalculateCardDebt(int id)
		{
			// Returns 1 for seats before the middle and -1 otherwise. With 4 players median is 2:
			// the first seat has order 1 and difference 1, giving 1; the last has order 4 and
			// difference -2, giving -1.
			int median = PlayOrderByID.Count / 2;
			int order = PlayOrderByID.IndexOf(id) + 1;
			int difference = median - order;

			return difference <= 0 ? -1 : 1;
		}

		public CobraPlayer GetNextActivePlayer(int currID)
		{
			CobraPlayer currPlayer = CcgManager.GetPlayerById(currID);
			int cardamount = CcgManager.GetRegion(currPlayer, "hand").GetRegionObjectList().Count;
			// The player who just moved is marked finished as soon as his hand is empty, before
			// the search for the next player starts.
			if (cardamount == 0 && !FinishedOrderByID.Contains(currID))
			{
				DebugConsole.Log("FinishedOrderByID.Add currID" + currID);
				FinishedOrderByID.Add(currID);
			}

			// With no active player yet, the turn goes to the first seat without any finished or
			// pass check.
			if (CcgManager.ActivePlayer == null)
			{
				return CcgManager.GetPlayerById(this.PlayOrderByID[0]);
			}

			CobraPlayer nextPlayer = null;
			int indexOffset = PlayOrderByID.IndexOf(currID);
			do
			{
				indexOffset++;

				if (indexOffset >= PlayOrderByID.Count)
				{
					indexOffset = 0;
				}

				int id = PlayOrderByID[indexOffset];
				if (!FinishedOrderByID.Contains(id))
				{
					// Under NoMultiPass a player who already passed is skipped; continue jumps to
					// the loop test, which repeats because nextPlayer is still null.
					if (ContainsRule(Rules.NoMultiPass) && PlayerPassed[id])
					{
						continue;
					}

					currPlayer = CcgManager.GetPlayerById(id);
					cardamount = CcgManager.GetRegion(currPlayer, "hand").GetRegionObjectList().Count;
					if (cardamount <= 0)
					{
						if (cardamount == 0 && !FinishedOrderByID.Contains(id))
						{
							DebugConsole.Log("FinishedOrderByID.Add nextID" + id);
							FinishedOrderByID.Add(id);
						}

						// A null return tells the caller the round is over and the play order has
						// already been rebuilt.
						if (HasRoundEnded(currID))
						{
							return null;
						}
					}
					else
					{
						if (HasRoundEnded(id))
						{
							return null;
						}

						nextPlayer = currPlayer;
					}
				}
				else if (FinishedOrderByID.Count == PlayOrderByID.Count)
				{
					// Reached when a finished seat is found and every seat has finished; the order
					// is rotated here too before null is returned.
					SetNextPlayOrder();
					return null;
				}
			} while (nextPlayer == null);

			return nextPlayer;
		}

		private bool HasRoundEnded(int currID)
		{
			// Ends the round once at most one seat still holds cards. With 4 players the third
			// finisher triggers it, and the id passed in is appended as the last finisher.
			if (FinishedOrderByID.Count >= PlayOrderByID.Count - 1)
			{
				if (!FinishedOrderByID.Contains(currID))
					FinishedOrderByID.Add(currID);

				SetNextPlayOrder();
				return true;
			}
			return false;
		}

		public void ResetPasses()
		{
			foreach (int playerId in PlayerPassed.Keys.ToList())
			{
				PlayerPassed[playerId] = false;
			}
		}

		public void SetNextPlayOrder()
		{
			DebugConsole.Log("BEFORE | " +
				"Total count: " + this.PlayOrderByID.Count + " and finished: " + this.FinishedOrderByID.Count);

			PlayOrderByID.Clear();
			// The finishing order becomes the new seat order, so the first to go out plays first
			// next round; any id not in FinishedOrderByID drops out of PlayOrderByID.
			PlayOrderByID.AddRange(FinishedOrderByID);
			FinishedOrderByID.Clear();

			DebugConsole.Log("AFTER | " +
				"Total count: " + this.PlayOrderByID.Count + " and finished: " + this.FinishedOrderByID.Count);
		}

		public void ReplacePlayer(CobraPlayer newPlayer, CobraPlayer oldPlayer)
		{
			if (PlayerPassed.ContainsKey(oldPlayer.Id()))
			{
				// Dictionary.Add here and below throws if the new id is already a key.
				PlayerPassed.Add(newPlayer.Id(), PlayerPassed[oldPlayer.Id()]);
				PlayerPassed.Remove(oldPlayer.Id());
			}

			// PlayerDebts is only created by CalculateCardDebt, so it may still be null here.
			if (PlayerDebts != null && PlayerDebts.ContainsKey(oldPlayer.Id()))
			{
				PlayerDebts.Add(newPlayer.Id(), PlayerDebts[oldPlayer.Id()]);
				PlayerDebts.Remove(oldPlayer.Id());
			}

			if (PlayerIdWithRegion.ContainsKey(oldPlayer.Id()))
			{
				PlayerIdWithRegion.Add(newPlayer.Id(), PlayerIdWithRegion[oldPlayer.Id()]);
				PlayerIdWithRegion.Remove(oldPlayer.Id());
			}

			if (PlayOrderByID.Contains(oldPlayer.Id()))
			{
				// Inserting at the old index before removing keeps the new id in the same seat.
				PlayOrderByID.Insert(PlayOrderByID.IndexOf(oldPlayer.Id()), newPlayer.Id());
				PlayOrderByID.Remove(oldPlayer.Id());
			}

			if (FinishedOrderByID.Contains(oldPlayer.Id()))
			{
				FinishedOrderByID.Insert(FinishedOrderByID.IndexOf(oldPlayer.Id()), newPlayer.Id());
				FinishedOrderByID.Remove(oldPlayer.Id());
			}
		}

		public static string PRE_GAME = "pre_game";
		public static string GAME_4_REEL = "playing_cards";

		public void AddRule(Rules rule)
		{
			// Rules is used as bit flags: OR adds, AND with the complement clears, and
			// ContainsRule requires every bit of the given value to be set.
			Ruleset |= rule;
			DebugConsole.Log("Added rule: " + rule);
		}

		public void RemoveRule(Rules rule)
		{
			Ruleset &= ~rule;
		}

		public bool ContainsRule(Rules rule)
		{
			return (Ruleset & rule) == rule;
		}

		public void SetRules(Rules rules)
		{
			Ruleset = rules;
		}
	}
}
