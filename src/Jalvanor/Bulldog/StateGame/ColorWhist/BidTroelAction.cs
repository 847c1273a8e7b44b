/*
 * Places a fixed troel bid for the player stored in the action and then hands the turn to the next
 * bidder in a fresh BidState. The stored player, not Execute's player argument, is the one who
 * bids. Serialization keeps that player as an id, and FromCobraObject looks it up again through
 * the game.
 */
using System;

using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Cobra.StateGame.TrickGame.Controller;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

using JalvaNor.Cobra.Core.Model;


namespace JalvaNor.Bulldog.StateGame.ColorWhist
{
    public class BidTroelAction : GameAction 
    {
        /// <summary>
        /// The troel bidder, given by the constructor or resolved from its id in FromCobraObject.
        /// </summary>
        GamePlayer player;
        
        public BidTroelAction ()
        {

        }

        public BidTroelAction(GamePlayer player)
        {
            this.player = player;
        }

        public override void Execute (GameState currentState, GamePlayer player, bool sim)
        {
            ColorWhistGame game = currentState.GameData as ColorWhistGame;
            // The troel bid carries SUIT.NONE and the fixed value 8 rather than taking a player's
            // choice.
            Bid bid = new Bid(Bid.Type.Troel, JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.NONE, 8);

            game.PlaceBid(this.player, bid);

            // Determine next player and continue bidding
            GamePlayer nextPlayer = game.Bids.GetNextPlayer();
            // After a troel bid, bidding always goes on to a BidState for the next player.
            game.ActivatePlayer(nextPlayer, true);
            ReturnState(new BidState(game));  
        }
        
        public override CobraObject ToCobraObject ()
        {
            CobraObject cobraObject = base.ToCobraObject ();
            // Only the player's id is stored, not the player object.
            cobraObject.Put ("player", player.Data.Id());
            return cobraObject;
        }
    
        public override void FromCobraObject (CobraObject data, CardGame game)
        {
            base.FromCobraObject (data, game);
            this.player = game.GetPlayer( data.GetInt("player"));
        }
        
    }
}
