/*
 * Tracks the bidding of one deal, keeping each player's current bid in a dictionary keyed by
 * player id (null means no bid yet) next to the visual that shows it. A deal starts with Reset and
 * then SetDealer. GetNextPlayer picks who acts, and IsBidPossible filters a proposed bid. PlaceBid
 * stores the bid and then recomputes the phase, highest bid, winning bid and redeal flag, in that
 * order. Once a bid has won, RegisterPlayingTeams splits the players into bidding and pass teams,
 * which the team queries, the start player and the trick checks in BidSuccesfull and
 * CheckEarlyFail then rely on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using BidType = JalvaNor.Bulldog.Game.Kleurenwiezen.Model.Bid.Type;
using Bid = JalvaNor.Bulldog.Game.Kleurenwiezen.Model.Bid;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen.Control
{
	public class BidWrapper
	{
		/// <summary>
		/// AskAccept is the opening phase, in which suits are asked and accepted. UpdatePhase moves
		/// to Bidding when every entry is settled, when a bid above Bid.SpecialTypeThreshold
		/// appears, or when the round counter passes _maxAskRounds. Only Reset moves back to
		/// AskAccept.
		/// </summary>
		public enum Phase
		{
			AskAccept,
			Bidding
		}

		private KleurenwiezenGame _core;

		/// <summary>
		/// Reset adds one key per player, so the key set defines who takes part. Every key must
		/// also have an entry in _bidVisuals, because SetBid and Reset index it directly.
		/// </summary>
		private Dictionary<int,Bid> _playerBids = new Dictionary<int, Bid>();
		private Dictionary<int,BidVisual> _bidVisuals = new Dictionary<int, BidVisual>();

		/// <summary>
		/// Starts at 1. GetNextPlayer raises it each time its search passes the first bidder's
		/// seat, so it counts laps around the table.
		/// </summary>
		private int _currBidRound = 1;
		public int CurrentBidRound
		{
			get{ return _currBidRound; }
			set{ _currBidRound = value; }
		}
		/// <summary>
		/// With 3, IsLastAskAcceptRound holds in round 3, and UpdatePhase forces Bidding from round
		/// 4 on.
		/// </summary>
		private int _maxAskRounds = 3;

		private CobraPlayer _dealer;
		private CobraPlayer _troelPartner;

		/// <summary>
		/// These are held as ids, and Switch rewrites them when a seat changes hands. A null
		/// _firstBidPlayer is what IsFirstBid reports.
		/// </summary>
		private int? _lastBidPlayer;
		private int? _firstBidPlayer;

		public Bid HighestBid { get; private set;}
		public Bid WinningBid { get; private set;}
		public bool IsWinningBid{ get{ return WinningBid != null; } }

		public bool RedealNeeded { get; private set;}

		private Phase _currentPhase;
		public Phase CurrentPhase{ get{ return _currentPhase;}}

		public int? LastBidPlayerId { get{ return _lastBidPlayer; } }
		public bool IsLastAskAcceptRound{ get{ return _currBidRound == _maxAskRounds;} }
		public bool IsFirstBid { get { return _firstBidPlayer == null; } }

		/// <summary>
		/// Players who bid each misere kind, appended in order by SetBid. LastMiserieBidPlayer
		/// reads the last entry for the winning type. Reset leaves these lists as they are.
		/// </summary>
		private List<CobraPlayer> _lastGrandMiserieBidPlayers = new List<CobraPlayer>();
		private List<CobraPlayer> _lastOpenMiserieBidPlayers = new List<CobraPlayer>();
		private List<CobraPlayer> _lastSmallMiserieBidPlayers = new List<CobraPlayer>();
		private List<CobraPlayer> _lastPiccoloBidPlayers = new List<CobraPlayer>();

		public BidWrapper(KleurenwiezenGame core)
		{
			_core = core;
		}

		/// <summary>
		/// Dictionary.Add throws for a second visual on the same player, so each player is
		/// registered once. Switch moves the entry when a seat is taken over.
		/// </summary>
		public void AddVisual(CobraPlayer player, BidVisual bv)
		{
			_bidVisuals.Add(player.Id(), bv);
		}

		/// <summary>
		/// Returns early until teams exist, because InPassTeam walks TeamList. Players on the pass
		/// team get their icon hidden, and the rest show the winning bid, which may be null.
		/// </summary>
		public void UpdateVisuals()
		{
			if(_core.CGManager.TeamList == null)
				return;
			
			foreach(KeyValuePair<int, BidVisual> entry in _bidVisuals)
			{
				if(!InPassTeam(entry.Key))
				{
					entry.Value.UpdateVisual(WinningBid);
				}
				else
				{
					entry.Value.AvatarView.ShowIcon = false;
				}
			}
		}

		/// <summary>
		/// Clears all per-deal state, including the dealer, so SetDealer must follow before
		/// GetNextPlayer or GetStartPlayer. Each listed player needs a visual from AddVisual, or
		/// the indexer throws.
		/// </summary>
		public void Reset(List<CobraPlayer> players)
		{
			_currBidRound = 1;
			_currentPhase = Phase.AskAccept;
			HighestBid = null;
			WinningBid = null;
			RedealNeeded = false;
			_firstBidPlayer = null;
			_lastBidPlayer = null;
			_dealer = null;
			_troelPartner = null;

			_playerBids.Clear();
			foreach(CobraPlayer player in players)
			{
				_playerBids.Add(player.Id(), null);
				_bidVisuals[player.Id()].UpdateVisual(null);
			}

			_core.ShowDealerIcon();
		}

		public void SetDealer(CobraPlayer dealer)
		{
			_dealer = dealer;
		}

		private static void ReplacePlayer(List<CobraPlayer> list, CobraPlayer oldPlayer, CobraPlayer newPlayer)
		{
			for(int i = 0; i < list.Count; i++)
			{
				if(list[i] == oldPlayer)
					list[i] = newPlayer;
			}
		}

		/// <summary>
		/// Does nothing when the old player has no bid entry or the new one already has one.
		/// Otherwise the bid and its visual move to the new id, and the first and last bidder ids
		/// follow, so round counting and turn order carry on from the same seats.
		/// </summary>
		public void Switch(CobraPlayer oldPlayer, CobraPlayer newPlayer)
		{
			if(!_playerBids.ContainsKey(oldPlayer.Id()) || _playerBids.ContainsKey(newPlayer.Id()))
			{
				DebugConsole.LogError("trying to switch from none existing bid or to existing");
				return;
			}
			
			Bid bid = _playerBids[oldPlayer.Id()];
			BidVisual bidVisual = _bidVisuals[oldPlayer.Id()];
			_playerBids.Remove(oldPlayer.Id());
			_playerBids.Add(newPlayer.Id(), bid);
			_bidVisuals.Remove(oldPlayer.Id());
			_bidVisuals.Add(newPlayer.Id(), bidVisual);
			// The new player takes the old player's place in each misere list it appears in.
			ReplacePlayer(_lastGrandMiserieBidPlayers, oldPlayer, newPlayer);
			ReplacePlayer(_lastOpenMiserieBidPlayers, oldPlayer, newPlayer);
			ReplacePlayer(_lastPiccoloBidPlayers, oldPlayer, newPlayer);
			ReplacePlayer(_lastSmallMiserieBidPlayers, oldPlayer, newPlayer);
			if(_lastBidPlayer != null && _lastBidPlayer.Value == oldPlayer.Id())
			{
				_lastBidPlayer = newPlayer.Id();
			}
			if(_firstBidPlayer != null && _firstBidPlayer.Value == oldPlayer.Id())
			{
				_firstBidPlayer = newPlayer.Id();
			}
		}

		/// <summary>
		/// Only acts in the AskAccept phase. An empty entry, or an AskAccept whose suit is below
		/// status 3, clears the flag. A bid weighing more than Bid.SpecialTypeThreshold sets the
		/// flag and ends the loop, overriding entries checked before it and skipping those after
		/// it.
		/// </summary>
		private void UpdatePhase()
		{
			if(_currentPhase != Phase.AskAccept)
				return;

			bool allPlayersMadeACorrectBid = true;

			foreach(KeyValuePair<int, Bid> entry in _playerBids)
			{
				if(entry.Value == null)
				{
					allPlayersMadeACorrectBid = false;
				}
				else if(entry.Value.type == BidType.AskAccept && GetColorBidStatus(entry.Value.suit) != 3)
				{
					allPlayersMadeACorrectBid = false;
				}
				else if(entry.Value.GetWeight() > Bid.SpecialTypeThreshold)
				{
					allPlayersMadeACorrectBid = true;
					break;
				}
			}

			if(allPlayersMadeACorrectBid || _currBidRound > _maxAskRounds)
			{
				DebugConsole.Log("all players made a 'correct' bid or the bidding round limit is reached");
				_currentPhase = Phase.Bidding;
			}
		}

		/// <summary>
		/// A redeal is needed only when at least one bid has been placed and every entry, with none
		/// left empty, is a Pass.
		/// </summary>
		private void UpdateRedealNeeded()
		{
			RedealNeeded = false;
			
			if(_lastBidPlayer == null)
				return;
			
			foreach(KeyValuePair<int, Bid> entry in _playerBids)
			{
				if( entry.Value == null || entry.Value.type != BidType.Pass )
				{
					return;
				}
			}
			
			RedealNeeded = true;
		}


		/// <summary>
		/// LastBidStanding reads HighestBid's type, so HighestBid must already be current; PlaceBid
		/// calls UpdateHighestBid just before this.
		/// </summary>
		private void UpdateWinningBid()
		{
			if(!LastBidStanding())
			{
				WinningBid = null;
				return;
			}
			
			UpdateHighestBid();
			WinningBid = HighestBid;
		}

		/// <summary>
		/// Stays null when nobody has bid. Only a strictly greater bid by Bid's &lt; operator
		/// replaces the current one, so among equal bids the first in dictionary order is kept.
		/// </summary>
		private void UpdateHighestBid()
		{
			HighestBid = null;
			
			foreach(KeyValuePair<int, Bid> entry in _playerBids)
			{
				if(entry.Value != null)
				{
					if(HighestBid == null)
					{
						HighestBid = entry.Value;
					}
					else if(HighestBid < entry.Value)
					{
						HighestBid = entry.Value;
					}
				}
			}
		}
		
		/// <summary>
		/// A bid stands only in Bidding, with no entry empty or on Wait, and with exactly one group
		/// of non-pass bids left; a Troel never stands in round 1. nPass counts each non-pass bid
		/// that differs from the current standing bid and is not its partner. Two partnered bids
		/// therefore count once, while an unrelated third bidder raises the count to 2.
		/// </summary>
		private bool LastBidStanding()
		{
			if(HighestBid.type == Bid.Type.Troel && CurrentBidRound <= 1)
				return false;
			
			if(_currentPhase == Phase.AskAccept)
				return false;
			
			int nPass = 0;
			Bid standingBid = null;
			foreach(KeyValuePair<int, Bid> entry in _playerBids)
			{
				if(entry.Value == null || entry.Value.type == Bid.Type.Wait)
				{
					return false;
				}
				else if(entry.Value.type != Bid.Type.Pass)
				{
					if(standingBid == null || ( standingBid != entry.Value && !standingBid.ArePartners(entry.Value) ) )
					{
						standingBid = entry.Value;
						nPass++;
					}
				}
			}
			
			return nPass == 1;
		}

		/// <summary>
		/// Returns the key of the first entry, in dictionary order, whose bid equals WinningBid, or
		/// null when no bid has won.
		/// </summary>
		public int? GetWinningPlayerId()
		{
			if(WinningBid != null)
			{
				foreach(KeyValuePair<int, Bid> entry in _playerBids)
				{
					if(entry.Value == WinningBid)
					{
						return entry.Key;
					}
				}
			}
			
			return null;
		}

		public CobraPlayer GetWinningPlayer()
		{
			int? playerId = GetWinningPlayerId();
			
			if(playerId == null)
				return null;
			
			return Utils.GetPlayerById(playerId.Value);
		}

		/// <summary>
		/// Returns the player after the dealer when nobody has bid yet, and null once a redeal is
		/// needed or a bid has won. Otherwise it walks around the table from the last bidder,
		/// skipping players whose current bid needs no answer.
		/// </summary>
		public CobraPlayer GetNextPlayer()
		{
			CobraPlayer next = null;
			
			if(_lastBidPlayer == null)
			{
				next = _core.CGManager.GetNextPlayer(_dealer);
			}
			else if(!RedealNeeded && !IsWinningBid)
			{
				next = Utils.GetPlayerById(_lastBidPlayer.Value);
				Bid currBid;
				
				bool foundNextBidder = false;
				while(!foundNextBidder)
				{
					next = _core.CGManager.GetNextPlayer(next);

					currBid = GetBid(next);

					// Passing the first bidder's seat starts a new round. The counter feeds
					// IsLastAskAcceptRound and the round limit in UpdatePhase.
					if(_firstBidPlayer == next.Id() && _firstBidPlayer != null)
					{
						_currBidRound++;
					}
					
					// A player with no bid must act, and a Troel holder is always given the turn.
					if(currBid == null || currBid.type == Bid.Type.Troel)
					{
						foundNextBidder = true;
						break;
					}
					
					// A player who passed never acts again, so the search moves on.
					if(currBid.type == Bid.Type.Pass)
					{
						foundNextBidder = false;
					}
					else if (_currentPhase == Phase.Bidding)
					{
						// In Bidding, an asker whose suit is settled at status 3 is skipped. The
						// accepting partner, and any ask that is not yet settled, act only if
						// their bid is now below HighestBid.
						if(currBid.type == Bid.Type.AskAccept)
						{
							int status = GetColorBidStatus(currBid.suit);
							//special exception voor eigen partner
							if(status == 3 && !currBid.isPartner)
								foundNextBidder = false;
							else
								foundNextBidder = currBid < HighestBid;
						}
						else
						{
							foundNextBidder = currBid < HighestBid;
						}
					}
					else
					{
						// In AskAccept, a player acts again while their suit is below status 3.
						// Solo and Abondance set their suit to 3, so their holders are skipped
						// here.
						int status = GetColorBidStatus(currBid.suit);
						foundNextBidder = !(status == 3);
					}
				}
				
			}
			
			return next;
		}

		/// <summary>
		/// Abondance and slam winners lead themselves, a Troel is led by the troel partner, and
		/// every other contract is led by the player after the dealer. Returns null before a bid
		/// has won.
		/// </summary>
		public CobraPlayer GetStartPlayer()
		{
			if(WinningBid == null)
				return null;
			
			if(WinningBid.type == Bid.Type.Abondance || WinningBid.type == Bid.Type.SmallSlam || WinningBid.type == Bid.Type.GrandSlam)
			{
				return Utils.GetPlayerById(GetWinningPlayerId().Value);
			}
			else if(WinningBid.type == Bid.Type.Troel)
			{
				return GetTroelPartner();
			}
			else
			{
				return _core.CGManager.GetNextPlayer(_dealer);
			}
		}

		/// <summary>
		/// Validates, stores and then re-derives all state. UpdateWinningBid needs both the new
		/// phase and the new highest bid, so it runs after UpdatePhase and UpdateHighestBid.
		/// </summary>
		public void PlaceBid(CobraPlayer player, Bid b)
		{
			bool fixPass = false;
			Bid prevBid = GetBid(player);

			// A troel holder who passes while CountBids is 1 (only their own entry is neither
			// empty nor a Pass) keeps the earlier Troel bid, and that bid skips IsBidPossible.
			if(prevBid != null && b.type == Bid.Type.Pass && prevBid.type == Bid.Type.Troel && CountBids() == 1)
			{
				Debug.Log("BROOOOOOL PASS: REVERTING TO TROEL VOOR DE LEUTE");
				b = prevBid;
				fixPass = true;
			}

			// A rejected bid is not refused but turned into a Pass in place, so the caller's Bid
			// object is changed.
			if(!IsBidPossible(player, b) && !fixPass)
			{
				b.type = Bid.Type.Pass;
				b.tricks = 0;
				b.suit = SUIT.NONE;
			}
			
			_lastBidPlayer = player.Id();
			if(_firstBidPlayer == null)
				_firstBidPlayer = player.Id();
			
			SetBid(player, b);
			UpdatePhase();
			UpdateHighestBid();
			UpdateWinningBid();
			UpdateRedealNeeded();
		}

		/// <summary>
		/// RegisterPlayingTeams also calls this directly, to copy the winning Troel to the partner.
		/// After storing, every non-null bid, the new one included, is passed the new bid through
		/// UpdateToPartner.
		/// </summary>
		public void SetBid(CobraPlayer player, Bid b)
		{
			if(b.type == Bid.Type.GrandMisere)
				_lastGrandMiserieBidPlayers.Add(player);
			else if(b.type == Bid.Type.OpenMisere)
				_lastOpenMiserieBidPlayers.Add(player);
			else if(b.type == Bid.Type.SmallMisere)
				_lastSmallMiserieBidPlayers.Add(player);
			else if(b.type == Bid.Type.Piccolo)
				_lastPiccoloBidPlayers.Add(player);
			
			_playerBids[player.Id()] = b;
			_bidVisuals[player.Id()].UpdateVisual(b);
			
			foreach(KeyValuePair<int, Bid> entry in _playerBids)
			{
				if(entry.Value == null)
					continue;

				entry.Value.UpdateToPartner(b);
			}
		}
		
		/// <summary>
		/// Returns the latest bidder of the winning misere kind from the history lists, or null
		/// when no bid has won or it is of another type.
		/// </summary>
		public CobraPlayer LastMiserieBidPlayer{
			get {
				if(WinningBid != null)
				{
					if(WinningBid.type == Bid.Type.GrandMisere)
						return _lastGrandMiserieBidPlayers[_lastGrandMiserieBidPlayers.Count-1];
					else if(WinningBid.type == Bid.Type.OpenMisere)
						return _lastOpenMiserieBidPlayers[_lastOpenMiserieBidPlayers.Count-1];
					else if(WinningBid.type == Bid.Type.SmallMisere)
						return _lastSmallMiserieBidPlayers[_lastSmallMiserieBidPlayers.Count-1];
					else if(WinningBid.type == Bid.Type.Piccolo)
						return _lastPiccoloBidPlayers[_lastPiccoloBidPlayers.Count-1];
				}
				return null;
			}
		}

		public Bid GetBid(CobraPlayer player)
		{
			return GetBid(player.Id());
		}

		/// <summary>
		/// Unknown ids and players who have not bid both give null.
		/// </summary>
		public Bid GetBid(int player)
		{
			if(_playerBids.ContainsKey(player))
			{
				return _playerBids[player];
			}
			return null;
		}

		/// <summary>
		/// Pass is always allowed, and a player who has passed can bid nothing else. A player on
		/// Wait may only follow with a partner acceptance or a misere kind. Type rules come next,
		/// and any bid that reaches the end must beat HighestBid by Bid's &gt; operator.
		/// </summary>
		public bool IsBidPossible(CobraPlayer player, Bid bid)
		{
			if(bid.type == Bid.Type.Pass)
				return true;
			
			Bid currBid = GetBid(player);
			// Status codes from GetColorBidStatus: 0 means untouched, 1 asked only, 2 accepted
			// only, and 3 asked and accepted or claimed by Solo or Abondance.
			int colorStatus = GetColorBidStatus(bid.suit);

			if(currBid != null && currBid.type == Bid.Type.Pass)
				return false;
			
			if(currBid != null && currBid.type == Bid.Type.Wait && 
				( (bid.type == Bid.Type.AskAccept && !bid.isPartner) || (bid.type != Bid.Type.AskAccept
				                                                         && bid.type != Bid.Type.SmallMisere
				                                                         && bid.type != Bid.Type.Piccolo
				                                                         && bid.type != Bid.Type.GrandMisere
				                                                         && bid.type != Bid.Type.OpenMisere) ) )
			{
				return false;
			}

			// A misere of the highest bid's type returns true without the final comparison, so
			// several players can share one misere. Other miseres still need the final comparison.
			if(bid.type == Bid.Type.SmallMisere || bid.type == Bid.Type.Piccolo || bid.type == Bid.Type.GrandMisere)
			{
				//a misere of the same type as the highest bid is allowed
				if(HighestBid != null && bid.type == HighestBid.type)
					return true;
			}
			else if(bid.type == Bid.Type.Wait)
			{
				// Wait is only allowed as the very first bid of the deal.
				if(!IsFirstBid)
					return false;
			}
			else if(bid.type == Bid.Type.AskAccept)
			{
				if(currBid != null && currBid.type == Bid.Type.Solo)
				{
					return false;
				}

				// Accepting needs a suit that is asked but not accepted (status 1). Asking needs
				// at least one card of the suit, and is refused in the last ask round or with
				// fewer than two open players. It also needs an untouched suit, unless it repeats
				// the player's current bid.
				if(_currentPhase == Phase.AskAccept)
				{

					if(bid.isPartner)
						return colorStatus == 1;

					List<IRegionObject> playerHand = _core.CGManager.GetRegion(player, "hand").GetRegionObjectList();
					if(Utils.CountCardsOfSuit(playerHand, bid.suit) == 0)
						return false;

					if(_currBidRound == _maxAskRounds || CountOpenPlayers() < 2)
						return false;

					if(bid == currBid)
						return true;
					else
						return colorStatus == 0;
				}
				else if(_currentPhase == Phase.Bidding && currBid != null && currBid.suit != bid.suit)
				{
					// In Bidding, a player who already holds a bid may only raise in the same
					// suit.
					return false;
				}
			}
			else if(bid.type == Bid.Type.Solo)
			{
				// A player who accepted as partner cannot switch to Solo.
				if(currBid != null && currBid.type == Bid.Type.AskAccept && currBid.isPartner)
				{
					return false;
				}
				
				if(_currentPhase == Phase.AskAccept)
				{
					// An asker may upgrade to Solo in the asked suit only while nobody has
					// accepted (status 1). A fresh Solo needs at most one open player, a card of
					// the suit and an untouched suit.
					if(currBid != null && currBid.type == Bid.Type.AskAccept && currBid.suit == bid.suit)
						return colorStatus == 1;

					if(CountOpenPlayers() > 1)
						return false;
					
					List<IRegionObject> playerHand = _core.CGManager.GetRegion(player, "hand").GetRegionObjectList();
					if(Utils.CountCardsOfSuit(playerHand, bid.suit) == 0)
						return false;
					
					return colorStatus == 0;
				}
				else if(_currentPhase == Phase.Bidding && currBid != null && currBid.suit != bid.suit)
				{
					return false;
				}
			}
			else if(bid.type == Bid.Type.Abondance || bid.type == Bid.Type.SmallSlam || bid.type == Bid.Type.GrandSlam )
			{
				// From round 2 on, these bids are closed to players whose current bid is neither
				// in this family nor a Troel; players without a bid may still make them. Changing
				// suit requires an untouched suit.
				if(_currBidRound > 1 && currBid != null && (!(currBid.type == Bid.Type.Abondance || 
					currBid.type == Bid.Type.SmallSlam || currBid.type == Bid.Type.GrandSlam) 
					&& currBid.type != Bid.Type.Troel))
					return false;

				if(currBid == null || currBid.suit != bid.suit)
				{
					if(colorStatus != 0)
						return false;
				}
			}

			if(HighestBid != null)
				return bid > HighestBid;

			
			return true;
		}

		//called once winning bid is determined
		public bool RegisterPlayingTeams()
		{
			// Registers nothing and returns false until a bid has won. By then every entry must
			// hold a bid, because the loop reads each bid's type.
			if(!IsWinningBid)
				return false;
			
			// The troel partner receives the winning bid itself, so the partner joins the bidding
			// team below.
			if(WinningBid.type == Bid.Type.Troel)
			{
				CobraPlayer partner = GetTroelPartner();
				SetBid(partner, WinningBid); 	//to remove partner ask dialog of UI
			}

			List<Team> teamList = new List<Team>();
			int amountOfTeams = 0;
			Team passTeam = new Team(3, "pass");
			Team leaderTeam = null;
			
			foreach(KeyValuePair<int, Bid> entry in _playerBids)
			{
				// Pass, Wait and any type not listed fall to the default and join the pass team,
				// created with id 3.
				Team teamToJoin = passTeam;
				
				switch(entry.Value.type)
				{
					case Bid.Type.SmallMisere:
					case Bid.Type.Piccolo:
					case Bid.Type.GrandMisere:
					case Bid.Type.OpenMisere:
						// Each misere bidder gets a team of their own. The id is taken before the
						// increment and the name after it, so the first such team has id 0 and the
						// name bidTeam1. leaderTeam keeps pointing at it, so later non-misere
						// bidders in the loop join that team.
						leaderTeam = new Team(amountOfTeams++, "bidTeam" + amountOfTeams);
						teamList.Add(leaderTeam);
						teamToJoin = leaderTeam;
						break;
					case Bid.Type.AskAccept:
					case Bid.Type.Solo:
					case Bid.Type.Abondance:
					case Bid.Type.Troel:
					case Bid.Type.SmallSlam:
					case Bid.Type.GrandSlam:
						// Non-misere contract bidders share one team, created on first need with
						// the current count as its id, for example id 0 when no misere came first.
						if(leaderTeam == null)
						{
							leaderTeam = new Team(amountOfTeams, "bidTeam");
							teamList.Add(leaderTeam);
						}
						teamToJoin = leaderTeam;
						break;
					default:
					break;
				}
				
				
				teamToJoin.AddMember(new TeamMember(Utils.GetPlayerById(entry.Key), entry.Key));
			}
			
			// The pass team is appended after every bidding team.
			teamList.Add(passTeam);

			_core.CGManager.RegisterTeams(teamList, false);
			
			return true;
		}

		/// <summary>
		/// Compares seat indexes in Room.Players for the player and their first teammate. Returns
		/// true when the teammate sits one seat before the player, wrapping from 0 to 3; for
		/// example, player at 2 and teammate at 1.
		/// </summary>
		public bool InBigRoundPosition(CobraPlayer player)
		{
			List<TeamMember> teamMates = _core.CGManager.GetTeamMatesByPlayer(player);

			int playerIndex = GetIndexOfPlayer(player);
			int teamMateIndex = GetIndexOfPlayer(teamMates[0].Player);

			if((playerIndex == 0 && teamMateIndex == 3) || (playerIndex == 1 && teamMateIndex == 0) || 
				(playerIndex == 2 && teamMateIndex == 1) || (playerIndex == 3 && teamMateIndex == 2))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns -1 for a player not in the room, which matches no case in InBigRoundPosition.
		/// </summary>
		private int GetIndexOfPlayer(CobraPlayer player)
		{
			List<CobraPlayer> players = _core.CGManager.Room.Players;
			
			for(int i = 0; i < players.Count; i++)
			{
				if(players[i].Id() == player.Id())
				{
					return i;
				}
			}
			return -1;
		}

		//only use after the teams have been registered
		public bool InPassTeam(CobraPlayer player)
		{
			return InPassTeam(player.Id());
		}

		/// <summary>
		/// Relies on the team name set in RegisterPlayingTeams.
		/// </summary>
		public bool InPassTeam(int player)
		{
			Team team = GetTeam(player);
			
			return team.Name == "pass";
		}
		
		//only use after the teams have been registered
		public Team GetTeam(CobraPlayer player)
		{
			return GetTeam(player.Id());
		}
		
		/// <summary>
		/// Walks every team's members in order and returns the first team that contains the id, or
		/// null.
		/// </summary>
		public Team GetTeam(int playerId)
		{
			foreach(Team team in _core.CGManager.TeamList)
			{
				foreach(TeamMember teamMember in team.MemberList)
				{
					if(teamMember.Player.Id() == playerId)
					{
						return team;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first player, in room order, holding three cards of rank 1, or null.
		/// </summary>
		public CobraPlayer CheckTroel()
		{
			foreach(CobraPlayer player in _core.CGManager.Room.Players)
			{
				List<IRegionObject> playerHand = _core.CGManager.GetRegion(player, "hand").GetRegionObjectList();
				
				if(Utils.CountCardsOfRank(playerHand, 1) == 3)
				{
					return player;
				}
			}

			return null;
		}

		/// <summary>
		/// Computed once and cached until Reset. The first player holding exactly one rank-1 card
		/// is chosen. If there is none, hearts are scanned from rank 13 down to 1, and the first
		/// holder of that card other than the troel bidder is taken.
		/// </summary>
		public CobraPlayer GetTroelPartner()
		{
			if(!IsWinningBid)
				return null;
			
			if(_troelPartner == null)
			{
				int troelPlayer = GetWinningPlayerId().Value;
				
				//first we look for another troel
				foreach(KeyValuePair<int, Bid> playerBid in _playerBids)
				{
					CobraPlayer p = Utils.GetPlayerById(playerBid.Key);
					List<IRegionObject> playerHand = _core.CGManager.GetRegion(p, "hand").GetRegionObjectList();
					if(Utils.CountCardsOfRank(playerHand, 1) == 1)
					{
						_troelPartner = p;
						break;
					}
				}
				
				for(int i = 13; _troelPartner == null && i > 0; i--)
				{
					foreach(KeyValuePair<int, Bid> playerBid in _playerBids)
					{
						CobraPlayer p = Utils.GetPlayerById(playerBid.Key);
						List<IRegionObject> playerHand = _core.CGManager.GetRegion(p, "hand").GetRegionObjectList();
						if(Utils.CountCardsOfSuitAndRank(playerHand, SUIT.HEARTS, i) == 1 && p.Id() != troelPlayer)
						{
							_troelPartner = p;
							break;
						}
					}
				}
			}

			return _troelPartner;
		}

		/// <summary>
		/// ORs together the bits of every bid on the suit: 1 for an asking AskAccept and 2 for an
		/// accepting one. Solo and Abondance set 3 outright. Example: one player asks hearts and
		/// another accepts hearts, so the result is 1 | 2 = 3; an ask alone gives 1.
		/// </summary>
		public int GetColorBidStatus(SUIT s)
		{
			int bitRepresentation = 0;
			
			foreach(KeyValuePair<int, Bid> playerBid in _playerBids)
			{
				if(playerBid.Value != null && playerBid.Value.suit == s)
				{
					switch(playerBid.Value.type)
					{
					case Bid.Type.AskAccept:
						if(playerBid.Value.isPartner)
							bitRepresentation |= 2; //bit 2 --> 10
						else
							bitRepresentation |= 1; //bit 1 --> 01									
						break;
					case Bid.Type.Solo:
					case Bid.Type.Abondance:
						bitRepresentation = 3; //11
						break;
					}
				}
			}
			
			return bitRepresentation;
		}

		/// <summary>
		/// Counts entries that are empty, on Wait, or an AskAccept whose suit is below status 3.
		/// IsBidPossible uses it to limit asking and Solo.
		/// </summary>
		public int CountOpenPlayers()
		{
			int counter = 0;
			foreach(KeyValuePair<int, Bid> playerBid in _playerBids)
			{
				if(playerBid.Value == null)
				{
					counter++;
				}
				else if (playerBid.Value.type == Bid.Type.AskAccept && GetColorBidStatus(playerBid.Value.suit) != 3)
				{
					counter++;
				}
				else if (playerBid.Value.type == Bid.Type.Wait)
				{
					counter++;
				}
			}
			return counter;
		}

		/// <summary>
		/// Counts entries that are empty or not a Pass, so an untouched deal counts every player.
		/// </summary>
		public int CountBids()
		{
			int counter = 0;
			foreach(KeyValuePair<int, Bid> playerBid in _playerBids)
			{
				Bid bid = playerBid.Value;
				
				if(bid == null || bid.type != Bid.Type.Pass)
				{
					counter++;
				}
			}
			return counter;
		}

		
		
		/// <summary>
		/// For contracts with a target, returns tricks taken minus tricks bid. Met miseres and
		/// piccolos return 0 and failed ones -1. Returns null without a bid, or for other types.
		/// Solo, Abondance, slams and miseres count the player's own tricks, while AskAccept and
		/// Troel count the first registered team's tricks. Example: a Solo for 6 with 8 taken
		/// returns 2, and with 5 taken returns -1.
		/// </summary>
		public int? BidSuccesfull(CobraPlayer p)
		{
			Bid bid = GetBid(p);
			if(bid == null)
				return null;

			int minTricks = bid.tricks;
			int totalTricks = 0;
			
			switch(bid.type)
			{
				case Bid.Type.SmallMisere:
				case Bid.Type.Piccolo:
				case Bid.Type.Solo:
				case Bid.Type.Abondance:
				case Bid.Type.GrandMisere:
				case Bid.Type.OpenMisere:
				case Bid.Type.SmallSlam:
				case Bid.Type.GrandSlam:
					totalTricks = Utils.CountPlayerTricks(p);
					break;
				case Bid.Type.AskAccept:
				case Bid.Type.Troel:
					totalTricks = Utils.CountTeamTricks(_core.CGManager.TeamList[0]);
				break;
				default:
				break;
			}
			switch(bid.type)
			{
				case Bid.Type.Piccolo:
					// Piccolo is met with exactly one trick.
					return totalTricks==1?0:-1;
				case Bid.Type.AskAccept:
				case Bid.Type.Solo:
				case Bid.Type.Abondance:
				case Bid.Type.Troel:
				case Bid.Type.SmallSlam:
				case Bid.Type.GrandSlam:
					return totalTricks - minTricks;
				case Bid.Type.SmallMisere:
				case Bid.Type.GrandMisere:
				case Bid.Type.OpenMisere:
					return totalTricks<=0 ? 0 : -1;
				default:
					break;
			}

			return null;
		}

		/// <summary>
		/// Returns true when no bid has won, and false for the listed types, which are never
		/// checked early. For every other type it looks at each player holding the winning bid and
		/// reports failure only when all of them already fail.
		/// </summary>
		public bool CheckEarlyFail()
		{

			if(WinningBid == null)
				return true;

			switch(WinningBid.type)
			{
				case Bid.Type.Unknown:
					return false;
				case Bid.Type.Pass:
					return false;
				case Bid.Type.AskAccept:
					return false;
				case Bid.Type.Solo:
					return false;
				case Bid.Type.Troel:
					return false;
			}
				
			// Estimates the tricks left per player from the 52-card deck: with 20 cards played,
			// (52 - 20) / 4 = 8.
			int avgTricksRemaining = (int)Math.Floor((double)(52-_core.CardsPlayed)/4);

			int tricksToDeclare = WinningBid.tricks;
			int currPlayerTricks = 0;

			int teamSize = 0;
			int teamFailCounter = 0;

			foreach(CobraPlayer p in _core.CGManager.Room.Players)
			{
				if(GetBid(p) != WinningBid)
					continue;
				
				teamSize++;

				currPlayerTricks = Utils.CountPlayerTricks(p);

				switch(WinningBid.type)
				{
					case Bid.Type.GrandMisere:
					case Bid.Type.OpenMisere:
						if(currPlayerTricks > 0)
							teamFailCounter ++;
						break;
					case Bid.Type.SmallMisere:
						if(currPlayerTricks > 0)
							teamFailCounter ++;
						break;
					case Bid.Type.Piccolo:
						if(currPlayerTricks > 1)
							teamFailCounter ++;
						break;
					case Bid.Type.Abondance:
					case Bid.Type.SmallSlam:
					case Bid.Type.GrandSlam:
						// Fails when even winning every estimated remaining trick cannot reach the
						// target: 3 taken plus 8 remaining is short of 13.
						if(currPlayerTricks + avgTricksRemaining < tricksToDeclare)
							teamFailCounter ++;
						break;
					default:
						break;
				}
			}
			// When no player holds the winning bid, 0 >= 0 also gives true.
			return teamFailCounter >= teamSize;
		}
	}
}
