/*
 * Defines the Jass card model and its helpers. JassCard reads obenabe and undenufe values from its
 * string-keyed properties and maps its standard suit to a Jass suit. The helper classes convert
 * enums to and from lowercase names. MeldInfo and TrumpModeInfo are value objects compared field
 * by field, and MeldInfo also round-trips through a bracketed, comma-separated string.
 */
using System;
using JalvaNor.Bulldog.Game.Klaverjassen.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Jass.Model
{
    public class JassCard : KlaverjassenCard
    {
    	// Add new constants containing the information for obenabe, undenufe
        protected const string keyObenabeValue = "obenabe_value";
        protected const string keyObenabeInternalValue = "obenabe_internal_value";
        protected const string keyUndenufeValue = "undenufe_value";
        protected const string keyUndenufeInternalValue = "undenufe_internal_value";
        
        public JassCard() : base()
        {	
        }
        
        public JassCard(JassCard data) : base(data)
        {
        }

        /// <summary>
        /// Builds the copy with the JassCard copy constructor, so the copy stays a JassCard rather
        /// than becoming the base card type.
        /// </summary>
        public override RegionObjectBase Copy()
        {
            return new JassCard(this);
        }
		
		/// <summary>
		/// Reads the property stored under keyObenabeValue as an int. The other three value getters
		/// follow the same pattern, each with its own key.
		/// </summary>
		public int ObenabeValue {
			get { return this.GetPropertyAsInt(keyObenabeValue); }
		}
		
		public int ObenabeInternalValue {
			get { return this.GetPropertyAsInt(keyObenabeInternalValue); }
		}
		
		public int UndenufeValue {
			get { return this.GetPropertyAsInt(keyUndenufeValue); }
		}
		
		public int UndenufeInternalValue {
			get { return this.GetPropertyAsInt(keyUndenufeInternalValue); }
		}
		
		/// <summary>
		/// Computed on every read from the base Suit through fromSUIT, so a card whose Suit is not
		/// SPADES, HEARTS, DIAMONDS or CLUBS reports NONE.
		/// </summary>
		public JASSSUIT JassSuit{ 
			get { 
				return JassSuitHelper.fromSUIT(this.Suit); 
			} 
		}
    }
    
    public static class JassSuitHelper
    {
    	/// <summary>
    	/// Matching is case-insensitive because the name is lowercased first, so "Bells" and
    	/// "BELLS" both give BELLS. Any other text gives NONE, and a null name throws at ToLower.
    	/// NameFromSuit output maps back to the same suit.
    	/// </summary>
    	public static JASSSUIT SuitFromName(string name)
		{
			string lowercase = name.ToLower();
			switch(lowercase)
			{
				case "shields":
					return JASSSUIT.SHIELDS;
				case "flowers":
					return JASSSUIT.FLOWERS;
				case "acorns":
					return JASSSUIT.ACORNS;
				case "bells":
					return JASSSUIT.BELLS;
				default:
					return JASSSUIT.NONE;
			}
		}

        public static string NameFromSuit(JASSSUIT s)
        {
            return s.ToString().ToLower();
        }

        /// <summary>
        /// Uses a fixed one-to-one pairing: SPADES with SHIELDS, HEARTS with FLOWERS, DIAMONDS with
        /// ACORNS and CLUBS with BELLS. toSUIT is the exact inverse, and any other value maps to
        /// NONE in either direction.
        /// </summary>
        public static JASSSUIT fromSUIT(SUIT s) 
        {
        	switch (s) {
				case SUIT.SPADES:
					return JASSSUIT.SHIELDS;
				case SUIT.HEARTS:
					return JASSSUIT.FLOWERS;
				case SUIT.DIAMONDS:
					return JASSSUIT.ACORNS;
				case SUIT.CLUBS:
					return JASSSUIT.BELLS;
				default:
					return JASSSUIT.NONE;
        	}
        }

        public static SUIT toSUIT(JASSSUIT s) 
        {
        	switch (s) {
				case JASSSUIT.SHIELDS:
					return SUIT.SPADES;
				case JASSSUIT.FLOWERS:
					return SUIT.HEARTS;
				case JASSSUIT.ACORNS:
					return SUIT.DIAMONDS;
				case JASSSUIT.BELLS:
					return SUIT.CLUBS;
				default:
					return SUIT.NONE;
        	}
        }

        public static string toIcon(JASSSUIT s)
        {
            switch (s)
            {
                case JASSSUIT.SHIELDS:
                    return "schilden";
                case JASSSUIT.FLOWERS:
                    return "rosen";
                case JASSSUIT.ACORNS:
                    return "eickel";
                case JASSSUIT.BELLS:
                    return "schellen";
                default:
                    return "none";
            }
        }
    }
    
    /// <summary>
    /// Describes a meld: its meld value, a count of following cards, the rank and suit of the best
    /// card, and a marriage flag. A new instance has zero numbers, suit NONE and no marriage.
    /// </summary>
    public class MeldInfo
    {
    	public int meld;
    	public int followingCards;
    	public int bestCardRank;
    	public SUIT bestCardSuit;
    	public bool hasMarriage;
    	
    	public MeldInfo() 
    	{
    		this.meld = 0;                      
   			this.followingCards = 0;            
    		this.bestCardRank = 0;          
    		this.bestCardSuit = SUIT.NONE;
    		this.hasMarriage = false;
    	}
    	
    	public override bool Equals (object obj)
    	{
    		if (obj == null) {
    			return false;
    		}
    		MeldInfo otherMeld = obj as MeldInfo;
    		if(otherMeld == null) 
    		{
    			return false;
    		}
    		return Equals (otherMeld) ;
    	}
    		
    	public bool Equals (MeldInfo otherInfo)
    	{
    		return (this.meld == otherInfo.meld) 
    			&& (this.followingCards == otherInfo.followingCards) 
    			&& (this.bestCardRank == otherInfo.bestCardRank) 
    			&& (this.bestCardSuit== otherInfo.bestCardSuit) 
    			&& (this.hasMarriage == otherInfo.hasMarriage);
    	}
    	
    	/// <summary>
    	/// Serializes as "[meld,following,rank,suit,flag]", writing the suit as its enum integer
    	/// and the flag as 1 or 0. For example, meld 50, 3 following cards, rank 12 and a marriage
    	/// give "[50,3,12,s,1]", where s is the suit's integer.
    	/// </summary>
    	public override string ToString ()
    	{
    		return "[" + meld 
    			+ "," + followingCards
    			+ "," + bestCardRank
    			+ "," + (int)bestCardSuit 
    			+ "," + ( hasMarriage == true ? 1 : 0 ) 
    			+ "]";
    	}
    	
    	/// <summary>
    	/// Parses the ToString format and requires exactly five comma-separated parts. The first
    	/// character of the first part (the "[") is dropped before parsing. The marriage flag is
    	/// true only when the last part is exactly "1]". Because of the &amp;&amp; chain, parsing
    	/// stops at the first number that fails, and the method then returns null, just as it does
    	/// for a wrong part count. For example, "[50,3,12,2,1]" gives meld 50, 3 following cards,
    	/// rank 12, suit value 2 and a marriage.
    	/// </summary>
    	public static MeldInfo FromString(string str) 
    	{
    		string[] elements = str.Split(new char[]{','} );
    		if (elements.Length == 5) 
    		{
    			var result = new MeldInfo();
    			bool valid = true;
    			int suitInt = 0;
    			valid = valid && int.TryParse(elements[0].Substring(1), out result.meld);
    			valid = valid && int.TryParse(elements[1], out result.followingCards);
    			valid = valid && int.TryParse(elements[2], out result.bestCardRank);
    			valid = valid && int.TryParse(elements[3], out suitInt);
    			result.bestCardSuit = (SUIT) suitInt;
    			result.hasMarriage = (elements[4] == "1]");
    			if (valid) 
    			{
    				return result;
    			}
    		}
    		return null;
    	}
    	
    	/// <summary>
    	/// Built only from the fields that Equals compares, so equal objects always share a hash.
    	/// If any of the four multiplied terms is zero, the product is zero and only the marriage
    	/// flag separates the hashes.
    	/// </summary>
    	public override int GetHashCode ()
    	{
    		return meld * followingCards * bestCardRank * (int)bestCardSuit +  ( hasMarriage == true ? 1 : 0 );
    	}
    	
    } // Meldinfo  
    
    
    public class TrumpModeInfo
    {
    	public TRUMPMODE trumpMode;
    	public SUIT trump;
    	
    	public TrumpModeInfo(TRUMPMODE mode, SUIT trump) 
    	{
    		this.trumpMode = mode;
    		this.trump = trump;
    	}
    	
    	/// <summary>
    	/// Formats as "[mode,suit]", with the mode lowercased and followed by SuitHelper's name for
    	/// the suit.
    	/// </summary>
    	public override string ToString() 
    	{
    		return "[" + TrumpModeHelper.NameFromTrumpMode(this.trumpMode) + "," + SuitHelper.NameFromSuit(trump) + "]";
    	}
    	public override bool Equals (object obj)
    	{
    		if (obj == null) {
    			return false;
    		}
    		TrumpModeInfo otherMeld = obj as TrumpModeInfo;
    		if(otherMeld == null) 
    		{
    			return false;
    		}
    		return Equals (otherMeld) ;
    	}
    		
    	public bool Equals (TrumpModeInfo otherInfo)
    	{
    		return (this.trump == otherInfo.trump) 
    			&& (this.trumpMode == otherInfo.trumpMode);
    	}
    	public override int GetHashCode ()
    	{
    		// Value-based hash from mode and suit, consistent with Equals.
    		return unchecked(((int)this.trumpMode * 31) + (int)this.trump);
    	}    	
    }
    
    public static class TrumpModeHelper
    {
    	/// <summary>
    	/// Reverses NameFromTrumpMode for TRUMP, OBENABE and UNDENUFE, matching case-insensitively.
    	/// Unknown names give NONE.
    	/// </summary>
    	public static TRUMPMODE TrumpModeFromName(string name)
		{
			string lowercase = name.ToLower();
			switch(lowercase)
			{
				case "trump":
					return TRUMPMODE.TRUMP;
				case "obenabe":
					return TRUMPMODE.OBENABE;
				case "undenufe":
					return TRUMPMODE.UNDENUFE;
				default:
					return TRUMPMODE.NONE;
			}
		}

        public static string NameFromTrumpMode(TRUMPMODE mode)
        {
            return mode.ToString().ToLower();
        }
    }
}
