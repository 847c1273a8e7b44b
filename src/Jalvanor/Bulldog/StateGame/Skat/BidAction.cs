/*
 * Applies one Skat bidding move, either a bid or a pass, to the shared SkatGame and then returns
 * the next state. The bid seat, the first-auction winner and the standing bid decide who speaks
 * next or who becomes declarer. With no declarer the auction stays in BidState. Once a declarer is
 * set, teams are registered and play moves to SkatOrNotState. If everyone passes outside a
 * simulation, the cards are gathered and dealt again.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.Skat {

	/// <summary>
	/// Used to perform a bid in the Skat game.
	/// </summary>
	public class BidAction : GameAction {

		/// <summary>
		/// Empty constructor.
		/// </summary>
		public BidAction() {}

		/// <summary>
		/// Initializes a new instance of the <see cref="JalvaNor.Bulldog.StateGame.Skat.BidAction"/> class.
		/// </summary>
		/// <param name="value">The amount to bid.</param>
		/// <param name="currentBid">The current bid, used to determine the Follow value.</param>
		public BidAction(int value, int currentBid) {
			Value = value;
			Pass = false;
			Follow = false;
			// Matching the current bid marks a follow, unless the value is the pass marker, in
			// which case only Pass is set below.
			if (value == currentBid && value != SkatGame.BID_PASS) {
				Follow = true;
			}
			if (value == SkatGame.BID_PASS) {
				Pass = true;
			}
		}

		/// <summary>
		/// The bid to set, returns -1 when passing.
		/// </summary>
		public int Value { get; private set; }

		/// <summary>
		/// Indicates whether the player will follow the current bid.
		/// </summary>
		public bool Follow { get; private set; }

		/// <summary>
		/// Indicates whether the player will pass.
		/// </summary>
		public bool Pass { get; private set; }

		/// <inheritdoc cref="GameAction"/>
		public override void Execute(GameState currentState, GamePlayer player, bool sim) {
			SkatGame game = currentState.GameData as SkatGame;

			// A bid is performed.
			if (!Pass) {
				// Middlehand bids to Forehand in the first auction, or to Rearhand after winning
				// it.
				if (player == game.Middlehand) {
					if (game.WinnerFirstAuction == null) {
						game.PlaceBid(player, Value);
						game.ActivatePlayer(game.Forehand, true);
					} else if (game.WinnerFirstAuction == game.Middlehand) {
						game.PlaceBid(player, Value);
						game.ActivatePlayer(game.Rearhand, true);
					} else {
						LogError("Illegal state: Middlehand just bid, but is not allowed to!");
					}
				} else if (player == game.Forehand) {
					// With a standing bid, Forehand is answering it. A bid with none means the
					// others have dropped out, so Forehand declares at that value.
					if (game.StandingBidPlayer != null) {
						if (game.WinnerFirstAuction == null) {
							game.PlaceBid(player, Value);
							game.ActivatePlayer(game.Middlehand, true);
						} else {
							game.PlaceBid(player, Value);
							game.ActivatePlayer(game.Rearhand, true);
						}
					} else {
						game.PlaceBid(player, Value);
						game.Declarer = player;
					}
				} else if (player == game.Rearhand) {
					if (game.WinnerFirstAuction == null) {
						LogError("Illegal state: Rearhand just bid, but there is no winner of the first auction yet!");
					}
					game.PlaceBid(player, Value);
					game.ActivatePlayer(game.WinnerFirstAuction, true);
				} else {
					LogError("Illegal state: Bidding player is not a skat player!");
				}

			// A pass is performed.
			} else {
				// A pass hands the first auction to the other player and brings Rearhand in. A
				// pass in the second auction gives the game to Rearhand.
				if (player == game.Middlehand) {
					if (game.WinnerFirstAuction == null) {
						game.WinnerFirstAuction = game.Forehand;
						game.ActivatePlayer(game.Rearhand, true);
					} else {
						game.Declarer = game.Rearhand;
					}
				} else if (player == game.Forehand) {
					if (game.WinnerFirstAuction == null) {
						game.WinnerFirstAuction = game.Middlehand;
						game.ActivatePlayer(game.Rearhand, true);
					} else if (game.WinnerFirstAuction == game.Forehand && game.StandingBidPlayer == null) {
						// When no one has bid, a simulation makes Forehand the declarer at 18
						// instead of dealing again.
						if (game.IsSim) {
							game.Declarer = game.Forehand;
							game.PlaceBid(game.Forehand, 18);
						} else {
							// Nobody wants to play the game, deal has to be restarted
							UnityEngine.Debug.Log("Redeal");
							Redeal(game);
							// Returns early because Redeal has already returned the deal state, so
							// the check below must not return a second state.
							return;
						}
					} else {
						game.Declarer = game.Rearhand;
					}
				} else if (player == game.Rearhand) {
					// A Rearhand pass with no standing bid gives the first-auction winner a turn
					// to bid. Otherwise that winner's bid stands and they declare.
					if (game.StandingBidPlayer == null) {
						game.ActivatePlayer(game.WinnerFirstAuction, true);
					} else {
						game.Declarer = game.WinnerFirstAuction;
					}
				} else {
					LogError("Illegal state: Bidding player is not a skat player!");
				}
			}

			// Until a declarer exists, the auction goes on in a fresh BidState.
			if (game.Declarer == null) {
				ReturnState(new BidState(game));
			} else {
				game.RegisterTeams();
				game.ActivatePlayer(game.Declarer, true);
				ReturnState(new SkatOrNotState(game));
			}
		}

		private void LogError(string msg) {
			UnityEngine.Debug.LogError(msg);
		}

		private void Redeal(SkatGame game) {
			game.DeactivateAllPlayers();

			// Move cards from player hands and discard region back to deck
			CardRegion deck = game.GetRegion("deck");
			IList<Card> cards = null;
			foreach(GamePlayer p in game.Players) {
				cards = game.GetRegion("hand", p).Cards;
				while(cards.Count > 0) cards[0].Region = deck;
			}
			cards = game.SkatRegion.Cards;
			while(cards.Count > 0) cards[0].Region = deck;

			game.ResetBids();

			// Deals 3, 4 and 3 cards once, then bidding restarts in BidState with Middlehand to
			// speak.
			SkatDealState dealState = new SkatDealState(game) {
				FromRegion = game.GetRegion("deck"),
				ToRegions = game.GetDealRegions(game.Dealer, "hand"),
				SkatRegion = game.SkatRegion,
				DealTimes = 1,
				DealPattern = new System.Collections.Generic.List<int>() {3, 4, 3},
				DelayBetweenEachCard = 0.1f,
				DelayBetweenEachRegion = 0.2f,
				NextState = new BidState(game),
				NextPlayer = game.Middlehand
			};
			ReturnState(dealState);
		}

		/// <inheritdoc cref="GameAction"/>
		public override bool Equals(GameAction other) {
			BidAction bidAction = other as BidAction;
			if (bidAction == null) {
				return false;
			}

			// Value, Follow and Pass must all match, so a follow and a plain bid of the same value
			// are not equal.
			return Value == bidAction.Value && Follow == bidAction.Follow && Pass == bidAction.Pass;
		}

		/// <inheritdoc cref="GameAction"/>
		public override int GetHashCode() {
			// Follows hash to 397 and passes to 794 whatever their value. Any other bid hashes to
			// Value times 397, for example 20 gives 7940.
			int result = Value;
			if (Follow) {
				result = 1;
			} else if (Pass) {
				result = 2;
			} 
			return result * 397;
		}

		/// <inheritdoc cref="GameObject"/>
		public override CobraObject ToCobraObject() {
			CobraObject obj = base.ToCobraObject();
			// These keys must match the ones read back in FromCobraObject.
			obj.Put("value", Value);
			obj.Put("follow", Follow);
			obj.Put("pass", Pass);
			return obj;
		}

		/// <inheritdoc cref="GameObject"/>
		public override void FromCobraObject(CobraObject data, CardGame game) {
			base.FromCobraObject(data, game);
			Value = data.GetInt("value");
			Follow = data.GetBool("follow");
			Pass = data.GetBool("pass");
		}

		/// <inheritdoc cref="Object"/>
		public override string ToString() {
			return string.Format("[BidAction: Value={0}, Follow={1}, Pass={2}]", Value, Follow, Pass);
		}
	}
}
