/*
 * Static helpers that map suit names to SUIT values and back, compare suit colours and pick a
 * random suit from one shared Random instance.
 */
using System;

namespace JalvaNor.Cobra.Game.Model.RegionObject.Classic
{
	public static class SuitHelper	{

		private static Random rnd = new Random();
		
		public static SUIT SuitFromName(string name)
			{
				// Matching ignores case; a null name throws NullReferenceException and unknown
				// names return SUIT.NONE.
				switch (name.ToLower())
				{
				case "spades":
					return SUIT.SPADES;
				case "hearts":
					return SUIT.HEARTS;
				case "diamonds":
					return SUIT.DIAMONDS;
				case "clubs":
					return SUIT.CLUBS;
				}
			
				return SUIT.NONE;
			}
	
		public static string NameFromSuit(SUIT s)
		{
			// SUIT.HEARTS gives "hearts", which SuitFromName maps back to HEARTS.
			return s.ToString().ToLower();
		}
	
		public static bool SameColor(SUIT suit1, SUIT suit2)
		{
			// True only for two different suits of the same colour, so SameColor(SPADES, SPADES)
			// returns false.
			return ((suit1 == SUIT.SPADES && suit2 == SUIT.CLUBS)
				|| (suit1 == SUIT.CLUBS && suit2 == SUIT.SPADES)
				|| (suit1 == SUIT.HEARTS && suit2 == SUIT.DIAMONDS)
				|| (suit1 == SUIT.DIAMONDS && suit2 == SUIT.HEARTS));
		}
		
		public static SUIT Random()
		{
			return Random(false);
		}
		
		public static SUIT Random(bool includeNone)
		{
			// Next(max) returns 0 to max-1: 0..4 when NONE is allowed, otherwise 0..3, which is
			// shifted to 1..4 below so the SUIT value numbered 0 is skipped.
			int maxNumber = includeNone ? 5 : 4;
			int n = rnd.Next(maxNumber);
			
			if (!includeNone)
			{
				n++;
			}
			
			return (SUIT)n;
		}
	}
}
