/*
 * Holds one Wiezen bid: its type, trump suit, trick count and whether it accepts another player's
 * ask. It also defines how bids rank and match. Ordering uses GetWeight, while equality compares
 * type, suit and tricks. ArePartners and UpdateToPartner link ask/accept pairs and Troel bids, and
 * ToCobraObject and FromCobraObject carry the four fields under fixed keys.
 */
using System;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Wiezen.Model {
	public class Bid {
#region enums & consts
		/// <summary>
		/// Enum values double as the base weights in GetWeight, so they set how bid types rank.
		/// </summary>
		public enum Type {
			Unknown = -2,
			Pass = 0,
        // normal bid types
			AskAccept = 8,
			Alone = 24,
			Piccolo = 70,
			Abondance = 32,
			Troel = 50,
        // heavy bid types
			Misere = 75,
			OpenMisere = 90,
			Solo = 95,
			Slam = 100
		};

		/// <summary>
		/// Values of BidWrapper.GetColorBidStatus: Normal is a suit with an open ask, waiting for
		/// an accept.
		/// </summary>
		public static class Color {
			public const int Normal = 1;
		}

		/// <summary>
		/// Each bid trick adds 4 to a bid's weight.
		/// </summary>
		private const int trickWeight = 4;
#endregion

		public Type type;
		public SUIT suit;
		public int tricks;
		/// <summary>
		/// Tells an accept from an ask for AskAccept bids. TypeName and GetColorBidStatus read it,
		/// but equality and hashing ignore it.
		/// </summary>
		public bool isPartner;

#region constructors
		/// <summary>
		/// Default is a Pass with no suit and no tricks.
		/// </summary>
		public Bid () {
			type = Type.Pass;
			suit = SUIT.NONE;
			tricks = 0;
			isPartner = false;
		}

		public Bid (Type t) {
			type = t;
			suit = SUIT.NONE;
			tricks = 0;
			isPartner = false;
		}

		public Bid (Type t, bool p) {
			type = t;
			suit = SUIT.NONE;
			tricks = 0;
			isPartner = p;
		}

		public Bid (Type t, SUIT s) {
			type = t;
			suit = s;
			tricks = 0;
			isPartner = false;
		}

		public Bid (Type t, SUIT s, int ts) {
			type = t;
			suit = s;
			tricks = ts;
			isPartner = false;
		}

		public Bid (Type t, SUIT s, int ts, bool p) {
			type = t;
			suit = s;
			tricks = ts;
			isPartner = p;
		}
		
		public Bid (CobraObject o) 
		{
			FromCobraObject (o);
		}
#endregion
		
		public CobraObject ToCobraObject ()
		{
			CobraObject o = new CobraObject ();
			o.Put ("type", (int)type);
			o.Put ("suit", (int)suit);
			o.Put ("tricks", tricks);
			o.Put ("isPartner", isPartner);

			return o;
		}

		/// <summary>
		/// Reads back the same four keys that ToCobraObject writes.
		/// </summary>
		public void FromCobraObject (CobraObject o) 
		{
			type     = (Type) o.GetInt("type");
			suit     = (SUIT)o.GetInt("suit");
			tricks   = o.GetInt("tricks");
			isPartner= o.GetBool("isPartner");
		}
		
		public string TypeName () {
			switch (type) {
				case Type.Pass: 
					return "game.whist.bidtype.pass";
				case Type.AskAccept: 
					return isPartner ? "game.whist.bidtype.accept" :"game.whist.bidtype.ask";
				case Type.Alone: 
					return "game.whist.bidtype.alone";
				case Type.Piccolo: 
					return "game.whist.bidtype.piccolo";
				case Type.Abondance: 
					return "game.whist.bidtype.abondance";
				case Type.Misere: 
					return "game.whist.bidtype.misere";
				case Type.Troel: 
					// Troel with more than 8 tricks gets its own key.
					return tricks > 8 ?  "game.whist.bidtype.troela" : "game.whist.bidtype.troel";
				case Type.OpenMisere: 
					return "game.whist.bidtype.openmisere";
				case Type.Solo: 
					return "game.whist.bidtype.solo";
				case Type.Slam: 
					return "game.whist.bidtype.slam";
				default: 
					return string.Empty;
			}
		}

		public override string ToString () {
			string value = TypeName ();
			if (suit != 0 || type == Type.Solo) {
				value += " with " + SuitHelper.NameFromSuit (suit) + " trump";
			}
			if (tricks > 0) {
				value += " for " + tricks + " tricks";
			}
			return value;
		}

		/// <summary>
		/// Example: Alone for 6 tricks weighs 24 + 6 * 4 = 48, an ask for 8 weighs 8 + 32 = 40, and
		/// a Piccolo with 0 tricks weighs 70.
		/// </summary>
		public int GetWeight () {
			return (int)type + tricks * trickWeight;
		}

		/// <summary>
		/// Requires the same type. Asks and accepts pair by suit, any two Troel bids pair, and
		/// other types never pair.
		/// </summary>
		public bool ArePartners (Bid bid) {
			if (bid.type != type)
				return false;

			switch (type) {
				case Type.AskAccept:
					return suit == bid.suit;
				case Type.Troel:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Copies the partner's trick count; a bid that is not a partner stays unchanged.
		/// </summary>
		public void UpdateToPartner (Bid bid) {
			if (!ArePartners (bid))
				return;

			tricks = bid.tricks;
		}


		public override bool Equals (object obj) {
			if (obj == null)
				return false;

			Bid b = obj as Bid;
			if ((System.Object)b == null) {
				return false;
			}

			return this == b;
		}

		public bool Equals (Bid b) {
			if ((object)b == null)
				return false;

			return this == b;
		}

		public override int GetHashCode () {
			return type.GetHashCode () * 17 + suit.GetHashCode () * 17 + tricks.GetHashCode ();
		}

		/// <summary>
		/// Value equality on type, suit and tricks, ignoring isPartner, so an ask and an accept of
		/// the same suit and tricks are equal.
		/// </summary>
		public static bool operator == (Bid a, Bid b) {
			if (ReferenceEquals (a, b)) {
				return true;
			}
			if (((object)a == null) || ((object)b == null)) {
				return false;
			}
			return a.type == b.type && a.suit == b.suit && a.tricks == b.tricks;
		}

		public static bool operator != (Bid a, Bid b) {
			return !(a == b);
		}

		/// <summary>
		/// Compares weight only and calls GetWeight on both operands, so a null operand throws
		/// NullReferenceException.
		/// </summary>
		public static bool operator > (Bid a, Bid b) {
			return a.GetWeight () > b.GetWeight ();
		}

		public static bool operator < (Bid a, Bid b) {
			return a.GetWeight () < b.GetWeight ();
		}
	}
}
