/*
 * Tracks one auction of a trick-taking card game: each player's current bid sits in a dictionary
 * keyed by player id, where null means no bid yet. Reset must run each deal, after AddVisual has
 * registered every player. PlaceBid validates and stores a bid, then recomputes the phase, highest
 * bid, winning bid and redeal flag. GetNextPlayer walks the table to find who may still act and
 * advances the round counter. Once a bid wins, RegisterPlayingTeams and GetStartPlayer set up
 * play, and BidSuccesfull scores each contract.
 */
using UnityEngine;
using System.Collections.Generic;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace Baccarat
{
	public class BidWrapper
	{
		public enum Phase { AskAccept, Bidding }

		private ClassicCardGameManager	_ccgManager = null;

		private Dictionary<int, Bid>	_playerBids = new Dictionary<int, Bid>();
		/// <summary>
		/// Never cleared; Reset and SetBid index it directly, so a player without a registered
		/// visual throws KeyNotFoundException.
		/// </summary>
		private Dictionary<int, BidVisual>	_bidVisuals = new Dictionary<int, BidVisual>();

		private CobraPlayer				_dealer = null;
		private CobraPlayer				_troelPartner = null;

		/// <summary>
		/// The first bidder marks the start of each round in GetNextPlayer, and the last bidder is
		/// where its walk begins.
		/// </summary>
		private int?					_lastBidPlayer = null;
		private int?					_firstBidPlayer = null;

		private Phase					_currentPhase = Phase.AskAccept;

		/// <summary>
		/// Rounds start at 1. With 3 ask rounds, fresh asks are refused in round 3, and UpdatePhase
		/// forces Bidding once the round passes 3.
		/// </summary>
		private int						_currBidRound = 1;
		private int						_maxAskRounds = 3;

		public BidWrapper(ClassicCardGameManager ccgMan)
		{
			_ccgManager = ccgMan;
		}

		public Phase CurrentPhase { get { return _currentPhase; } }

		public Bid	HighestBid { get; private set; }
		public Bid	WinningBid { get; private set; }

		public bool	IsWinningBid { get { return WinningBid != null; } }
		public bool	RedealNeeded { get; private set; }

		public int?	LastBidPlayerId	{ get { return _lastBidPlayer; } }	

		public bool	IsLastAskAcceptRound { get { return _currBidRound == _maxAskRounds; } }

		public void AddVisual(CobraPlayer player, BidVisual bv)
		{
			_bidVisuals.Add(player.Id(), bv);
		}

		public void Reset(List<CobraPlayer> players)
		{
			_currBidRound = 1;
			_currentPhase = Phase.AskAccept;

			HighestBid = null;
			WinningBid = null;
			RedealNeeded = false;

			_dealer = null;
			_troelPartner = null;

			_firstBidPlayer = _lastBidPlayer = null;
			_playerBids.Clear();

			foreach (CobraPlayer p in players)
			{
				_playerBids.Add(p.Id(), null);
				_bidVisuals[p.Id()].UpdateVisual(null);
			}
		}

		public void SetDealer(CobraPlayer dealer) { _dealer = dealer; }

		private void UpdatePhase()
		{
			if (_currentPhase != Phase.AskAccept)
			{
				return;
			}

			// Any player without a bid, or with an ask whose suit is not closed (status 3), blocks
			// the switch. A bid above Bid.SpecialTypeThreshold forces it instead, ending the scan
			// and overriding entries already seen.
			bool result = true;

			foreach (KeyValuePair<int, Bid> kv in _playerBids)
			{
				if (kv.Value == null)
				{
					result = false;
					continue;
				}

				if (kv.Value.type == Bid.Type.AskAccept && GetColorBidStatus(kv.Value.suit) != 3)
				{
					result = false;
					continue;
				}

				if (kv.Value.GetWeight() > Bid.SpecialTypeThreshold)
				{
					result = true;
					break;
				}
			}

			if (result == true || _currBidRound > _maxAskRounds)
			{
				_currentPhase = Phase.Bidding;
			}
		}

		private void UpdateRedealNeeded()
		{
			// Set only after at least one bid, and only when every entry is a pass.
			RedealNeeded = false;

			if (_lastBidPlayer == null) { return; }

			foreach (KeyValuePair<int, Bid> kv in _playerBids)
			{
				if (kv.Value == null) { return; }
				if (kv.Value.type != Bid.Type.Pass) { return; }
			}

			RedealNeeded = true;
		}

		private void UpdateWinningBid()
		{
			// No winner while anyone has not bid or is waiting, or while more than one live bid
			// remains.
			if (!LastBidStanding()) { WinningBid = null; return; }
			UpdateHighestBid();
			WinningBid = HighestBid;
		}

		private void UpdateHighestBid()
		{
			HighestBid = null;

			foreach (KeyValuePair<int, Bid> kv in _playerBids)
			{
				if (kv.Value != null)
				{
					if (HighestBid == null)
					{
						HighestBid = kv.Value;
					}
					else if (HighestBid < kv.Value)
					{
						HighestBid = kv.Value;
					}
				}
			}
		}

		private bool LastBidStanding()
		{
			if (_currentPhase == Phase.AskAccept) { return false; }

			// Counts live non-pass bids, folding a bid into the last counted one when it is the
			// same bid or ArePartners holds. A count of exactly one means the auction is decided.
			int counter = 0;
			Bid currBid = null;

			foreach (KeyValuePair<int, Bid> kv in _playerBids)
			{
				if (kv.Value == null || kv.Value.type == Bid.Type.Wait) { return false; }

				if (kv.Value.type != Bid.Type.Pass)
				{
					if (currBid == null || (currBid != kv.Value && !currBid.ArePartners(kv.Value)))
					{
						currBid = kv.Value;
						counter++;
					}
				}
			}

			return counter == 1;
		}

		public int? GetWinningPlayerId()
		{
			if (WinningBid != null)
			{
				foreach (KeyValuePair<int, Bid> kv in _playerBids)
				{
					if (kv.Value == WinningBid)
					{
						return kv.Key;
					}
				}
			}

			return null;
		}

		public CobraPlayer GetWinningPlayer()
		{
			int? playerId = GetWinningPlayerId();
			return (playerId == null) ? null : _ccgManager.GetPlayerById(playerId.Value);
		}

		public CobraPlayer GetNextPlayer()
		{
			CobraPlayer result = null;

			// Before any bid the turn goes to the player after the dealer, so SetDealer must come
			// first. After a redeal or a win this returns null.
			if (_lastBidPlayer == null)
			{
				result = _ccgManager.GetNextPlayer(_dealer);
			}
			else if (!RedealNeeded && !IsWinningBid)
			{
				result = _ccgManager.GetPlayerById(_lastBidPlayer.Value);
				Bid b;
				bool found = false;

				// Walks on from the last bidder, bumping the round whenever it reaches the first
				// bidder, even if that player is then skipped. It stops at a player with no bid
				// and skips passes. In Bidding it stops only where the bid is below HighestBid,
				// and an ask also needs an open suit or partner status. In AskAccept it stops
				// where the bid's suit status is not 3.
				do
				{
					result = _ccgManager.GetNextPlayer(result);

					b = GetBid(result);

					if (_firstBidPlayer == result.Id())
					{
						_currBidRound = _currBidRound + 1;
					}
				
					if (b == null)
					{
						found = true;
						break;
					}

					if (b.type == Bid.Type.Pass)
					{
						found = false;
					}
					else if (_currentPhase == Phase.Bidding)
					{
						if (b.type == Bid.Type.AskAccept)
						{
							int colorStatus	= GetColorBidStatus(b.suit);
							found = ((colorStatus != 3 || b.isPartner) && b < HighestBid);
						}
						else
						{
							found = b < HighestBid;
						}
					}
					else
					{
						int colorStatus	= GetColorBidStatus(b.suit);
						found = (colorStatus != 3);
					}
				} while (!found);
			}

			return result;
		}

		public CobraPlayer GetStartPlayer()
		{
			if (WinningBid == null) { return null; }

			// Abondance and Slam bidders lead, Troel is led by the troel partner, and other
			// contracts by the player after the dealer.
			if (WinningBid.type == Bid.Type.Abondance || WinningBid.type == Bid.Type.Slam)
			{
				return _ccgManager.GetPlayerById(GetWinningPlayerId().Value);
			}

			if (WinningBid.type == Bid.Type.Troel)
			{
				return GetTroelPartner();
			}

			return _ccgManager.GetNextPlayer(_dealer);
		}

		public void PlaceBid(CobraPlayer player, Bid b)
		{
			// Rejected bids become passes by changing the caller's Bid object, so the player still
			// counts as having acted.
			if (!IsBidPossible(player, b))
			{
				b.type = Bid.Type.Pass;
				b.tricks = 0;
				b.suit = SUIT.NONE;
			}

			_lastBidPlayer = player.Id();

			if (_firstBidPlayer == null)
			{
				_firstBidPlayer = player.Id();
			}

			SetBid(player, b);
			// Phase goes first because LastBidStanding refuses any winner during AskAccept.
			UpdatePhase();
			UpdateHighestBid();
			UpdateWinningBid();
			UpdateRedealNeeded();
		}

		public void SetBid(CobraPlayer player, Bid b)
		{
			_playerBids[player.Id()] = b;
			_bidVisuals[player.Id()].UpdateVisual(b);

			foreach (KeyValuePair<int, Bid> kv in _playerBids)
			{
				if (kv.Value == null) { continue; }
				kv.Value.UpdateToPartner(b);
			}
		}

		public Bid GetBid(CobraPlayer player)
		{
			return GetBid(player.Id());
		}

		public Bid GetBid(int player)
		{
			if (_playerBids.ContainsKey(player))
			{
				return _playerBids[player];
			}

			return null;
		}

		public bool IsBidPossible(CobraPlayer player, Bid bid)
		{
			if (bid.type == Bid.Type.Pass) { return  true; }

			Bid serverBid = GetBid(player);
			int colorStatus = GetColorBidStatus(bid.suit);

			// After passing nothing else is allowed; after waiting, only a partner acceptance is
			// allowed.
			if (serverBid != null)
			{
				switch (serverBid.type)
				{
				case Bid.Type.Pass:
					return false;

				case Bid.Type.Wait:
					if (bid.type != Bid.Type.AskAccept || !bid.isPartner)
					{
						return false;
					}
					break;
				}
			}

			switch (bid.type)
			{
			// Status 0 means the suit is untouched and 1 that it holds one plain ask. In
			// AskAccept, a partner acceptance needs status 1, and a fresh ask needs status 0, at
			// least two open players and a round before the last. In Bidding, a player who already
			// bid may not change suit.
			case Bid.Type.AskAccept:
				if (serverBid != null && serverBid.type == Bid.Type.Solo) { return false; }
				if (_currentPhase == Phase.AskAccept)
				{
					if (bid.isPartner) { return colorStatus == 1; }
					if ((_currBidRound == _maxAskRounds) || CountOpenPlayers() < 2) { return false; }
					return colorStatus == 0;
				}
				else if (_currentPhase == Phase.Bidding && serverBid != null && serverBid.suit != bid.suit) { return false; }
				break;

			case Bid.Type.Solo:
				// A partner acceptor cannot go solo. In AskAccept a player may turn their own
				// unanswered ask into a solo in that suit; otherwise a solo needs at most one open
				// player and an untouched suit.
				if (serverBid != null && serverBid.type == Bid.Type.AskAccept && serverBid.isPartner) { return false; }
				if (_currentPhase == Phase.AskAccept)
				{
					if (serverBid != null && serverBid.type == Bid.Type.AskAccept && serverBid.suit == bid.suit) { return colorStatus == 1; }
					if (CountOpenPlayers() > 1) { return false; }
					return colorStatus == 0;
				}
				else if (_currentPhase == Phase.Bidding && serverBid != null && serverBid.suit != bid.suit) { return false; }
				break;

			case Bid.Type.Abondance:
			case Bid.Type.Slam:
				if (_currBidRound > 1) { return false; }
				break;

			case Bid.Type.Piccolo:
			case Bid.Type.SmallMisere:
			case Bid.Type.GrandMisere:
				// For these types, equalling the highest bid's type is allowed without beating it.
				if (HighestBid != null && bid.type == HighestBid.type) { return true; }
				break;

			case Bid.Type.Wait:
				if (_firstBidPlayer != null) { return false; }
				break;
			}

			return (HighestBid == null || bid > HighestBid);
		}

		public bool RegisterPlayingTeams()
		{
			if (!IsWinningBid) { return false; }

			// The troel partner receives a partner Troel bid so it joins the bidding team.
			if (WinningBid.type == Bid.Type.Troel)
			{
				CobraPlayer troelPartner = GetTroelPartner();
				SetBid(troelPartner, new Bid(Bid.Type.Troel, true));
			}

			List<Team> teamList = new List<Team>();

			int teamCounter = 0;
			Team passTeam = new Team(3, "pass");
			Team team = null;

			// Every entry is dereferenced, which is only certain when LastBidStanding set the
			// winner. Each misere or piccolo bidder gets its own team, the first with id 0 and the
			// name bidTeam1, since the counter rises before concatenation. Other contracts join
			// the last team created, or a new one. Everyone else goes to pass team 3, which is
			// added last.
			foreach (KeyValuePair<int, Bid> kv in _playerBids)
			{
				Team currTeam = passTeam;

				switch (kv.Value.type)
				{
				case Bid.Type.SmallMisere:
				case Bid.Type.Piccolo:
				case Bid.Type.GrandMisere:
				case Bid.Type.OpenMisere:
					team = new Team(teamCounter++, "bidTeam" + teamCounter);
					teamList.Add(team);
					currTeam = team;
					break;

				case Bid.Type.AskAccept:
				case Bid.Type.Solo:
				case Bid.Type.Abondance:
				case Bid.Type.Troel:
				case Bid.Type.Slam:
					if (team == null)
					{
						team = new Team(teamCounter, "bidTeam");
						teamList.Add(team);
					}
					currTeam = team;
					break;
				}

				currTeam.AddMember(new TeamMember(_ccgManager.GetPlayerById(kv.Key), kv.Key));
			}

			teamList.Add(passTeam);

			_ccgManager.RegisterTeams(teamList, false);

			return true;
		}

		public CobraPlayer CheckTroel()
		{
			foreach (CobraPlayer p in _ccgManager.Room.Players)
			{
				List<IRegionObject> objList = _ccgManager.GetRegion(p, "hand").GetRegionObjectList();

				// First player in room order holding at least three rank-1 cards.
				if (Utils.CountCardsOfRank(objList, 1) >= 3)
				{
					return p;
				}
			}

			return null;
		}

		public CobraPlayer GetTroelPartner()
		{
			if (!IsWinningBid) { return null; }

			// Cached until Reset. Prefers the first player holding exactly one rank-1 card.
			// Failing that, it tries hearts from rank 13 down, taking the first player other than
			// the winner who holds that card.
			if (_troelPartner == null)
			{
				int winnerId = GetWinningPlayerId().Value;

				foreach (KeyValuePair<int, Bid> kv in _playerBids)
				{
					CobraPlayer player = _ccgManager.GetPlayerById(kv.Key);
					List<IRegionObject> objList = _ccgManager.GetRegion(player, "hand").GetRegionObjectList();

					if (Utils.CountCardsOfRank(objList, 1) == 1)
					{
						_troelPartner = player;
						break;
					}
				}

				for (int card = 13; _troelPartner == null && card > 0; card--)
				{
					foreach (KeyValuePair<int, Bid> kv in _playerBids)
					{
						CobraPlayer player = _ccgManager.GetPlayerById(kv.Key);
						List<IRegionObject> objList = _ccgManager.GetRegion(player, "hand").GetRegionObjectList();

						if (Utils.CountCardsOfSuitAndRank(objList, SUIT.HEARTS, card) == 1 && player.Id() != winnerId)
						{
							_troelPartner = player;
							break;
						}
					}
				}
			}

			return _troelPartner;
		}

		public int GetColorBidStatus(SUIT s)
		{
			// Bids in this suit combine as bits: a plain ask sets 1 and a partner acceptance sets
			// 2, so both together give 3, and a solo sets 3 outright.
			int retVal = 0;

			foreach (KeyValuePair<int, Bid> kv in _playerBids)
			{
				if (kv.Value != null && kv.Value.suit == s)
				{
					switch (kv.Value.type)
					{
					case Bid.Type.AskAccept:
						if (kv.Value.isPartner) { retVal |= 2; }
						else { retVal |= 1; }
						break;

					case Bid.Type.Solo:
						retVal = 3;
						break;
					}
				}
			}

			return retVal;
		}

		public int CountOpenPlayers()
		{
			int result = 0;

			// Open means no bid, a wait, or an ask whose suit is not closed.
			foreach (KeyValuePair<int, Bid> kv in _playerBids)
			{
				if (kv.Value == null)
				{
					result++;
					continue;
				}

				if (kv.Value.type == Bid.Type.AskAccept && GetColorBidStatus(kv.Value.suit) != 3)
				{
					result++;
					continue;
				}

				if (kv.Value.type == Bid.Type.Wait)
				{
					result++;
					continue;
				}
			}

			return result;
		}

		public int? BidSuccesfull(CobraPlayer p)
		{
			Bid b = GetBid(p);
			if (b == null) { return null; }

			// Null for no bid or a type without a contract. Trick contracts give the surplus, e.g.
			// contract 8 with 6 tricks gives -2, counting the first registered team's tricks for
			// asks and Troel. Miseres need zero tricks and Piccolo exactly one, else -1.
			int	contract	= b.tricks;
			int	tricks		= 0;

			switch (b.type)
			{
			case Bid.Type.AskAccept:
			case Bid.Type.Troel:
				tricks = Utils.CountTeamTricks(_ccgManager.TeamList[0]);
				break;

			case Bid.Type.Solo:
			case Bid.Type.SmallMisere:
			case Bid.Type.Piccolo:
			case Bid.Type.Abondance:
			case Bid.Type.GrandMisere:
			case Bid.Type.OpenMisere:
			case Bid.Type.Slam:
				tricks = Utils.CountPlayerTricks(p);
				break;
			}

			switch (b.type)
			{
			case Bid.Type.AskAccept:
			case Bid.Type.Solo:
			case Bid.Type.Abondance:
			case Bid.Type.Troel:
			case Bid.Type.Slam:
				return tricks - contract;

			case Bid.Type.SmallMisere:
			case Bid.Type.GrandMisere:
			case Bid.Type.OpenMisere:
				return (tricks == 0) ? 0 : -1;

			case Bid.Type.Piccolo:
				return (tricks == 1) ? 0 : -1;
			}

			return null;
		}
	}
}
