/*
 * Holds one kleurenwiezen bid (type, trump suit, tricks, partner flag) and defines how bids are
 * named, serialized, compared and ranked. The numeric value of each Type feeds GetWeight, and ties
 * on weight are broken by the suit order in SuitValue, which together drive the > and < operators.
 * Equality covers type, suit and tricks only. TypeName and GetTypeFromName map types to and from
 * localization keys, with AskAccept switching between an ask key and an accept key by the partner
 * flag.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen.Model
{
	public class Bid {
		public const int SpecialTypeThreshold = 60;

		public enum Type {
			Unknown = -2,
			Wait = -1,
			Pass = 0,
			AskAccept = 8,
			Solo = 24,
			SmallMisere = 54,
			Piccolo = 55,
			Abondance = 40,
            Troel = 45,
			GrandMisere = 78,
			OpenMisere = 90,
			SmallSlam = 95,
			GrandSlam = 100
		}
		
		public SUIT suit;
		public Type type;
		public int tricks;
		public bool isPartner;
		
		/// <summary>
		/// Empty constructor. Sets everything to passing type.
		/// </summary>
		public Bid() {
			this.type = Bid.Type.Pass;
			this.suit = SUIT.NONE;
			this.tricks = 0;
			this.isPartner = false;
		}
		
		/// <summary>
		/// Only a type specified. Suit and tricks will be blank.
		/// </summary>
		/// <param name="t"></param>
		public Bid(Bid.Type t) {
			this.type = t;
			this.suit = SUIT.NONE;
			this.tricks = 0;
			this.isPartner = false;
		}
		
		/// <summary>
		/// A type & partner. Tricks and suit will NOT be set.
		/// </summary>
		/// <param name="t"></param>
		/// <param name="p"></param>
		public Bid(Bid.Type t, bool p) {
			this.type = t;
			this.suit = SUIT.NONE;
			this.tricks = 0;
			this.isPartner = p;
		}
		
		/// <summary>
		/// A type & suit, tricks has to be parsed in separately.
		/// </summary>
		/// <param name="t"></param>
		/// <param name="s"></param>
		public Bid(Bid.Type t, SUIT s) {
			this.type = t;
			this.suit = s;
			this.tricks = 0;
			this.isPartner = false;
		}
		
		/// <summary>
		/// A type, suit, & tricks. isPartner will NOT be set.
		/// </summary>
		/// <param name="t"></param>
		/// <param name="s"></param>
		public Bid(Bid.Type t, SUIT s, int ts) {
			this.type = t;
			this.suit = s;
			this.tricks = ts;
			this.isPartner = false;
		}

		/// <summary>
		/// A type, suit, tricks, and partner.
		/// </summary>
		/// <param name="t"></param>
		/// <param name="s"></param>
		/// <param name="ts"></param>
		/// <param name="p"></param>
		public Bid(Bid.Type t, SUIT s, int ts, bool p) {
			this.type = t;
			this.suit = s;
			this.tricks = ts;
			this.isPartner = p;
		}

		/// <summary>
		/// Converts a CobraObject into a Bid
		/// </summary>
		/// <param name="o"></param>
		public Bid(CobraObject o) {
			// Every field is taken from the CobraObject, so no constructor defaults apply here.
			this.FromCobraObject(o);
		}
		
		public CobraObject ToCobraObject() {
			CobraObject result = new CobraObject();
			
			result.Put("type", (int)type);
			result.Put("suit", (int)suit);
			result.Put("tricks", tricks);
			result.Put("isPartner", isPartner);
			
			return result;
		}
		
		public void FromCobraObject(CobraObject o) {
			// The ints written by ToCobraObject are cast straight back to the enums.
			type = (Bid.Type)o.GetInt("type");
			suit = (SUIT)o.GetInt("suit");
			tricks = o.GetInt("tricks");
			isPartner = o.GetBool("isPartner");
		}
		
		public string TypeName() {
			return TypeName(this.type, this.isPartner);
		}
		
		public static string TypeName(Bid.Type t) {
			return Bid.TypeName(t, false);
		}

		public static string TypeName(Bid.Type t, bool isPartner) {
			switch (t) {
				case Bid.Type.Wait: return "game.kleurenwiezen.bidtype.wait";
				case Bid.Type.Pass: return "game.kleurenwiezen.bidtype.pass";
				// The same type has two keys: the partner side is shown as accepting, the other
				// side as asking.
				case Bid.Type.AskAccept: return (isPartner ? "game.kleurenwiezen.bidtype.accept" : "game.kleurenwiezen.bidtype.ask");
				case Bid.Type.Solo: return "game.kleurenwiezen.bidtype.solo";
				case Bid.Type.SmallMisere: return "game.kleurenwiezen.bidtype.smallmisere";
				case Bid.Type.Piccolo: return "game.kleurenwiezen.bidtype.piccolo";
				case Bid.Type.Abondance: return "game.kleurenwiezen.bidtype.abondance";
				case Bid.Type.GrandMisere: return "game.kleurenwiezen.bidtype.grandmisere";
				case Bid.Type.Troel: return "game.kleurenwiezen.bidtype.troel";
				case Bid.Type.OpenMisere: return "game.kleurenwiezen.bidtype.openmisere";
				case Bid.Type.SmallSlam: return "game.kleurenwiezen.bidtype.smallslam";
				case Bid.Type.GrandSlam: return "game.kleurenwiezen.bidtype.grandslam";
			}
			
			// Reached for Unknown and for any value outside the enum.
			return string.Empty;
		}
		
		public static Bid.Type GetTypeFromName(string n) {
			return Bid.GetTypeFromName(n, false);
		}

		/// <summary>
		/// Each type's key is rebuilt with TypeName and compared in turn. Only AskAccept uses the
		/// isPartner argument, so the accept key matches only when isPartner is true. A string that
		/// matches no key, including an empty one, gives Unknown.
		/// </summary>
		public static Bid.Type GetTypeFromName(string n, bool isPartner) {
			if (n == Bid.TypeName(Bid.Type.Wait)) {
				return Bid.Type.Wait;
			} else if (n == Bid.TypeName(Bid.Type.Pass)) {
				return Bid.Type.Pass;
			} else if (n == Bid.TypeName(Bid.Type.AskAccept, isPartner)) {
				return Bid.Type.AskAccept;
			} else if (n == Bid.TypeName(Bid.Type.Solo)) {
				return Bid.Type.Solo;
			} else if (n == Bid.TypeName(Bid.Type.SmallMisere)) {
				return Bid.Type.SmallMisere;
			} else if (n == Bid.TypeName(Bid.Type.Piccolo)) {
				return Bid.Type.Piccolo;
			} else if (n == Bid.TypeName(Bid.Type.Abondance)) {
				return Bid.Type.Abondance;
			} else if (n == Bid.TypeName(Bid.Type.GrandMisere)) {
				return Bid.Type.GrandMisere;
			} else if (n == Bid.TypeName(Bid.Type.Troel)) {
				return Bid.Type.Troel;
			} else if (n == Bid.TypeName(Bid.Type.OpenMisere)) {
				return Bid.Type.OpenMisere;
			} else if (n == Bid.TypeName(Bid.Type.SmallSlam)) {
				return Bid.Type.SmallSlam;
			} else if (n == Bid.TypeName(Bid.Type.GrandSlam)) {
				return Bid.Type.GrandSlam;
			}
			return Bid.Type.Unknown;
		}
		
		public override string ToString() {
			string result = (this.TypeName());
			// Slam bids always get a trump clause, even when the suit is NONE.
			if (this.suit != SUIT.NONE || this.type == Bid.Type.SmallSlam || this.type == Bid.Type.GrandSlam) {
				result += (" with " + SuitHelper.NameFromSuit(this.suit) + " trump");
			}
			if (this.tricks > 0) {
				result += (" for " + this.tricks + " tricks");
			}
			
			return result;
		}

		/// <summary>
		/// Sets the tie-break order for bids of equal weight: spades 0, clubs 1, diamonds 2, hearts
		/// 3, NONE 4, any other value 5.
		/// </summary>
		public static int SuitValue(SUIT s) {
			switch (s)
			{
				case SUIT.SPADES:
					return 0;

				case SUIT.CLUBS:
					return 1;

				case SUIT.DIAMONDS:
					return 2;

				case SUIT.HEARTS:
					return 3;

				case SUIT.NONE:
					return 4;
			}

			return 5;
		}

		public int GetSuitValue() {
			return Bid.SuitValue(this.suit);
		}

		/// <summary>
		/// Each trick is worth 4 points on top of the type's value. For example, Solo (24) for 6
		/// tricks weighs 48, while AskAccept (8) for 8 tricks weighs 40, so the solo ranks higher.
		/// </summary>
		public int GetWeight() {
			return (((int)this.type) + (this.tricks * 4));
		}
		
		/// <summary>
		/// Partners need the same type. AskAccept bids also need the same suit, Troel bids always
		/// match, and every other type never matches.
		/// </summary>
		public bool ArePartners(Bid bid) {
			if (bid.type != this.type) {
				return false;
			}
			switch (this.type) {
				case Bid.Type.AskAccept: return (this.suit == bid.suit);
				case Bid.Type.Troel: return true;
			}

			return false;
		}
		
		public void UpdateToPartner(Bid bid) {
			if (!ArePartners(bid)) {
				return;
			}
			// Only the trick count is copied, so the two partner bids end up with equal tricks.
			this.tricks = bid.tricks;
		}
		
		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}

			Bid b = obj as Bid;
			if ((object)b == null) {
				return false;
			}
			
			// Goes through operator ==, so isPartner plays no part in equality.
			return this == b;
		}

		public bool Equals(Bid b) {
			// If parameter is null return false:
			if ((object)b == null) {
				return false;
			}

			return this == b;
		}
		
		public override int GetHashCode() {
			return (this.type.GetHashCode() * 17) + (this.suit.GetHashCode() * 17) + tricks.GetHashCode();
		}
		
		public static bool operator ==(Bid a, Bid b) {
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b)) {
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null)) {
				return false;
			}
			
			return ((a.type == b.type) && (a.suit == b.suit) && (a.tricks == b.tricks));
		}

		public static bool operator !=(Bid a, Bid b) {
			return !(a == b);
		}
		
		/// <summary>
		/// At equal weight the higher suit value wins. For example, Solo with hearts beats Solo
		/// with spades for the same tricks, because 3 is greater than 0.
		/// </summary>
		public static bool operator >(Bid a, Bid b) {
			if (a.GetWeight() == b.GetWeight())
			{
				return (a.GetSuitValue() > b.GetSuitValue());
			}
			return (a.GetWeight() > b.GetWeight());
		}

		public static bool operator <(Bid a, Bid b) {
			if (a.GetWeight() == b.GetWeight())
			{
				return (a.GetSuitValue() < b.GetSuitValue());
			}
			return (a.GetWeight() < b.GetWeight());
		}
	}
}
