/*
 * Offers the card-passing moves between the previous round's first and last finishers, before play
 * starts. With Scum set, the asking player may only give one of their highest-value cards to the
 * hand of Players[0]. Otherwise any card in the asking player's hand may go to the hand of the
 * last player. Scum is the only extra state saved and restored through the CobraObject methods.
 */
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.StateGame.President
{
    public class ExchangeCardState : GameState
    {
        public bool Scum { get; private set; }

        private CardGame game;

        /// <summary>
        /// Leaves game unset; FromCobraObject supplies both game and Scum for an instance built
        /// this way.
        /// </summary>
        public ExchangeCardState()
        {
        }

        public ExchangeCardState( CardGame game, bool scum )
        {
            this.game = game;
            Scum = scum;
        }

        public override CardGame GameData
        {
            get
            {
                return game;
            }
        }

        public override List<GameAction> GetPossibleActions( GamePlayer p )
        {
            List<GameAction> poss = new List<GameAction>();
            CardRegion region = game.GetRegion( "hand", p );

            if( Scum )
            {
                CardRegion presidentRegion = game.GetRegion( "hand", game.Players[0] );

                // Tracks the top card value in the hand; an empty hand leaves it at -1 and yields
                // no actions.
                int highestValue = -1;
                foreach( Card card in region.Cards )
                {
                    if( card.Data.Value > highestValue )
                    {
                        highestValue = card.Data.Value;
                    }
                }

                foreach( Card card in region.Cards )
                {
                    // Ties stay eligible: a hand holding two cards of the top value offers both,
                    // one action each.
                    if( card.Data.Value >= highestValue )
                        poss.Add( new ExchangeCardAction( card, presidentRegion ) );
                }
            }
            else
            {
                CardRegion scumRegion = game.GetRegion( "hand", game.Players.Last() );
                foreach( Card card in region.Cards )
                {
                    poss.Add( new ExchangeCardAction( card, scumRegion ) );
                }
            }

            return poss;
        }

        public override CobraObject ToCobraObject()
        {
            CobraObject data = base.ToCobraObject();
            data.Put( "scum", Scum );
            return data;
        }

        public override void FromCobraObject( CobraObject data, CardGame game )
        {
            base.FromCobraObject( data, game );
            this.game = game;
            Scum = data.GetBool( "scum" );
        }
    }
}
