/*
 * Represents one player's bid in a color whist auction as a type, a trump suit, a trick count, a
 * partner flag and a completeness flag, and converts to and from a CobraObject keyed by field
 * name. Bids are ranked by GetWeight, which is the type's numeric value plus four per trick, with
 * ties broken by SuitValue; equality looks only at type, suit and tricks. TypeName and
 * GetTypeFromName map types to localization keys and back. IsPossible checks a proposed bid
 * against the game's BidWrapper, may turn it into an accept or a six-trick Solo, and then raises
 * its tricks until the wrapper allows it.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.ColorWhist
{
    //=========================================================
    public class Bid
    {
        //=====================================================
        public enum Type
        {
            /// <summary>
            /// TypeName has no case for Unknown; GetTypeFromName returns it when no key matches.
            /// </summary>
            Unknown = -2,
            Wait = -1,
            Pass = 0,
            /// <summary>
            /// AskAccept covers both asking and accepting; the isPartner flag decides which key
            /// TypeName gives.
            /// </summary>
            AskAccept = 8,
            Solo = 24,
            SmallMisere = 54,
            Piccolo = 55,
            /// <summary>
            /// GetWeight ranks by these numbers, not by declaration order. Abondance (40) and Troel
            /// (45) rank below SmallMisere (54) before tricks are added.
            /// </summary>
            Abondance = 40,
            Troel = 45,
            GrandMisere = 78,
            OpenMisere = 90,
            SmallSlam = 95,
            GrandSlam = 100,
        }

        //=====================================================
        /// <summary>
        /// Creates a default bid.
        /// Type=pass
        /// Suit=NONE
        /// Tricls=0
        /// Partner=false
        /// </summary>
        public Bid()
        {
            this.type = Type.Pass;
            this.suit = SUIT.NONE;
            this.tricks = 0;
            this.isPartner = false;
        }

        //=====================================================
        public Bid(Type t)
        {
            // IsComplete is not set here, so its field initializer leaves it true. The same holds
            // for every constructor except the five-argument one and the CobraObject one.
            this.type = t;
            this.suit = SUIT.NONE;
            this.tricks = 0;
            this.isPartner = false;
        }

        //=====================================================
        public Bid(Type t, bool p)
        {
            this.type = t;
            this.suit = SUIT.NONE;
            this.tricks = 0;
            this.isPartner = p;
        }

        //=====================================================
        public Bid(Type t, SUIT s)
        {
            this.type = t;
            this.suit = s;
            this.tricks = 0;
            this.isPartner = false;
        }

        //=====================================================
        public Bid(Type t, SUIT s, int ts)
        {
            this.type = t;
            this.suit = s;
            this.tricks = ts;
            this.isPartner = false;
        }

        //=====================================================
        public Bid(Type t, SUIT s, int ts, bool p)
        {
            this.type = t;
            this.suit = s;
            this.tricks = ts;
            this.isPartner = p;
        }

        //=====================================================
        public Bid(Type t, SUIT s, int ts, bool p, bool isComplete)
        {
            this.type = t;
            this.suit = s;
            this.tricks = ts;
            this.isPartner = p;
            this.IsComplete = isComplete;
        }

        //=====================================================
        public Bid(CobraObject o)
        {
            // The IsComplete initializer runs first and is then overwritten, so every field ends
            // up taken from the stored keys.
            FromCobraObject(o);
        }

        //=====================================================
        public Bid Copy()
        {
            // Copy carries all five fields, including isPartner and IsComplete, which == ignores.
            return new Bid(this.type, this.suit, this.tricks, this.isPartner, this.IsComplete);
        }

        //=====================================================
        public CobraObject ToCobraObject()
        {
            var result = new CobraObject();
            // Enums are stored as their int values so FromCobraObject can cast them back; these
            // keys must match the ones read there.
            result.Put("type", (int)type);
            result.Put("suit", (int)suit);
            result.Put("tricks", tricks);
            result.Put("isPartner", isPartner);
            result.Put("isComplete", IsComplete);

            return result;
        }

        //=====================================================
        public void FromCobraObject(CobraObject o)
        {
            // A stored number outside the enum still casts without error, and TypeName then gives
            // it no key.
            type = (Type)o.GetInt("type");
            suit = (SUIT)o.GetInt("suit");
            tricks = o.GetInt("tricks");
            isPartner = o.GetBool("isPartner");
            this.IsComplete = o.GetBool("isComplete");
        }
        //=====================================================
        /// <summary>
        /// Returns a localizable string describing this bid's type
        /// </summary>
        /// <returns></returns>
        public string TypeName()
        {
            return TypeName(type, isPartner);
        }


        //=====================================================
        /// <summary>
        /// Returns a localizable string describing a bid's type
        /// </summary>
        /// <param name="t">the bid type</param>
        public static string TypeName(Type t)
        {
            return TypeName(t, false);
        }
        //=====================================================
        /// <summary>
        /// Returns a localizable string describing a bid's type
        /// </summary>
        /// <param name="t">the bid type</param>
        /// <param name="isPartner">shows if this bid is a partner</param>
        public static string TypeName(Type t, bool isPartner)
        {
            // Unknown and any undefined value fall past every case.
            switch (t)
            {
                case Type.Wait: return "game.kleurenwiezen.bidtype.wait";
                case Type.Pass: return "game.kleurenwiezen.bidtype.pass";
                case Type.AskAccept:
                    // The same type yields the accept key for a partner and the ask key otherwise.
                    return isPartner ? "game.kleurenwiezen.bidtype.accept" : "game.kleurenwiezen.bidtype.ask";
                case Type.Solo: return "game.kleurenwiezen.bidtype.solo";
                case Type.SmallMisere: return "game.kleurenwiezen.bidtype.smallmisere";
                case Type.Piccolo: return "game.kleurenwiezen.bidtype.piccolo";
                case Type.Abondance: return "game.kleurenwiezen.bidtype.abondance";
                case Type.GrandMisere: return "game.kleurenwiezen.bidtype.grandmisere";
                case Type.Troel: return "game.kleurenwiezen.bidtype.troel";
                case Type.OpenMisere: return "game.kleurenwiezen.bidtype.openmisere";
                case Type.SmallSlam: return "game.kleurenwiezen.bidtype.smallslam";
                case Type.GrandSlam: return "game.kleurenwiezen.bidtype.grandslam";
            }
            return string.Empty;
        }


        //=====================================================
        public static Type GetTypeFromName(string n)
        {
            return GetTypeFromName(n, false);
        }


        //=====================================================
        public static Type GetTypeFromName(string n, bool isPartner)
        {
            // Each key is compared against TypeName's output in turn, so the two methods must stay
            // in step.
            if (n == TypeName(Type.Wait))
                return Type.Wait;
            if (n == TypeName(Type.Pass))
                return Type.Pass;
            // Only this check depends on isPartner, so with false the accept key is not recognised
            // and the result is Unknown.
            if (n == TypeName(Type.AskAccept, isPartner))
                return Type.AskAccept;
            if (n == TypeName(Type.Solo))
                return Type.Solo;
            if (n == TypeName(Type.SmallMisere))
                return Type.SmallMisere;
            if (n == TypeName(Type.Piccolo))
                return Type.Piccolo;
            if (n == TypeName(Type.Abondance))
                return Type.Abondance;
            if (n == TypeName(Type.GrandMisere))
                return Type.GrandMisere;
            if (n == TypeName(Type.Troel))
                return Type.Troel;
            if (n == TypeName(Type.OpenMisere))
                return Type.OpenMisere;
            if (n == TypeName(Type.SmallSlam))
                return Type.SmallSlam;
            if (n == TypeName(Type.GrandSlam))
                return Type.GrandSlam;

            return Type.Unknown;
        }

        //=====================================================
        public const int SpecialTypeThreshold = 60;

        /// <summary>
        /// These fields are public and mutable; IsPossible and the game change type, suit and
        /// tricks of existing bid objects in place.
        /// </summary>
        public Type type;
        public SUIT suit;
        public int tricks;
        public bool isPartner;

        //an incomplete bid indicates that a player is still contemplating which suit
        //to play. Bid values are always complete. 
        public bool IsComplete = true;

        //=====================================================
        public override string ToString()
        {
            string s = this.TypeName();

            // Slam bids always get a trump phrase, even when suit is NONE, in which case the NONE
            // name is printed.
            if (this.suit != SUIT.NONE || this.type == Type.SmallSlam || this.type == Bid.Type.GrandSlam)               
                 s += " with " + SuitHelper.NameFromSuit(this.suit) + " trump";

            // Zero tricks, as most constructors set, adds no trick phrase.
            if (this.tricks > 0)
            {
                s += " for " + tricks + " tricks";
            }
            if (isPartner)
            {
                s += ", isPartner";
            }
            return s;
        }

        //=====================================================
        public static int SuitValue(SUIT s)
        {
            // Spades rank lowest (0) and hearts highest (3) among the real suits. NONE is 4 and
            // any other value is 5, so a no-trump bid wins a weight tie.
            switch (s)
            {
                case SUIT.SPADES: return 0;
                case SUIT.CLUBS: return 1;
                case SUIT.DIAMONDS: return 2;
                case SUIT.HEARTS: return 3;
                case SUIT.NONE: return 4;
            }
            return 5;
        }

        // returns the suit value.
        public int GetSuitValue()
        {
            return SuitValue(this.suit);
        }

        //=====================================================
        public int GetWeight()
        {
            // Example: Solo for 6 tricks weighs 24 + 24 = 48; AskAccept for 8 tricks weighs 8 + 32
            // = 40.
            return (int)this.type + this.tricks * 4;
        }

        //=====================================================
        public bool ArePartners(Bid bid)
        {
            // Bids of different types are never partners.
            if (bid.type != this.type)
                return false;

            switch (this.type)
            {
                case Bid.Type.AskAccept: 
                    // Ask and accept pair up only on the same suit. Troel bids pair whatever their
                    // suit, and every other type never pairs.
                    return this.suit == bid.suit;
                case Bid.Type.Troel:
                    return true;
            }
            return false;
        }

        //=====================================================
        public void UpdateToPartner(Bid bid)
        {
            if (!ArePartners(bid))
                return;

            // Only tricks is taken from the partner's bid.
            this.tricks = bid.tricks;
        }

        //=====================================================
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            Bid b = obj as Bid;

            // Casting to object makes this a reference null test, so the overloaded == is not
            // called.
            if ((object)b == null)
                return false;
            
            // Equality follows operator ==, which compares type, suit and tricks and ignores
            // isPartner and IsComplete.
            return (this == b);
            
        }

        //=====================================================
        public bool Equals(Bid b)
        {
            if ((object)b == null)
                return false;

			return (this == b);
        }

        //=====================================================
        public override int GetHashCode()
        {
            // The hash uses the same three fields that == compares, so equal bids hash alike.
            return this.type.GetHashCode() * 17 + this.suit.GetHashCode() * 17 + tricks.GetHashCode();
        }

        //=====================================================
        public static bool operator ==(Bid a, Bid b)
        {
            // Checking reference equality first also makes two nulls equal.
            if (ReferenceEquals(a, b))
                return true;

            // The object casts stop this check from recursing into this operator.
            if (((object)a == null) || ((object)b == null))
                return false;

            return (a.type == b.type && a.suit == b.suit && a.tricks == b.tricks);
        }

        //=====================================================
        public static bool operator !=(Bid a, Bid b)
        {
            return !(a == b);
        }


        //=====================================================
        public static bool operator >(Bid a, Bid b)
        {
            // Both operands must be non-null. Example: Solo spades 6 and Solo hearts 6 both weigh
            // 48, so hearts (3) beats spades (0).
            if (a.GetWeight() == b.GetWeight())
                return (a.GetSuitValue() > b.GetSuitValue());

            return (a.GetWeight() > b.GetWeight());
        }

        //=====================================================
        public static bool operator <(Bid a, Bid b)
        {
            // This mirrors >, so equal weight and equal suit value make both operators false.
            if (a.GetWeight() == b.GetWeight())
                return (a.GetSuitValue() < b.GetSuitValue());

            return (a.GetWeight() < b.GetWeight());
        }


        //=====================================================
        public static bool IsPossible(Bid tempBid, ColorWhistGame game, GamePlayer player)
        {
            // The proposed bid is changed in place and left in its last tried form, so callers see
            // the adjusted type, tricks and partner flag.
            BidWrapper bidWrapper = game.Bids;
            // otherBid is this player's current bid in the wrapper and may be null.
            Bid otherBid = bidWrapper.GetBid(player);
            int numSuitBids = bidWrapper.GetColorBidStatus(tempBid.suit);
            Bid.Type tempBidType = tempBid.type;

            switch (tempBidType)
            {
                case Bid.Type.AskAccept:
                {
                    // && binds tighter than ||. The bid becomes an accept when GetColorBidStatus
                    // gives 1 for its suit and the player's own bid differs in type, suit or
                    // tricks, or when the player's current bid is already a partner.
                    if (numSuitBids == 1 && otherBid != tempBid
                        || (otherBid != null && otherBid.isPartner))
                        tempBid.isPartner = true;
                    else if (bidWrapper.IsLastAskAcceptRound
                             || bidWrapper.CountOpenPlayers() < 2
                             || (otherBid != null && otherBid.type == Bid.Type.Solo))
                    {
                        // On the last ask round, with fewer than two open players, or after this
                        // player already bid Solo, the ask becomes a Solo starting at 6 tricks.
                        tempBid.type = Bid.Type.Solo;
                        tempBid.tricks = 6;
                    }
                }
                    break;
            }

            bool result = bidWrapper.IsBidPossible(player, tempBid);
            // A rejected bid is raised one trick at a time only during the Bidding phase.
            if (!result && bidWrapper.CurrentPhase == BidWrapper.Phase.Bidding)
            {
                int maxTricks = 0;
                switch (tempBid.type)
                {
                    // AskAccept climbs to at most 13 tricks and Solo to at most 8; other types
                    // keep 0 and are never raised. Example: a rejected Solo at 6 tries 7, then 8,
                    // then stops.
                    case Bid.Type.AskAccept: maxTricks = 13; break;
                    case Bid.Type.Solo: maxTricks = 8; break;
                }
                while (tempBid.tricks < maxTricks && !result)
                {
                    tempBid.tricks++;
                    result = bidWrapper.IsBidPossible(player, tempBid);
                }
            }
            // When every try fails, false is returned and tempBid keeps the last trick count
            // tried.
            return result;
        }
    }
}
