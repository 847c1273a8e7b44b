/*
 * Records one player's bid in a colour whist game and then picks the next state from the bid
 * tally. While bidders remain, it starts another bidding turn. Once a winning bid exists, it moves
 * to a discard phase for small misere or a play phase otherwise. With no winner and a redeal
 * needed, it collects every hand and deals again. The action carries a single Bid and compares,
 * hashes and serializes by it.
 */
using JalvaNor.Cobra.Core.Model;

using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Cobra.StateGame.TrickGame.Controller;

using System;
using System.Collections.Generic;

namespace JalvaNor.Bulldog.StateGame.ColorWhist
{
    public class BidAction : GameAction 
    {
        /// <summary>
        /// The bid this action places; set by a constructor or rebuilt in FromCobraObject.
        /// </summary>
        Bid bid;
        public BidAction ()
        {
            // The parameterless constructor defaults to a pass, so an action created before
            // deserialization still holds a bid.
            this.bid = new Bid(Bid.Type.Pass);
        }
        
        public BidAction(Bid bid)
        {
            this.bid = bid;
        }
        
        public Bid Bid
        {
            get { return bid; }
        }
        
        public override void Execute (GameState currentState, GamePlayer player, bool sim)
        {
            ColorWhistGame game = currentState.GameData as ColorWhistGame;
            // The bid must be placed first, because GetNextPlayer, IsWinningBid and RedealNeeded
            // all read the updated tally.
            game.PlaceBid(player, bid);
    
            // Determine next player and execute next state (BidState or Redeal or ExecuteBid)
            GamePlayer nextPlayer = game.Bids.GetNextPlayer();        
            // This is checked first, so a remaining bidder keeps the bidding going before any
            // winner or redeal is considered.
            if (nextPlayer != null)
            {   // Not everyone has bid yet
                game.ActivatePlayer(nextPlayer, true);
                ReturnState(new BidState(game));    
            }
            else if (game.Bids.IsWinningBid)
            {
                // Teams are registered before either follow-up state is built.
                game.Bids.RegisterPlayingTeams();
                
                // Small misere goes to the discard phase instead of the play phase
                if (game.Bids.WinningBid.type == Bid.Type.SmallMisere)
                {
                    // Small misere activates every player, not just one, before the discard state.
                    game.ActivateAllPlayers();
                    ReturnState(new DiscardState(game));    
                }
                else 
                {
                    // Execute first bid action player
                    game.ActivatePlayer(game.Bids.GetStartPlayer(), true);
                    ReturnState(new PlayCardState(game));
                }
            }
            else if (game.Bids.RedealNeeded) // Redeal cards, no winner bid
            {
                // Every player is deactivated so nobody can act while the cards are collected and
                // redealt.
                game.DeactivateAllPlayers();
                CardRegion deck = game.GetRegion("deck");
                foreach (GamePlayer p in game.Players)
                {
                    IList <Card> hand = game.GetRegion("hand", p).Cards;
                    // The loop ends only because setting a card's Region takes it out of this
                    // hand's list.
                    while (hand.Count > 0)
                        hand[0].Region = deck;
                }
                // The tally is cleared before dealing, so the new round starts bidding from
                // nothing.
                game.Bids.Reset(game.Players);
                // One pass of the 4, 5, 4 pattern gives each hand 13 cards, and dealing continues
                // into CheckTroelState.
                ReturnState(new DealState(game) {
                    FromRegion = game.GetRegion("deck"),
                    ToRegions = game.GetDealRegions(game.Dealer, "hand"),
                    DealTimes = 1,
                    DealPattern = new List<int> { 4, 5, 4 },
                    DelayBetweenEachCard = 0.1f,
                    DelayBetweenEachRegion = 0.1f,
                    NextState = new CheckTroelState(game),
                    NextPlayers = null
                });
                
            }
        }
        
        public override bool Equals (GameAction other)
        {
            BidAction ea = other as BidAction;
            if (ea == null)
                return false;
            
            // Matching relies on Bid's == operator.
            return this.bid == ea.Bid;
        }
        
        public override int GetHashCode ()
        {
            int hash = base.GetHashCode();
            // The base hash is multiplied by 397 and XORed with the bid's hash to mix the two
            // values.
            hash = hash * 397 ^ this.bid.GetHashCode();
            
            return hash;
        }
        
        public override CobraObject ToCobraObject ()
        {
            CobraObject cobraObject = base.ToCobraObject ();
            cobraObject.Put ("bid", bid.ToCobraObject ());
            return cobraObject;
        }
    
        public override void FromCobraObject (CobraObject data, CardGame game)
        {
            base.FromCobraObject (data, game);
            // Reads back the "bid" entry that ToCobraObject writes.
            this.bid = new Bid (data.GetObject ("bid"));
        }

        public override String ToString()
        {
            return "[BidAction:bid=" + bid + "]";
        }
    }
}
