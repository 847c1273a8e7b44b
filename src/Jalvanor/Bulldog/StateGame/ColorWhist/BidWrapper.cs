/*
 * Tracks the bidding for one Color Whist deal. Each player's latest Bid sits in a dictionary keyed
 * by player. Every PlaceBid call checks the bid, stores it, and then recomputes the phase, highest
 * bid, winning bid and redeal flag, in that order. Bidding opens in an ask-and-accept phase and
 * switches to open bidding once suits are settled, a bid above the special threshold appears, or
 * the round counter passes the ask limit. Once a winning bid exists, RegisterPlayingTeams,
 * GetStartPlayer, BidSuccesfull and CheckEarlyFail use the same stored bids to form teams and
 * judge the contract.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using JalvaNor.Cobra.Game.Model;
using Classic = JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.ColorWhist {

	public class BidWrapper {
		/// <summary>
		/// AskAccept is the opening phase. Once UpdatePhase moves to Bidding, only Reset or a copy
		/// can bring AskAccept back.
		/// </summary>
		public enum Phase {
			AskAccept,
			Bidding,
		}
		private ColorWhistGame game;
		/// <summary>
		/// Cached by GetTroelPartner and cleared by Reset, so the search runs at most once per
		/// deal.
		/// </summary>
		private GamePlayer _troelPartner;
		private GamePlayer _lastBidPlayer;
		/// <summary>
		/// GetNextPlayer counts a new round each time its walk reaches this player. IsFirstBid
		/// stays true while this is null.
		/// </summary>
		private GamePlayer _firstBidPlayer;
		private Phase _currentPhase;
		/// <summary>
		/// Reset seeds one null entry per player, and every scan below treats a null value as a
		/// player who has not acted yet.
		/// </summary>
		private Dictionary<GamePlayer, Bid> _playerBids = new Dictionary<GamePlayer, Bid>();
		/// <summary>
		/// Counts laps of the table starting at 1. New asks are refused when it equals
		/// _maxAskRounds, and UpdatePhase forces open bidding once it exceeds that limit.
		/// </summary>
		private int _currBidRound = 1;
		private int _maxAskRounds = 3;
	
		public BidWrapper(ColorWhistGame core) {
			game = core;
		}

		/// <summary>
		/// Each bid is duplicated with Copy, so the clone's bids can change independently, while
		/// the player keys and tracked players are shared references.
		/// </summary>
		public BidWrapper(BidWrapper bids, ColorWhistGame core) : this(core) {
			_playerBids = new Dictionary<GamePlayer, Bid>();
			foreach (var kvp in bids._playerBids) {
				_playerBids.Add(kvp.Key, kvp.Value != null ? kvp.Value.Copy() : null);
			}
			_troelPartner = bids._troelPartner;
			_lastBidPlayer = bids._lastBidPlayer;
			_firstBidPlayer = bids._firstBidPlayer;
			_currBidRound = bids._currBidRound;
			_currentPhase = bids._currentPhase;
			_maxAskRounds = bids._maxAskRounds;

			HighestBid = bids.HighestBid != null ? bids.HighestBid.Copy() : null;
			WinningBid = bids.WinningBid != null ? bids.WinningBid.Copy() : null;
			RedealNeeded = bids.RedealNeeded;
		}

		public override string ToString() {
			string txt = string.Format("[BidWrapper: CurrentBidRound={0}, CurrentPhase={1}, HighestBid={2}, WinningBid={3}, IsWinningBid={4}, RedealNeeded={5}, LastBidPlayer={6}, IsLastAskAcceptRound={7}, IsFirstBid={8}]", CurrentBidRound, CurrentPhase, HighestBid, WinningBid, IsWinningBid, RedealNeeded, LastBidPlayer, IsLastAskAcceptRound, IsFirstBid);
			foreach (var kvp in this._playerBids) {
				txt += "\n" + kvp.Key + ": " + kvp.Value;
			}
			return txt;
		}
		public int CurrentBidRound { get { return _currBidRound; } set { _currBidRound = value; } }
		public Phase CurrentPhase { get { return _currentPhase; } }
		public Bid HighestBid { get; private set; }
		public Bid WinningBid { get; private set; }
		public bool IsWinningBid { get { return WinningBid != null; } }
		public bool RedealNeeded { get; private set; }
		public GamePlayer LastBidPlayer { get { return _lastBidPlayer; } }
		/// <summary>
		/// With the default limit of 3, this is true during the third lap, the lap in which
		/// IsBidPossible refuses new asks.
		/// </summary>
		public bool IsLastAskAcceptRound { get { return _currBidRound == _maxAskRounds; } }
		public bool IsFirstBid { get { return _firstBidPlayer == null; } }

		/// <summary>
		/// Sets round 1 and the ask phase, and gives each listed player a null bid so they count as
		/// open.
		/// </summary>
		public void Reset(List<GamePlayer> players) {
			this._currBidRound = 1;
			this._currentPhase = Phase.AskAccept;
			this.HighestBid = null;
			this.WinningBid = null;
			this.RedealNeeded = false;
			this._troelPartner = null;
			this._firstBidPlayer = null;
			this._lastBidPlayer = null;
			this._playerBids.Clear();
			foreach (var player in players) {
				this._playerBids.Add(player, null);
			}
		}

		/// <summary>
		/// Runs only during the ask phase. A null bid or an ask whose suit is not closed (status 3)
		/// keeps the phase open, but any bid weighted above SpecialTypeThreshold ends it at once,
		/// even if earlier players were still open.
		/// </summary>
		private void UpdatePhase() {
			if (this._currentPhase != Phase.AskAccept) {
				return;
			}
			bool allColorBidsRegistered = true;
			// determine if all "ask accept" or bidding over phase
			foreach (var kvp in this._playerBids) {
				Bid bid = kvp.Value;
				if (bid == null) {
					allColorBidsRegistered = false;
					continue;
				} 
				if (bid.type == Bid.Type.AskAccept) {
					if (GetColorBidStatus(bid.suit) != 3) {
						allColorBidsRegistered = false;
						continue;
					}
				}
				if (bid.GetWeight() > Bid.SpecialTypeThreshold) { // solo
					allColorBidsRegistered = true;
					break;
				}
			}
			// Passing the round limit also ends asking. For example, round 4 with a limit of 3
			// switches to Bidding even while asks stay unmatched.
			if (allColorBidsRegistered || this._currBidRound > _maxAskRounds) {
				this._currentPhase = Phase.Bidding;				
			}
		}

		/// <summary>
		/// A redeal is needed only when someone has bid and every entry is Pass. A single null or
		/// non-pass entry returns false.
		/// </summary>
		private void UpdateRedealNeeded() {
			this.RedealNeeded = false;
			if (LastBidPlayer == null) {
				return;
			}
			foreach (var kvp in this._playerBids) {
				Bid bid = kvp.Value;
				if (bid == null || bid.type != Bid.Type.Pass) {
					return;
				}
			}
			this.RedealNeeded = true;
		}

		private void UpdateWinningBid() {
			if (LastBidStanding() == false) {
				WinningBid = null;
				return;
			}

			// winning can only be highest bid
			UpdateHighestBid();
			WinningBid = HighestBid;
		}

		private void UpdateHighestBid() {
			HighestBid = null;
			foreach (var kvp in this._playerBids) {
				Bid b = kvp.Value;
				if( b != null )
				{
					if( HighestBid == null ) {
						HighestBid = b;
					}
					else if (HighestBid < b) {
						HighestBid = b;
					}
				}				
			}
		}

		private bool LastBidStanding() {
			// Reads HighestBid.type, so HighestBid must already be recomputed and non-null, which
			// PlaceBid guarantees by calling UpdateHighestBid after storing the bid. A Troel
			// cannot stand in round 1.
			if (HighestBid.type == Bid.Type.Troel && CurrentBidRound <= 1) {
				return false;
			}
			if (this._currentPhase == Phase.AskAccept) {
				return false;
			}
			int standingBids = 0;
			Bid prevBid = null;
			foreach (var kvp in this._playerBids) {
				Bid bid = kvp.Value;
				// A player who has not bid, or who is waiting, still has a turn, so nothing can be
				// standing yet.
				if (bid == null || bid.type == Bid.Type.Wait) {
					return false;
				}
				if (bid.type != Bid.Type.Pass) {
					// Partners count as one standing bid. For example, an ask by one player plus
					// the matching accept by another, with two passes, counts 1 and wins. Two
					// unrelated non-pass bids count 2.
					if (prevBid == null || prevBid != bid && !prevBid.ArePartners(bid)) {
						prevBid = bid;
						standingBids++;
					}
				}
			}
			return standingBids == 1;
		}

		/// <summary>
		/// Returns the first player whose stored bid equals WinningBid, or null when there is no
		/// winner.
		/// </summary>
		public GamePlayer GetWinningPlayer() {
			if (WinningBid != null) {
				foreach (var kvp in this._playerBids) {
					if (kvp.Value == WinningBid) {
						return kvp.Key;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null once a redeal is needed or a winner exists. Each call can advance
		/// _currBidRound, so it should be called only once per turn.
		/// </summary>
		public GamePlayer GetNextPlayer() {
			GamePlayer next = null;
			if (LastBidPlayer == null) {
				next = game.GetNextPlayer(game.Dealer);
			} else if (!RedealNeeded && !IsWinningBid) {
				next = LastBidPlayer;
				Bid b;
				bool found = false;
				do {
					next = game.GetNextPlayer(next);
					b = GetBid(next);
					// Reaching the first bidder again means a full lap has passed.
					if (this._firstBidPlayer == next) {
						_currBidRound++;
					}
					// A player who has not bid yet, or who holds a Troel, always gets the turn.
					if (b == null || b.type == Bid.Type.Troel) {
						found = true;
						break;
					}

					// player can advance bid, may play, and isn't behind last bid
					// (only skipping players not in the game can fix players beind last bid)
					if (b.type == Bid.Type.Pass) {
						found = false;
					} 
					else if (_currentPhase == Phase.Bidding) {
						if (b.type == Bid.Type.AskAccept) {
							int bidStatus = GetColorBidStatus(b.suit);
							found = (bidStatus != 3 || b.isPartner) && b < HighestBid;
						} else {
							found = b < HighestBid;
						}
					} else {
						// During asking, a player whose suit is already closed is skipped.
						int bidStatus = GetColorBidStatus(b.suit);
						found = bidStatus != 3;
					}
				} while (!found);
			}
			return next;
		}

		public GamePlayer GetStartPlayer() {
			if (WinningBid == null) {
				return null;
			}
			// Abondance and slam winners lead themselves, a Troel is led by the troel partner, and
			// every other contract is led by the player after the dealer.
			if (WinningBid.type == Bid.Type.Abondance || WinningBid.type == Bid.Type.SmallSlam || WinningBid.type == Bid.Type.GrandSlam) {
				return GetWinningPlayer();
			} 
			if (WinningBid.type == Bid.Type.Troel) {
				return GetTroelPartner();
			}
			return game.GetNextPlayer(game.Dealer);
		}

		public void PlaceBid(GamePlayer player, Bid b) {
			bool placedOverTroel = false;
			Bid pb = GetBid(player);
			// CountBids is 1 only when all other players have passed. In that case, a Troel holder
			// who now passes keeps the Troel instead.
			if (this.CountBids() == 1) {
				if (pb != null && b.type == Bid.Type.Pass && pb.type == Bid.Type.Troel) {
					b = pb;
					placedOverTroel = true;
				}
			}

			// A bid that IsBidPossible rejects is turned into a pass in place, which also changes
			// the Bid object the caller passed in.
			if (!IsBidPossible(player, b) && !placedOverTroel) {
				if (!game.IsSim) {
					Debug.LogWarning("Bid(" + b + ") not possible, " + player + " is passing.");
				}
				b.type = Bid.Type.Pass;
				b.tricks = 0;
				b.suit = Classic.SUIT.NONE;
			}

			_lastBidPlayer = player;
			if (_firstBidPlayer == null) {
				_firstBidPlayer = player;
			}
			this.SetBid(player, b);

			// Order matters: the phase must be current for LastBidStanding, and HighestBid must be
			// refreshed before UpdateWinningBid reads it.
			UpdatePhase();
			UpdateHighestBid();
			UpdateWinningBid();
			UpdateRedealNeeded();
		}

		/// <summary>
		/// Stores the bid without validation, then calls UpdateToPartner on every stored bid,
		/// including the new one, so existing bids can react to it.
		/// </summary>
		public void SetBid(GamePlayer player, Bid b) {
			this._playerBids[player] = b;
			foreach (var kvp in this._playerBids) {
				if (kvp.Value == null) {
					continue;
				}
				kvp.Value.UpdateToPartner(b);
			}
		}

		public Bid GetBid(GamePlayer player) {
			if (this._playerBids.ContainsKey(player)) {
				return this._playerBids[player];
			}
			return null;
		}

		/// <summary>
		/// Validates a bid against the player's current bid, the suit status and the phase. Pass is
		/// always allowed, and any other accepted bid must beat HighestBid unless an earlier branch
		/// returns first.
		/// </summary>
		public bool IsBidPossible(GamePlayer player, Bid bid) {
			if (bid.type == Bid.Type.Pass) {
				return true;
			}
			Bid b = GetBid(player);
			int bidStatus = GetColorBidStatus(bid.suit);

			if (b != null) {
				if (b.type == Bid.Type.Pass) {
					return false;
				}
				// A waiting player may only accept a partner ask or bid one of the misère types.
				if (b.type == Bid.Type.Wait) {
					if ((bid.type == Bid.Type.AskAccept && !bid.isPartner) ||
						bid.type != Bid.Type.AskAccept && bid.type != Bid.Type.SmallMisere &&  
						bid.type != Bid.Type.Piccolo && bid.type != Bid.Type.GrandMisere && 
						bid.type != Bid.Type.OpenMisere) {
						return false;
					}
				}
			}
			switch (bid.type) {
				case Bid.Type.SmallMisere:
				case Bid.Type.Piccolo:
				case Bid.Type.GrandMisere:
					// A misère type equal to the current highest type is allowed, so several
					// players can play the same misère.
					if (this.HighestBid != null && bid.type == this.HighestBid.type) {
						return true;
					}
					break;
				case Bid.Type.Wait:
					// Wait is possible only while nobody has bid this deal.
					if (!this.IsFirstBid) {
						return false;
					}
					break;
				case Bid.Type.AskAccept:
					if (b != null && b.type == Bid.Type.Solo) {
						return false;
					}
					if (this._currentPhase == Phase.AskAccept) {
						// An accept needs status 1, meaning the suit has an ask but no accept yet.
						if (bid.isPartner) {
							return bidStatus == 1;
						} 
						IList<Card> askableCards = this.game.GetRegion("hand", player).GetCardsOfSuit(bid.suit);
						if (askableCards.Count == 0) {
							return false;
						} 
						// A new ask also needs a card of that suit in hand, a round before the
						// last ask round, and at least two open players.
						if (this._currBidRound == _maxAskRounds) {
							return false;
						}
						if (this.CountOpenPlayers() < 2) {
							return false;
						}
						// Repeating the player's own current bid is allowed. Otherwise the suit
						// must be untouched (status 0).
						if (bid == b) {
							return true;
						}
						return bidStatus == 0;
					} else if (this._currentPhase == Phase.Bidding && b != null) {
						// you already have an ask & accept, so you can only use that color!
						if (b.suit != bid.suit) {
							return false;
						}
					}
					break;
				case Bid.Type.Solo:
					if (b != null && b.type == Bid.Type.AskAccept && b.isPartner) {
						return false;
					}
					if (this._currentPhase == Phase.AskAccept) {
						// An asker may turn their own ask into a Solo in that suit only while
						// nobody has accepted it (status 1).
						if (b != null && b.type == Bid.Type.AskAccept && b.suit == bid.suit) {
							return bidStatus == 1;
						}
						// Otherwise a Solo during asking needs at most one open player, a card of
						// the suit, and an untouched suit.
						if (this.CountOpenPlayers() > 1) {
							return false;
						}
						IList<Card> askableCards = this.game.GetRegion("hand", player).GetCardsOfSuit(bid.suit);
						if (askableCards.Count == 0) {
							return false;
						}
						return bidStatus == 0;
					} else if (this._currentPhase == Phase.Bidding && b != null) {
						// you already have an ask & accept, so you can only use that color!
						if (b.suit != bid.suit) {
							return false;
						}
					}
					break;
				case Bid.Type.Abondance:
				case Bid.Type.SmallSlam:
				case Bid.Type.GrandSlam:
					// After round 1, only a player whose current bid is an Abondance, slam or
					// Troel may raise to these contracts.
					if (this._currBidRound > 1) {
						if (b != null && b.type != Bid.Type.Abondance && b.type != Bid.Type.SmallSlam && b.type != Bid.Type.GrandSlam && b.type != Bid.Type.Troel) {
							return false;
						}
					}
					// Switching to a new suit requires that suit to be untouched.
					if (b == null || b.suit != bid.suit) {
						if (bidStatus != 0) {
							return false;
						}
					}
					break;
			}
			return this.HighestBid == null || bid > this.HighestBid;
		}

		#region registering teams

		// only available after a winning bid is picked
		public bool RegisterPlayingTeams() {
			if (IsWinningBid == false) {
				return false;
			}
			// for troel, the winning bet holder buys the trel holder
			if (WinningBid.type == Bid.Type.Troel) {
				// The troel partner is given the winning bid, so the team loop below places both
				// players in the same team.
				GamePlayer elderlyPlayer = GetTroelPartner();
				SetBid(elderlyPlayer, WinningBid);
			}
			List<GameTeam> teams = new List<GameTeam>();
			int idx = 0;
			GameTeam passTeam = new GameTeam(3);
			GameTeam currTeam = null;

			foreach (var kvp in this._playerBids) {
				GameTeam team = passTeam;
				// Every entry is non-null here, because a winning bid requires LastBidStanding,
				// which fails on any null bid.
				switch (kvp.Value.type) {
					case Bid.Type.SmallMisere:
					case Bid.Type.Piccolo:
					case Bid.Type.GrandMisere:
					case Bid.Type.OpenMisere:
						// Each misère player gets a separate team with increasing ids, while every
						// other playing contract shares one team created with the current id.
						currTeam = new GameTeam(idx++);
						teams.Add(currTeam);
						team = currTeam;
						break;
					case Bid.Type.AskAccept:
					case Bid.Type.Solo:
					case Bid.Type.Abondance:
					case Bid.Type.Troel:
					case Bid.Type.SmallSlam:
					case Bid.Type.GrandSlam:
						if (currTeam == null) {
							currTeam = new GameTeam(idx);
							teams.Add(currTeam);
						}
						team = currTeam;
						break;
				}
				team.AddPlayer(kvp.Key);
			}
			// try to add passers!
			teams.Add(passTeam);
			// The playing team is added before passTeam, so Teams[0] is the playing team, which
			// BidSuccesfull relies on.
			game.Teams = teams;
			return true;
		}

		public GamePlayer CheckTroel() {
			foreach (var player in this.game.Players) {
				// Returns the first player holding exactly three cards of rank 1, or null.
				IList<Card> ranks = game.GetRegion("hand",player).GetCardsOfRank(1);
				if (ranks.Count == 3) {
					return player;
				}
			}
			return null;
		}

		public GamePlayer GetTroelPartner() {
			if (this.IsWinningBid == false) {
				return null;
			}
			if (this._troelPartner == null) {
				foreach (var player in this.game.Players) {
					// First choice is the player holding exactly one rank 1 card.
					IList<Card> ranks = game.GetRegion("hand",player).GetCardsOfRank(1);
					if (ranks.Count == 1) {
						this._troelPartner = player;
						break;
					}
				}
				// Fallback: scan hearts from rank 13 downward and take the first non-winning
				// player holding that card.
				for (int cardValue = 13; this._troelPartner == null && cardValue > 0; cardValue--) {
					foreach (var kvp in this._playerBids) {
						GamePlayer player = kvp.Key;
						if (player == GetWinningPlayer()) {
							continue;
						}
						var heartCard = game.GetRegion("hand",player).GetCardOfSuitAndRank(Classic.SUIT.HEARTS, cardValue);
						if (heartCard != null) {
							this._troelPartner = player;
							break;
						}
					}
				}
			}
			if (this._troelPartner == null) {
				// Logs an error when neither search finds a partner, and null is returned.
				Debug.LogError("misschien toch eens OPNIEUW kijken naar bovenstaande code?");
			}
			return this._troelPartner;
		}

		/// <summary>
		/// Bit flags per suit: 1 means an ask exists and 2 means an accept exists. Solo or
		/// Abondance forces 3. For example, an ask plus an accept gives 1|2 = 3, a closed suit.
		/// </summary>
		public int GetColorBidStatus(Classic.SUIT s) {
			int status = 0;
			foreach (var kvp in this._playerBids) {
				if (kvp.Value != null) {
					if (kvp.Value.suit == s) {
						switch (kvp.Value.type) {
							case Bid.Type.AskAccept:
								if (kvp.Value.isPartner) {
									status |= 2;
								}
								else {
									status |= 1;
								}
								break;
							case Bid.Type.Solo:
							case Bid.Type.Abondance:
								status = 3;
								break;
						}
					}
				}
			}
			return status;
		}

		/// <summary>
		/// Counts players who may still act: those without a bid, with an ask or accept in an
		/// unclosed suit, or waiting.
		/// </summary>
		public int CountOpenPlayers() {
			int numOpenPlayers = 0;
			foreach (var kvp in this._playerBids) {
				Bid bid = kvp.Value;
				if (bid == null) {
					numOpenPlayers++;
					continue;
				}
				if (bid.type == Bid.Type.AskAccept) {
					if (GetColorBidStatus(bid.suit) != 3) {
						numOpenPlayers++;
						continue;
					}
				}
				if (bid.type == Bid.Type.Wait) {
					numOpenPlayers++;
					continue;
				}
			}
			return numOpenPlayers;
		}

		/// <summary>
		/// Players without a bid count too, so the result is 1 only once every other player has
		/// passed.
		/// </summary>
		public int CountBids() {
			int count = 0;
			foreach (var bid in this._playerBids.Values) {
				if (bid == null || bid.type != Bid.Type.Pass) {
					count++;
				}
			}
			return count;
		}

		/*
		 * return null or 1/0/-1 for
		 * succeeded(1), survived(0) or failed(-1)
		 */ 
		public int? BidSuccesfull(GamePlayer p) {
			Bid b = GetBid(p);
			if (b == null) {
				return null;
			}
			// Individual contracts use the player's own tricks, while Troel and AskAccept use the
			// tricks of Teams[0].
			int tricks = b.tricks;
			// this countings differ from actual score, because score uses bidded value
			int points = 0;
			switch (b.type) {
				case Bid.Type.SmallMisere:
				case Bid.Type.Piccolo:
				case Bid.Type.GrandMisere:
				case Bid.Type.OpenMisere:
				case Bid.Type.Solo:
				case Bid.Type.Abondance:
				case Bid.Type.SmallSlam:
				case Bid.Type.GrandSlam:
					points = this.game.CountPlayerTricks(p);
					break;
				case Bid.Type.Troel:
				case Bid.Type.AskAccept:
					points = this.game.CountTeamTricks(this.game.Teams[0]);
					break;
			}

			switch (b.type) {
				case Bid.Type.Piccolo:
					return points == 1 ? 0 : -1;
				case Bid.Type.AskAccept:
				case Bid.Type.Solo:
				case Bid.Type.Abondance:
				case Bid.Type.Troel:
				case Bid.Type.SmallSlam:
				case Bid.Type.GrandSlam:
					// Returns the trick difference rather than a sign. For example, a contract of
					// 9 with 10 tricks taken gives 1, and 7 taken gives -2.
					return points - tricks;
				case Bid.Type.SmallMisere:
				case Bid.Type.GrandMisere:
				case Bid.Type.OpenMisere:
					// Misères survive with zero tricks and fail with any trick. Pass, Wait and
					// other types give null.
					return points <= 0 ? 0 : -1;
			}
			return null;
		}

		public bool CheckEarlyFail() {
			if (WinningBid == null) {
				return true;
			}
			switch (WinningBid.type) {
				case Bid.Type.Unknown:
				case Bid.Type.Pass:
				case Bid.Type.AskAccept:
				case Bid.Type.Solo:
				case Bid.Type.Troel:
					return false;
			}
			// Tricks still to play. For example, 20 cards played gives (52-20)/4 = 8.
			int missing = (52 - this.game.CardsPlayed) / 4;
			int tricksSet = WinningBid.tricks;
			int numManyPlayers = 0;
			int numFailingPlayers = 0;
			int playerTricks = 0;
			foreach (var player in this.game.Players) {
				if (GetBid(player) != WinningBid) {
					continue;
				}
				numManyPlayers++;
				playerTricks = this.game.CountPlayerTricks(player);
				switch (WinningBid.type) {
					case Bid.Type.Piccolo:
						if (playerTricks > 1) {
							numFailingPlayers++;
						}
						break;
					case Bid.Type.SmallMisere:
					case Bid.Type.GrandMisere:
					case Bid.Type.OpenMisere:
						if (playerTricks > 0) {
							numFailingPlayers++;
						}
						break;
					case Bid.Type.Abondance:
					case Bid.Type.SmallSlam:
					case Bid.Type.GrandSlam:
						if (playerTricks + missing < tricksSet) {
							numFailingPlayers++;
						}
						break;
				}
			}
			// True when every holder of the winning bid already fails. An Abondance of 9 with 3
			// tricks taken and 8 left is not failing, since 3+8 >= 9.
			return numFailingPlayers >= numManyPlayers;
		}

		public void PrintInfo() {
			string str = "BidWrapper\n";
			foreach (var kvp in this._playerBids) {
				str += kvp.Key + ": " + kvp.Value + " -- ";
			}
			Debug.Log(str);

		}
		#endregion
	}

}
