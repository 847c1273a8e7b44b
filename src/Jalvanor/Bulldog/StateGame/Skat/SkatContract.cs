/*
 * Holds a Skat contract as a suit plus three flags (grand, null, null ouvert), with value
 * equality, copying and a round trip through a CobraObject. The suit-only constructor sets every
 * flag false, and the flag-only constructor sets the suit to SUIT.NONE, so IsSuitGame is true only
 * for contracts built with a real suit. ToCobraObject and FromCobraObject use the same four keys,
 * so data written by one is restored by the other.
 */
using System;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.Skat
{
	public class SkatContract : IEquatable<SkatContract>
	{
		public SkatContract (SUIT suit) : this(suit, false, false, false)
		{
			
		}
		
		public SkatContract (bool grand, bool nul, bool nullOuvert) : this(SUIT.NONE, grand, nul, nullOuvert)
		{
			
		}
		
		public SkatContract (SUIT suit, bool grand, bool nul, bool nullOuvert)
		{
			Suit = suit;
			Grand = grand;
			Null = nul;
			NullOuvert = nullOuvert;
		}

		public SUIT Suit {
			get;
			private set;
		}

		public bool Grand {
			get;
			private set;
		}

		public bool Null {
			get;
			private set;
		}

		public bool NullOuvert {
			get;
			private set;
		}
		
		public bool IsSuitGame {
			get {
				return Suit != SUIT.NONE;
			}
		}
		
		public SkatContract Copy()
		{
			return new SkatContract(Suit, Grand, Null, NullOuvert);
		}

		public bool Equals (SkatContract other)
		{
			return Suit == other.Suit && Grand == other.Grand && Null == other.Null && NullOuvert == other.NullOuvert;
		}
		
		/// <summary>
		/// Picks one multiplier from the first match in this order: any suit ahead of any flag,
		/// then grand, null and null ouvert. For example, HEARTS gives 1 * 397 = 397, and a
		/// contract with no suit and no flags gives 0.
		/// </summary>
		public override int GetHashCode ()
		{
			int i = 0;
			if (Suit == SUIT.HEARTS) { 
				i = 1;
			} else if (Suit == SUIT.DIAMONDS) {
				i = 2;
			} else if (Suit == SUIT.SPADES) {
				i = 3;
			} else if (Suit == SUIT.CLUBS) {
				i = 4;
			} else if (Grand) {
				i = 5;
			} else if (Null) {
				i = 6;
			} else if (NullOuvert) {
				i = 7;
			}
			
			return i * 397;
		}
		
		public CobraObject ToCobraObject ()
		{
			CobraObject data = new CobraObject();
			
			// The suit is stored as its integer enum value and cast back to SUIT in
			// FromCobraObject.
			data.Put("suit", (int)Suit);
			data.Put("grand", Grand);
			data.Put("null", Null);
			data.Put("null-ouvert", NullOuvert);
			
			return data;
		}
		
		/// <summary>
		/// Overwrites all four properties on this instance instead of building a new contract.
		/// </summary>
		public void FromCobraObject (CobraObject data) {
			Suit = (SUIT)data.GetInt("suit");
			Grand = data.GetBool("grand");
			Null = data.GetBool("null");
			NullOuvert = data.GetBool("null-ouvert");
		}
		
		public override string ToString ()
		{
			return string.Format ("[SkatContract: Suit={0}, Grand={1}, Null={2}, NullOuvert={3}]", Suit, Grand, Null, NullOuvert);
		}
	}
}
