using System.Collections.Generic;
using JalvaNor.Cobra.Game.View.RegionObject;

/// <summary>
/// This supports the "AskedFor" system for opponent hands, allowing interested parties to specify
/// cards they're interested in and confidence that such a card exists in an opponent's hand
/// </summary>

namespace JalvaNor.Bulldog.Game.GinRummy {
	public class AssumedCardInformation
	{
		/// <summary>
		/// The level of confidence (0 - 100) that the card is in this player's hand (0: not at all certain, 100: 100% certain)
		/// </summary>
		float _certainty;

		/// <summary>
		/// A list of card containers that are interested in a given card being in an opponent's hand
		/// </summary>
		List<IRegionObject> _parentCards;

		/// <summary>
		/// Fields stay at defaults: Certainty starts at 0 and ParentCards starts null, so callers
		/// must assign a list before adding to it.
		/// </summary>
		public AssumedCardInformation()
		{
		}

	    public float Certainty
	    {
            get { return _certainty; }
            // No clamping happens here, so values outside 0 - 100 are stored as given.
            set { _certainty = value; }
	    }

        public List<IRegionObject> ParentCards
	    {
            get { return _parentCards; }
            // The list is shared by reference, not copied.
            set { _parentCards = value; }
	    }
    }
}
