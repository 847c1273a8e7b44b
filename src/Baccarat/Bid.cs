/*
 * Models one bid: a type, an optional suit, a trick count and a partner flag. It converts to and
 * from CobraObject maps under the keys "type", "suit", "tricks" and "isPartner". It also maps bid
 * types to display names and back. Bids are ranked by weight (the type's numeric value plus
 * tricks), with suit order breaking ties. Equality compares type, suit and tricks but ignores
 * isPartner.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace Baccarat 
{
	public class Bid 
	{
		public const int SpecialTypeThreshold = 22;

		/// <summary>
		/// The numeric values are used directly in GetWeight, so renumbering a type changes bid
		/// ordering.
		/// </summary>
		public enum Type {
			Unknown     = -2,
			Wait        = -1,
			Pass        = 0,
			AskAccept   = 8,
			Solo        = 11,
			SmallMisere = 25,
			Piccolo     = 35,
			Abondance   = 45,
			GrandMisere = 60,
			Troel       = 70,
			OpenMisere  = 80,
			Slam        = 90
		}

		public Type type;
		public SUIT suit;
		public int tricks;
		public bool isPartner;

		public Bid()
		{
			type = Type.Pass;
			suit = SUIT.NONE;
			tricks = 0;
			isPartner = false;
		}

		public Bid(Type t)
		{
			type = t;
			suit = SUIT.NONE;
			tricks = 0;
			isPartner = false;
		}

		public Bid(Type t, bool p)
		{
			type = t;
			suit = SUIT.NONE;
			tricks = 0;
			isPartner = p;
		}

		public Bid(Type t, SUIT s)
		{
			type = t;
			suit = s;
			tricks = 0;
			isPartner = false;
		}

		public Bid(Type t, SUIT s, int ts)
		{
			type = t;
			suit = s;
			tricks = ts;
			isPartner = false;
		}

		public Bid(Type t, SUIT s, int ts, bool p)
		{
			type = t;
			suit = s;
			tricks = ts;
			isPartner = p;
		}

		public Bid(CobraObject o)
		{
			FromCobraObject(o);
		}

		public CobraObject ToCobraObject()
		{
			CobraObject o = new CobraObject();
			o.Put("type", (int) type);
			o.Put("suit", (int) suit);
			o.Put("tricks", tricks);
			o.Put("isPartner", isPartner);

			return o;
		}

		public void FromCobraObject(CobraObject o)
		{
			// Raw ints are cast without range checks; an unnamed type value still yields "unknown"
			// from TypeName.
			type = (Type) o.GetInt("type");
			suit = (SUIT) o.GetInt("suit");
			tricks = o.GetInt("tricks");
			isPartner = o.GetBool("isPartner");
		}

		public string TypeName() {
			return TypeName(type, isPartner);
		}

		public static string TypeName(Type t) {
			return TypeName(t, false);
		}

		public static string TypeName(Type t, bool isPartner) {
			switch (t) {
				case Type.Wait:        return "wait";
				case Type.Pass:        return "pass";
				// The one type whose name depends on the partner flag.
				case Type.AskAccept:   return isPartner ? "accept" : "ask";
				case Type.Solo:        return "solo";
				case Type.SmallMisere: return "small misere";
				case Type.Piccolo:     return "piccolo";
				case Type.Abondance:   return "abondance";
				case Type.GrandMisere: return "grand misere";
				case Type.Troel:       return "troel";
				case Type.OpenMisere:  return "open misere";
				case Type.Slam:        return "slam";
				default:               return "unknown";
			}
		}

		public static Type GetTypeFromName(string n) {
			return GetTypeFromName(n, false);
		}

		public static Type GetTypeFromName(string n, bool isPartner) {
			if (n == TypeName(Type.Wait))        return Type.Wait;
			if (n == TypeName(Type.Pass))        return Type.Pass;
			// AskAccept matches only the name for the given flag: with isPartner false, "accept"
			// falls through to Unknown.
			if (n == TypeName(Type.AskAccept, isPartner)) return Type.AskAccept;
			if (n == TypeName(Type.Solo))        return Type.Solo;
			if (n == TypeName(Type.SmallMisere)) return Type.SmallMisere;
			if (n == TypeName(Type.Piccolo))     return Type.Piccolo;
			if (n == TypeName(Type.Abondance))   return Type.Abondance;
			if (n == TypeName(Type.GrandMisere)) return Type.GrandMisere;
			if (n == TypeName(Type.Troel))       return Type.Troel;
			if (n == TypeName(Type.OpenMisere))  return Type.OpenMisere;
			if (n == TypeName(Type.Slam))        return Type.Slam;
			return Type.Unknown;
		}

		/// <summary>
		/// For example, a solo in a suit with 5 tricks reads "solo", then the suit name, then "5";
		/// a pass reads just "pass".
		/// </summary>
		public override string ToString() {
            string name = this.TypeName();
			if (suit != SUIT.NONE) {
				name += " " + SuitHelper.NameFromSuit(suit);
			}
			if (tricks > 0) {
				name += " " + tricks;
			}
			return name;
		}
		
		/*
		 * Spades -> 0 
		 * Clubs -> 1 
		 * Diamonds -> 2 
		 * Hearts -> 3 
		 * NONE -> 4
		 */ 
		public static int SuitValue(SUIT s) {
			switch (s) {
				case SUIT.SPADES: return 0;
				case SUIT.CLUBS: return 1;
				case SUIT.DIAMONDS: return 2;
				case SUIT.HEARTS: return 3;
				default: return 4;
			}
		}

		public int GetSuitValue() {
			return SuitValue(suit);
		}

		/// <summary>
		/// For example, Solo with 5 tricks weighs 16, as does AskAccept with 8, so the comparison
		/// operators fall back to suit value.
		/// </summary>
		public int GetWeight() {
			return (int) type + tricks;
		}

		/// <summary>
		/// Bids of different types never partner; AskAccept bids partner only in the same suit,
		/// Troel bids always do.
		/// </summary>
		public bool ArePartners(Bid bid) {
			if (bid.type != type) return false;

			switch (type) {
				case Type.AskAccept: return suit == bid.suit;
				case Type.Troel:     return true;
				default:             return false;
			}
		}

		public void UpdateToPartner(Bid bid) {
			if (!ArePartners(bid)) return;

			// Only tricks are copied, so both partners end up at the same contract size.
			tricks = bid.tricks;
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			
			Bid b = obj as Bid;
			// The cast to object avoids calling the overloaded == on a null check.
			if ((System.Object) b == null) return false;

			return this == b;
		}

		public bool Equals(Bid b) 
		{
			if ((object) b == null) return false;

			return this == b;
		}

		public override int GetHashCode() 
		{
			// Combines the same three fields == compares, leaving out isPartner so equal bids hash
			// equally.
			return
				type.GetHashCode()  * 17 +
				suit.GetHashCode()  * 17 +
				tricks.GetHashCode();
		}

		public static bool operator == (Bid a, Bid b)
		{
			// Covers both sides being null as equal.
			if (System.Object.ReferenceEquals(a, b)) 
				return true;
			
			if (((object) a == null) || ((object) b == null))
				return false;

			return a.type == b.type && a.suit == b.suit && a.tricks == b.tricks;
		}

		public static bool operator != (Bid a, Bid b)
		{
			return !(a == b);
		}

		public static bool operator > (Bid a, Bid b)
		{
			if (a.GetWeight() == b.GetWeight()) {
				// Equal weights compare by suit: Hearts (3) beats Spades (0), and a suitless bid
				// (4) beats all.
				return a.GetSuitValue() > b.GetSuitValue();
			} else {
				return a.GetWeight() > b.GetWeight();
			}
		}

		public static bool operator < (Bid a, Bid b)
		{
			if (a.GetWeight() == b.GetWeight()) {
				return a.GetSuitValue() < b.GetSuitValue();
			} else {
				return a.GetWeight() < b.GetWeight();
			}
		}
	}
}
