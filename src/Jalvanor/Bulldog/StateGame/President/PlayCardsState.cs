/*
 * Builds the legal moves for the playing phase. A play is any non-empty subset of hand cards that
 * share one value. Once the table holds cards, the player may also pass. Plays must then be
 * strictly higher than the last table card and must match the number of table cards with that
 * value. The static helpers group the candidate cards by value and enumerate each group's subsets.
 */
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.President
{
    public class PlayCardsState : GameState
    {
        private CardGame game;

        public PlayCardsState()
        {

        }

        public PlayCardsState( CardGame game )
        {
            this.game = game;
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

            CardRegion table = game.GetRegion( "table" );
            CardRegion hand = game.GetRegion( "hand", p );

            IList<Card> availableCards = hand.Cards;
            int minCards = 0;

            // An empty table means a free lead: no pass is offered, and plays of any size and
            // value are allowed.
            if( table.Cards.Count > 0 )
            {
                poss.Add( new PassAction() );
                Card lastCard = table.Cards.Last();
                // Example: a table ending in two 9s gives minCards 2, so only pairs of cards above
                // 9 are listed.
                minCards = GetCardsWithValue( lastCard, table.Cards ).Count;

                availableCards = new List<Card>();

                foreach( Card handCard in hand.Cards )
                {
                    if( handCard.Data.Value > lastCard.Data.Value )
                        availableCards.Add( handCard );
                }
            }

            List<List<Card>> combinationList = CreateCombinationList( availableCards );

            foreach( List<Card> cards in combinationList )
            {
                if( ( minCards == 0 ) || ( cards.Count == minCards ) )
                    poss.Add( new PlayCardsAction( cards, table ) );
            }

            return poss;
        }

        public override void FromCobraObject( CobraObject data, CardGame game )
        {
            base.FromCobraObject( data, game );
            this.game = game;
        }

        private static List<List<Card>> CreateCombinationList( IList<Card> cardList )
        {
            List<Card> cloneList = new List<Card>( cardList );
            List<List<Card>> combinationList = new List<List<Card>>();

            while( cloneList.Count > 0 )
            {
                // Matches come from the untouched input, and removing them by reference empties
                // cloneList one value group per pass.
                List<Card> matching = GetCardsWithValue( cloneList[0], cardList );
                combinationList.AddRange( CreatePowerSet( matching ) );

                foreach( Card toRemove in matching )
                {
                    cloneList.Remove( toRemove );
                }
            }

            return combinationList;
        }

        private static List<List<Card>> CreatePowerSet( IList<Card> cardList )
        {
            int size = cardList.Count;
            // Each bit of i marks one card. For three 10s setSize is 8, and starting at 1 skips
            // the empty set, giving 3 singles, 3 pairs and 1 triple.
            int setSize = 1 << size;

            List<List<Card>> powerSet = new List<List<Card>>( setSize );
            for( int i = 1; i < setSize; i++ )
            {
                List<Card> item = new List<Card>();
                for( int j = 0; j < size; j++ )
                {
                    if( ( i & ( 1 << j ) ) > 0 )
                    {
                        item.Add( cardList[j] );
                    }
                }
                powerSet.Add( item );
            }

            return powerSet;
        }

        /// <summary>
        /// Compares only Data.Value, so suits are ignored and c itself is included when it is in
        /// cardList.
        /// </summary>
        private static List<Card> GetCardsWithValue( Card c, IList<Card> cardList )
        {
            List<Card> found = new List<Card>();
            int value = c.Data.Value;

            foreach( Card item in cardList )
            {
                if( item.Data.Value == value )
                    found.Add( item );
            }

            return found;
        }
    }
}
