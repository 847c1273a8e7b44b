/*
 * Holds one weis a player announces: its kind, its owner and the cards that form it, with Points
 * looked up from the kind. Static helpers turn kinds into lowercase names and back, score each
 * kind, and order a list of weis from strongest to weakest. Equality compares the owner, the kind
 * and the card list in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

using JalvaNor.Bulldog.Game.Jass.Model;

namespace JalvaNor.Bulldog.StateGame.SchieberJass
{
	public class SchieberJassWeis
	{
		/// <summary>
		/// Card ranks from highest to lowest, used to break ties in SortWeis; a lower index means a
		/// stronger weis, with rank 1 at index 0.
		/// </summary>
		public static List<int> weisRankOrder = new List<int> { 1, 13, 12, 11, 10, 9, 8, 7, 6 };
		public static List<SUIT> weisSuitOrder = new List<SUIT> { SUIT.HEARTS, SUIT.CLUBS, SUIT.DIAMONDS, SUIT.SPADES, SUIT.NONE };

		private GamePlayer _player;
		private WEIS _weis;
		private List<Card> _cards;

		public SchieberJassWeis()
		{
		}

		public SchieberJassWeis( GamePlayer player, WEIS weis, List<Card> cards )
		{
			_player = player;
			_weis = weis;
			_cards = cards;
		}

		public GamePlayer Player
		{
			get { return _player; }
		}

		public WEIS Weis
		{
			get { return _weis; }
		}

		public List<Card> Cards
		{
			get { return _cards; }
		}

		public int Points
		{
			get { return WeisPoints( _weis ); }
		}

		public static string ToName( WEIS weis )
		{
			return weis.ToString().ToLower();
		}

		/// <summary>
		/// Compares case-insensitively against each listed kind's name, so it inverts ToName for
		/// these thirteen kinds. Any other string gives NONE, and a null name throws on ToLower.
		/// </summary>
		public static WEIS FromName( string name )
		{
			if( name.ToLower().Equals( WEIS.SEQUENCE_THREE.ToString().ToLower() ) )
				return WEIS.SEQUENCE_THREE;

			if( name.ToLower().Equals( WEIS.SEQUENCE_FOUR.ToString().ToLower() ) )
				return WEIS.SEQUENCE_FOUR;

			if( name.ToLower().Equals( WEIS.SEQUENCE_FIVE.ToString().ToLower() ) )
				return WEIS.SEQUENCE_FIVE;

			if( name.ToLower().Equals( WEIS.QUARTET_TEN.ToString().ToLower() ) )
				return WEIS.QUARTET_TEN;

			if( name.ToLower().Equals( WEIS.QUARTET_QUEEN.ToString().ToLower() ) )
				return WEIS.QUARTET_QUEEN;

			if( name.ToLower().Equals( WEIS.QUARTET_KING.ToString().ToLower() ) )
				return WEIS.QUARTET_KING;

			if( name.ToLower().Equals( WEIS.QUARTET_ACE.ToString().ToLower() ) )
				return WEIS.QUARTET_ACE;

			if( name.ToLower().Equals( WEIS.QUARTET_NINE.ToString().ToLower() ) )
				return WEIS.QUARTET_NINE;

			if( name.ToLower().Equals( WEIS.SEQUENCE_SIX.ToString().ToLower() ) )
				return WEIS.SEQUENCE_SIX;

			if( name.ToLower().Equals( WEIS.QUARTET_JACK.ToString().ToLower() ) )
				return WEIS.QUARTET_JACK;

			if( name.ToLower().Equals( WEIS.SEQUENCE_SEVEN.ToString().ToLower() ) )
				return WEIS.SEQUENCE_SEVEN;

			if( name.ToLower().Equals( WEIS.SEQUENCE_EIGHT.ToString().ToLower() ) )
				return WEIS.SEQUENCE_EIGHT;

			if( name.ToLower().Equals( WEIS.SEQUENCE_NINE.ToString().ToLower() ) )
				return WEIS.SEQUENCE_NINE;

			return WEIS.NONE;
		}

		public static void SortWeis( ref List<SchieberJassWeis> weis, SUIT trump )
		{
			// Before the Reverse below, the comparer puts lower kind values first, then weaker
			// leading ranks, then non-trump before trump. Reversing gives the highest kind first,
			// then the strongest first card, then the trump-suit weis. For example, two
			// SEQUENCE_FOUR weis starting at rank 13 (index 1) and rank 9 (index 5) end with the
			// rank 13 one first. Ties past the kind read Cards[0] as a JassCard, so each weis
			// needs at least one such card.
			weis.Sort( delegate( SchieberJassWeis x, SchieberJassWeis y )
			{
				if( (int)x.Weis < (int)y.Weis )
					return -1;

				if( (int)x.Weis > (int)y.Weis )
					return 1;

				if (weisRankOrder.IndexOf((x.Cards[0].Data as JassCard).Rank) > weisRankOrder.IndexOf((y.Cards[0].Data as JassCard).Rank))
					return -1;

				if (weisRankOrder.IndexOf((x.Cards[0].Data as JassCard).Rank) < weisRankOrder.IndexOf((y.Cards[0].Data as JassCard).Rank))
					return 1;

				if ((x.Cards[0].Data as JassCard).Suit != trump && (y.Cards[0].Data as JassCard).Suit == trump)
					return -1;

				if ((x.Cards[0].Data as JassCard).Suit == trump)
					return 1;

				return 0;
			} );
			weis.Reverse();
		}

		public static int WeisPoints( WEIS weis )
		{
			// Points per kind; NONE and any unlisted kind score 0.
			switch( weis )
			{
			case WEIS.SEQUENCE_THREE:
				return 20;
			case WEIS.SEQUENCE_FOUR:
				return 50;
			case WEIS.SEQUENCE_FIVE:
				return 100;
			case WEIS.SEQUENCE_SIX:
				return 150;
			case WEIS.SEQUENCE_SEVEN:
				return 200;
			case WEIS.SEQUENCE_EIGHT:
				return 250;
			case WEIS.SEQUENCE_NINE:
				return 300;
			case WEIS.QUARTET_NINE:
				return 150;
			case WEIS.QUARTET_TEN:
				return 100;
			case WEIS.QUARTET_JACK:
				return 200;
			case WEIS.QUARTET_QUEEN:
				return 100;
			case WEIS.QUARTET_KING:
				return 100;
			case WEIS.QUARTET_ACE:
				return 100;
			}

			return 0;
		}

		public override bool Equals( object obj )
		{
			SchieberJassWeis compareObj = obj as SchieberJassWeis;
			if( compareObj == null )
				return false;
			if( !compareObj.Player.Equals( Player ) )
				return false;
			if( compareObj.Weis != Weis )
				return false;
			if( compareObj.Cards.Count != Cards.Count )
				return false;

			// Cards are compared position by position, so the same cards in another order are not
			// equal.
			for( int i = 0; i < compareObj.Cards.Count; i++ )
			{
				if( !compareObj.Cards[i].Equals( Cards[i] ) )
					return false;
			}			

			return true;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			// Only the first card's id is printed, and an empty or null card list prints nothing
			// after Cards=.
			if( Cards != null && Cards.Count > 0 )
				return string.Format( "[SchieberJassWeis: Player={0}, Weis={1}, Cards={2}]", Player, Weis, Cards[0].Data.Id );
			else
				return string.Format( "[SchieberJassWeis: Player={0}, Weis={1}, Cards=]", Player, Weis ); ;
		}
	}
}
