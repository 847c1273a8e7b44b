/*
 * Tracks one deal's Wiezen bidding: each player's current Bid keyed by player id, with a BidVisual
 * per player that mirrors it. Callers register visuals with AddVisual, call Reset with the seated
 * players, then SetDealer, and then alternate GetNextPlayer and PlaceBid. Each PlaceBid checks the
 * bid through IsBidPossible, stores it with SetBid and recomputes HighestBid, WinningBid and
 * RedealNeeded. GetNextPlayer reads these to choose who speaks next, or returns null once bidding
 * is over. After a winning bid, RegisterPlayingTeams, GetStartPlayer, BidSuccesfull and
 * CheckEarlyFail use the stored bids to set up and score play.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.Wiezen.Model;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Wiezen
{
    public class BidWrapper
    {
        private WiezenGame                                game;
        /// <summary>
        /// Player id to that player's latest bid. A null value means the player has not spoken
        /// since Reset, which adds a null entry for every player it is given, so the key set is the
        /// bidding table.
        /// </summary>
        private Dictionary <int, Bid>                    _playerBids = new Dictionary<int, Bid>();
        /// <summary>
        /// Filled only by AddVisual and moved by Switch. Reset and SetBid index it directly, so
        /// every player needs a visual first or the indexer throws KeyNotFoundException.
        /// </summary>
        private Dictionary <int, BidVisual>              _bidVisuals = new Dictionary<int, BidVisual>();
        /// <summary>
        /// Seat after which bidding starts, and play too for most contracts. Reset clears it, so
        /// SetDealer must be called after Reset.
        /// </summary>
        private CobraPlayer                              _dealer;
        /// <summary>
        /// Starts at 1 and is raised by GetNextPlayer each time its seat walk reaches the first
        /// bidder again. LastBidStanding uses it to keep Troel from winning in round 1.
        /// </summary>
        private int                                      _currBidRound = 1;
        /// <summary>
        /// Found lazily and cached by GetTroelPartner; cleared by Reset.
        /// </summary>
        private CobraPlayer                              _troelPartner;
        /// <summary>
        /// Id of the player whose PlaceBid ran last. Null means nobody has bid this deal, which
        /// GetNextPlayer and UpdateRedealNeeded treat as bidding not yet started.
        /// </summary>
        private int?                                     _lastBidPlayer;
        /// <summary>
        /// Id of the first player to bid this deal, set once by PlaceBid. GetNextPlayer counts
        /// rounds by passing this seat.
        /// </summary>
        private int?                                     _firstBidPlayer;
        
        public BidWrapper (WiezenGame g) { game = g; }

        public WiezenGame Game
        {
            get { return game; }
        }

        public int CurrentBidRound 
        {
            get { return _currBidRound; }
            set { _currBidRound = value; }
        }

        /// <summary>
        /// Heaviest bid currently held, recomputed by UpdateHighestBid; null when no one has bid.
        /// </summary>
        public Bid HighestBid
        {
            get;
            private set;
        }

        /// <summary>
        /// Set to HighestBid only once LastBidStanding holds; null while bidding is still open.
        /// </summary>
        public Bid WinningBid
        {
            get; 
            private set;
        }

        public bool IsWinningBid
        {
            get { return WinningBid != null; }
        }

        /// <summary>
        /// True when at least one bid has been placed and every player's bid is Pass.
        /// </summary>
        public bool RedealNeeded
        {
            get; 
            private set;
        }

        public int? LastBidPlayerId
        {
            get { return _lastBidPlayer; }
        }

        /// <summary>
        /// True from Reset until the first PlaceBid.
        /// </summary>
        public bool IsFirstBid
        {
            get { return _firstBidPlayer == null; }
        }

        /// <summary>
        /// Dictionary.Add throws if this player id already has a visual.
        /// </summary>
        public void AddVisual (CobraPlayer player, BidVisual bv) { _bidVisuals.Add (player.Id (), bv); }

        /// <summary>
        /// Must be given every player whose visual was added. It clears all bid state, gives each
        /// player a null bid and blanks their visual, then asks the game to show the dealer icon.
        /// </summary>
        public void Reset (List<CobraPlayer> players)
        {
            _currBidRound = 1;
            HighestBid = null;
            WinningBid = null;
            RedealNeeded = false;
            _dealer = null;
            _troelPartner = null;
            _lastBidPlayer = _firstBidPlayer = null;
            
            _playerBids.Clear ();
            foreach (var player in players) 
            {
                _playerBids.Add(player.Id(), null);
                _bidVisuals[player.Id()].UpdateVisual (null);
            }
            game.ShowDealerIcon ();
        }

        public void SetDealer(CobraPlayer dealer)
        {
            _dealer = dealer;
        }

        /// <summary>
        /// Moves the bid, the visual and the first/last bidder markers from oldPlayer's id to
        /// newPlayer's id, so a seat can change hands mid-bidding. It logs and changes nothing if
        /// oldPlayer has no entry or newPlayer already has one.
        /// </summary>
        public void Switch(CobraPlayer oldPlayer, CobraPlayer newPlayer)
        {
            if(!_playerBids.ContainsKey(oldPlayer.Id()) || _playerBids.ContainsKey(newPlayer.Id()))
            {
                DebugConsole.LogError("trying to switch from none existing bid or to existing");
                return;
            }
            
            var b = _playerBids[oldPlayer.Id()];
            var bv = _bidVisuals[oldPlayer.Id()];
            // Remove then Add, because a dictionary key cannot be renamed in place.
            _playerBids.Remove(oldPlayer.Id());
            _playerBids.Add(newPlayer.Id(), b);
            _bidVisuals.Remove(oldPlayer.Id());
            _bidVisuals.Add(newPlayer.Id(), bv);
            if (_lastBidPlayer == oldPlayer.Id())
                _lastBidPlayer = newPlayer.Id();
            if (_firstBidPlayer == oldPlayer.Id())
                _firstBidPlayer = newPlayer.Id();
        }

        /// <summary>
        /// Example: four players all holding Pass gives true. If any entry is still null or any bid
        /// is not Pass, it stays false; it also returns early while nobody has bid.
        /// </summary>
        private void UpdateRedealNeeded()
        {
            RedealNeeded = false;
            
            if (_lastBidPlayer == null)
                return;
            
            foreach (var item in _playerBids)
            {
                if (item.Value == null || item.Value.type != Bid.Type.Pass)
                    return;
            }
            RedealNeeded = true;
        }
        
        /// <summary>
        /// Clears WinningBid while bidding is still open; otherwise it refreshes HighestBid and
        /// takes it as the winning contract.
        /// </summary>
        private void UpdateWinningBid()
        {
            if (!LastBidStanding ())
            {
                WinningBid = null;
                return;
            }
            
            UpdateHighestBid ();
            WinningBid = HighestBid;
        }

        /// <summary>
        /// Keeps the heaviest non-null bid by Bid weight. Because the comparison is strict, on
        /// equal weight the bid met first in dictionary order stays.
        /// </summary>
        private void UpdateHighestBid()
        {
            HighestBid = null;
            foreach (var item in _playerBids)
            {
                if (item.Value != null)
                {
                    if (HighestBid == null)
                    {
                        HighestBid = item.Value;
                    }
                    else
                    {
                        if (HighestBid < item.Value)
                        {
                            HighestBid = item.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only when every player has bid, no AskAccept is unresolved (its suit's status is
        /// not 3) and exactly one non-pass contract stands. Partners count as one: an ask and an
        /// accept in hearts plus two passes give countBids 1, so that pair wins. An Alone next to a
        /// Misere gives 2, and bidding continues.
        /// </summary>
        private bool LastBidStanding()
        {
            // a troel bid cannot be made before the 2nd round
            if (HighestBid.type == Bid.Type.Troel && CurrentBidRound <= 1)
                return false;
            
            int countBids = 0;
            Bid b = null;
            foreach (var item in _playerBids)
            {
                if (item.Value == null)
                    return false;

                if (item.Value.type != Bid.Type.Pass)
                {
                    if (item.Value.type == Bid.Type.AskAccept && GetColorBidStatus (item.Value.suit) != 3)
                        return false;
                    // Compares only against the first counted bid b, and != is value equality, so
                    // a bid equal to b in type, suit and tricks is not counted again.
                    if (b == null || b != item.Value && !b.ArePartners (item.Value))
                    {
                        b = item.Value;
                        ++countBids;
                    }
                }
            }
            
            return countBids == 1;
        }

        /// <summary>
        /// Returns the first id, in dictionary enumeration order, whose bid equals WinningBid by
        /// value. An ask and its accept with the same suit and tricks both match, so the one met
        /// first is returned.
        /// </summary>
        public int? GetWinningPlayerId()
        {
            if(WinningBid != null)
            {
                foreach (var item in _playerBids)
                {
                    if(item.Value == WinningBid)
                        return item.Key;
                }
            }
            return null;
        }
        public CobraPlayer GetWinningPlayer()
        {
            var id = GetWinningPlayerId();
            return id == null ? null : game.CGManager.GetPlayerById((int)id);
        }

        /// <summary>
        /// Returns null once RedealNeeded or a winning bid is set, since nextPlayer is then never
        /// assigned.
        /// </summary>
        public CobraPlayer GetNextPlayer()
        {
            CobraPlayer nextPlayer = null;
            
            
            // no bids yet..return waitingplayer
            if (_lastBidPlayer == null)
            {
                // First speaker is the seat after the dealer, which needs SetDealer to have run.
                nextPlayer = game.CGManager.GetNextPlayer (_dealer);
            }
            else
            {
                // if no redeal is needed and we have no winning bid, alter until we found one
                if (!RedealNeeded && !IsWinningBid)
                {
                    Bid nextBid;
                    bool found = false;
                    // Walks seats from the last bidder through CGManager.GetNextPlayer and skips
                    // passed players. It stops at a player with no bid, a Troel holder, an ask or
                    // accept whose suit is not closed (status not 3), or any other bid below
                    // HighestBid.
                    nextPlayer = game.CGManager.GetPlayerById ((int)_lastBidPlayer);
                        
                    do
                    {
                        nextPlayer = game.CGManager.GetNextPlayer (nextPlayer);

                        nextBid = GetBid (nextPlayer);
                        // Reaching the first bidder's seat starts a new round. With seats A, B, C,
                        // D and A bidding first, moving from D to A raises the round from 1 to 2.
                        if (_firstBidPlayer != null && _firstBidPlayer == nextPlayer.Id ())
                            _currBidRound++;

                        // early bail out if no bid yet, or a troel bid, since nothing is going to overrule the troel bid
                        if (nextBid == null || nextBid.type == Bid.Type.Troel)
                        {
                            found = true;
                            break;
                        }
                        
                        if (nextBid.type == Bid.Type.Pass)
                        {
                            found = false;
                        }
                        else if (nextBid.type == Bid.Type.AskAccept)
                        {
                            int status = GetColorBidStatus (nextBid.suit);

                            found = status != 3 || nextBid < HighestBid;
                        }
                        else
                        {
                            found = nextBid < HighestBid;
                        }
                    }
                    while (!found);
                }
            }
            return nextPlayer;
        }

        /// <summary>
        /// Null without a winning bid. Abondance, Solo and Slam are led by the bidder, Troel by
        /// GetTroelPartner, and every other contract by the seat after the dealer.
        /// </summary>
        public CobraPlayer GetStartPlayer()
        {
            if (WinningBid == null)
                return null;
            if (WinningBid.type == Bid.Type.Abondance ||
                WinningBid.type == Bid.Type.Solo ||
                WinningBid.type == Bid.Type.Slam)
                return GetWinningPlayer ();
            if (WinningBid.type == Bid.Type.Troel)
                return GetTroelPartner ();

            return game.CGManager.GetNextPlayer (_dealer);
        }
        
        /// <summary>
        /// On an illegal bid, the passed-in Bid object itself is rewritten to Pass, so callers see
        /// the change. The update order below matters, because LastBidStanding inside
        /// UpdateWinningBid reads HighestBid, which UpdateHighestBid must refresh first.
        /// </summary>
        public void PlaceBid (CobraPlayer player, Bid b)
        {
            bool successfulUpdate = false;
            Bid existingBid       = GetBid (player);
            
            // CountBids counts players who have not passed, so 1 here means only this player's
            // Troel is left. A pass in that case keeps the Troel and skips the legality check.
            if (existingBid != null && b.type == Bid.Type.Pass && 
                existingBid.type == Bid.Type.Troel && CountBids () == 1)
            {
                b = existingBid;
                successfulUpdate = true;
            }
            
            if (!IsBidPossible (player, b) && !successfulUpdate)
            {
                b.type = Bid.Type.Pass; // change to pass is not ok
                b.tricks = 0;
                b.suit = SUIT.NONE;
            }
            
            // Recorded even when the bid became a Pass, so GetNextPlayer continues from this seat.
            _lastBidPlayer = player.Id ();
            if (_firstBidPlayer == null)
                _firstBidPlayer = player.Id ();

            SetBid (player, b);
            UpdateHighestBid ();
            UpdateWinningBid ();
            UpdateRedealNeeded ();
        }

        /// <summary>
        /// Stores without checks. Each stored bid that ArePartners with b, including b itself,
        /// copies b's trick count, so an ask and its accept stay at equal tricks.
        /// </summary>
        public void SetBid (CobraPlayer player, Bid b)
        {
            _playerBids[player.Id ()] = b;
            _bidVisuals[player.Id ()].UpdateVisual (b);
            
            foreach (var playerBid in _playerBids)
            {
                if (playerBid.Value == null)
                    continue;
                playerBid.Value.UpdateToPartner (b);
            }
        }

        public Bid GetBid (CobraPlayer player)
        {
            return GetBid (player.Id ());
        }

        /// <summary>
        /// Unknown ids and players who have not bid both give null.
        /// </summary>
        public Bid GetBid (int player)
        {
            return _playerBids.ContainsKey (player) ? _playerBids[player] : null;
        }
        
        /// <summary>
        /// Pass is always allowed, and a player who passed may not bid again. Apart from the early
        /// returns below, a bid must weigh strictly more than HighestBid or be the first bid.
        /// </summary>
        public bool IsBidPossible (CobraPlayer player, Bid bid)
        {
            if (bid.type == Bid.Type.Pass)
                return true;
            
            Bid playerBid = GetBid (player);
            int status    = GetColorBidStatus (bid.suit);

            if (playerBid != null && playerBid.type == Bid.Type.Pass)       // no rebid allowed
                return false;
            
            switch (bid.type)
            {
                // An accept (isPartner) is legal only at status 1, meaning the suit was asked but
                // not yet accepted or taken by Alone or Abondance. A new ask needs an untouched
                // suit (status 0) and at least two open players.
                case Bid.Type.AskAccept:
                {
                    // Vipp: On most bidding options,  can bid "vipp" after their bid is done, except for alleen
                    if (playerBid != null && playerBid.type == Bid.Type.Alone)
                        return false;
                    
                    // ask: player already accepted
                    if(bid.isPartner)
                        return status == 1;
                    
                    // vipp: no vipp if there are fewer than 2 open players, or color is blocked
                    if (CountOpenPlayers () < 2 || status != 0)
                        return false;
                        
                    break;
                }
                // Alone is refused after the player accepted someone's ask, and while more than
                // one player is still open (no bid yet, or in an ask or accept that is not
                // settled).
                case Bid.Type.Alone:
                {
                    if (playerBid != null && playerBid.type == Bid.Type.AskAccept && playerBid.isPartner )
                        return false;
                    if (CountOpenPlayers () > 1)
                        return false;
                    break;
                }
                case Bid.Type.Piccolo:
                case Bid.Type.Misere:
                case Bid.Type.OpenMisere:
                // want to be able to overbid ourselves for these bids
                {
                    // A bid of the same type as HighestBid returns true before the weight check,
                    // even at equal or lower weight.
                    if (HighestBid != null && bid.type == HighestBid.type)
                        return true;
                    break;
                }
            }

            return HighestBid == null || bid > HighestBid;
        }

        /// <summary>
        /// Runs only after a winning bid, which implies every player has a non-null bid, because
        /// LastBidStanding rejects nulls. Each Piccolo, Misere or OpenMisere bidder gets a team of
        /// their own and the other contract bidders share one team. Pass and any unlisted type go
        /// to a team with id 3, appended last, and the list is registered with the manager.
        /// </summary>
        public bool RegisterPlayingTeams()
        {
           if(!IsWinningBid)
               return false;

            List<Team> teams = new List<Team> ();
            int teamCounter = 0;
            
            Team passTeam  = new Team (3, "pass")  ;  
            Team playerTeam = null;
            foreach (var item in _playerBids) 
            {
                Team team = passTeam;
                switch(item.Value.type)
                {
                    case Bid.Type.Piccolo:
                    case Bid.Type.Misere:
                    case Bid.Type.OpenMisere:
                        // each player has its own team
                        playerTeam = new Team (teamCounter++, "bidTeam" + teamCounter);
                        teams.Add (playerTeam);
                        team = playerTeam;
                        break;
                    
                    case Bid.Type.AskAccept:
                    case Bid.Type.Alone:
                    case Bid.Type.Abondance:
                    case Bid.Type.Troel:
                    case Bid.Type.Solo:
                    case Bid.Type.Slam:
                        // these bid types share one team
                        if(playerTeam == null)
                        {
                            playerTeam = new Team (teamCounter, "bidTeam");
                            teams.Add (playerTeam);
                        }
                        team = playerTeam;
                        break;
                }
                team.AddMember (new TeamMember(game.CGManager.GetPlayerById (item.Key), item.Key));
            }

            teams.Add (passTeam);
            game.CGManager.RegisterTeams (teams, false);
            return true;
        }

        /// <summary>
        /// Null without a winning bid; otherwise the result is cached in _troelPartner. First
        /// choice is the first player, in dictionary order, holding exactly one card of rank 1.
        /// Failing that, hearts ranks are tried from 13 down to 1, and the first non-winner holding
        /// that hearts card is taken.
        /// </summary>
        public CobraPlayer GetTroelPartner()
        {
            if (!IsWinningBid)
                return null;

            if (_troelPartner == null)
            {
                int winningPlayerId = GetWinningPlayerId ().Value;
                foreach (var item in _playerBids) 
                {
                    
                    var player = game.CGManager.GetPlayerById (item.Key);
                    var hand = game.CGManager.GetRegion (player, "hand").GetRegionObjectList ();
                    if (game.Util.CountCardsOfRank (hand, 1) == 1)               // start with  aas
                    {
                        _troelPartner = player;
                        break;
                    }
                }
                    
                for (int i = 13; _troelPartner == null && i > 0; i--)
                {
                    foreach (var item in _playerBids) 
                    {
                        var player = game.CGManager.GetPlayerById (item.Key);
                        var hand = game.CGManager.GetRegion (player, "hand").GetRegionObjectList ();
                        if (game.Util.CountCardsOfSuitAndRank (hand, SUIT.HEARTS, i) == 1 &&
                            player.Id() != winningPlayerId)
                        {
                            _troelPartner = player;
                            break;
                        }
                    }
                }
            }
            return _troelPartner;
        }

        /// <summary>
        /// Returns 0 for a suit no relevant bid names, 1 when it is asked, 2 when accepted, and 3
        /// when both, or when an Alone or Abondance names it. Example: an ask in spades gives 1;
        /// once another player accepts, 1 | 2 = 3, which closes the suit to further asks.
        /// </summary>
        public int GetColorBidStatus (SUIT s)
        {
            int status = 0;
            
            foreach (var item in _playerBids) 
            {
                if (item.Value == null) continue;
                
                if (item.Value.suit == s)
                {
                    switch (item.Value.type)
                    {
                        case Bid.Type.AskAccept: 
                        {
                            status |= item.Value.isPartner ? 2 : 1;
                            break;
                        }
                        
                        case Bid.Type.Alone: case Bid.Type.Abondance:
                        {
                            status = 3;
                            break;
                        }
                    }
                }
            }
            return status;
        }

        /// <summary>
        /// Counts players with no bid yet plus ask/accept bidders whose suit is not closed (status
        /// not 3); passed and settled players are not open.
        /// </summary>
        public int CountOpenPlayers()
        {
            int result = 0;
            foreach (var item in _playerBids) 
            {
                if (item.Value == null)
                {
                    ++result;
                    continue;
                }
                if (item.Value.type == Bid.Type.AskAccept && GetColorBidStatus (item.Value.suit) != 3)
                {
                    ++result;
                    continue;
                }
            }
            return result;
        }

        /// <summary>
        /// Counts players who have not bid or hold a non-pass bid, that is, everyone who has not
        /// passed.
        /// </summary>
        public int CountBids()
        {
            int result = 0;
            foreach (var item in _playerBids)
            {
                var bid = item.Value;
                if (bid == null || bid.type != Bid.Type.Pass)
                {
                    ++result;
                }
            }
            return result;
        }

        /// <summary>
        /// Null when the player has no bid or holds Pass or Unknown. Trick contracts return tricks
        /// won minus tricks bid, so 0 or more means made: bid 9, won 8 gives -1. Misere and
        /// OpenMisere give 0 only with no tricks, Piccolo only with exactly one, and otherwise -1.
        /// </summary>
        public int? BidSuccesfull (CobraPlayer p)
        {
            Bid bid = GetBid (p);
            if (bid == null)
                return null;

            int bidCount = bid.tricks;
            int winCount = 0;
            switch(bid.type)
            {
                case Bid.Type.AskAccept: case Bid.Type.Troel:
                    // Partner contracts count the tricks of the team at index 0 of the manager's
                    // team list.
                    winCount = game.Util.CountTeamTricks (game.CGManager.TeamList[0]); break;
                
                case Bid.Type.Alone: case Bid.Type.Abondance: 
                case Bid.Type.Piccolo: case Bid.Type.Misere: case Bid.Type.OpenMisere: 
                case Bid.Type.Solo: case Bid.Type.Slam:
                    winCount = game.Util.CountPlayerTricks (p); break;
            }
            
            switch(bid.type)
            {
                case Bid.Type.AskAccept: case Bid.Type.Alone: case Bid.Type.Abondance:case Bid.Type.Troel: case Bid.Type.Solo: case Bid.Type.Slam:
                    return winCount - bidCount;
                
                case Bid.Type.Misere:  case Bid.Type.OpenMisere:
                    return winCount <= 0 ? 0 : -1;

                case Bid.Type.Piccolo:
                    return winCount == 1 ? 0 : -1;
            }

            return null;
        }

        /// <summary>
        /// True when there is no winning bid. For Abondance, Solo, Slam, Misere, OpenMisere and
        /// Piccolo it is true once every holder of the winning bid can no longer make it.
        /// </summary>
        public bool CheckEarlyFail()
        {
            if (WinningBid == null)
                return true;
            
            switch(WinningBid.type)
            {
                // known fails (not worth check for early fail)
                // wrong bid type or pass type is known (handled in another way)
            case Bid.Type.Unknown: 
            case Bid.Type.Pass: 
            case Bid.Type.AskAccept:
            case Bid.Type.Alone:
            case Bid.Type.Troel:
                return false;

                default:
                {
                    // in these bid types winning is relative
                    // check if player or player team is able to win
                    int tricksRemaining = (52 - game.CardsPlayed) / 4;
                    int bidTricks = WinningBid.tricks;
                    int countWinner = 0;
                    
                    int playerTricks = 0;
                    int fail = 0;
                    foreach (var player in game.CGManager.Room.Players) 
                    {
                        // != compares by value, so a partner holding an equal bid is also counted
                        // as a holder.
                        if (GetBid (player) != WinningBid)
                            continue;
                        
                        ++countWinner;
                        playerTricks = game.Util.CountPlayerTricks (player);
                        switch (WinningBid.type)
                        {
                            case Bid.Type.Abondance: 
                            case Bid.Type.Solo:
                            case Bid.Type.Slam:
                                if (playerTricks + tricksRemaining < bidTricks)
                                    ++fail;
                                break;
                            
                            case Bid.Type.Misere: 
                            case Bid.Type.OpenMisere:
                                if (playerTricks > 0)
                                    ++fail;
                                break;
                            
                            case Bid.Type.Piccolo:
                                if (playerTricks > 1)
                                    ++fail;
                                break;
                        }
                    }
                    return fail >= countWinner;
                }
            }
        }
    }
}
