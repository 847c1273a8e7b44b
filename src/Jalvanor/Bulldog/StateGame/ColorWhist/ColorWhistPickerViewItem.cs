/*
 * One row of the special-bid picker. The bid type is stored as the base class's int value, and a
 * trick count is kept (-1 when none is given). TryMatchAction collects the legal actions that fit
 * the row: same type, and for abondance also the same trick count. The bidding panel then reads
 * them from MatchingActions.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.ColorWhist
{
    public class ColorWhistPickerViewItem : UILegacyPickerViewItemData
    {
        public ColorWhistPickerViewItem(string title, Bid.Type typeValue) : this(title, typeValue, -1)
        {
        }

        public ColorWhistPickerViewItem(string title, Bid.Type typeValue, int tricks) : base(title, (int) typeValue)
        {
            this.tricks = tricks;
            MatchingActions = new List<BidAction>();
        }

        public List<BidAction> MatchingActions { get; private set; }

        public Bid.Type Type => (Bid.Type) IntValue;
        
        public bool TryMatchAction(BidAction action)
        {
            if (Type == action.Bid.type)
            {
                // Trick counts are compared only for abondance, so the abondance10 row accepts an
                // abondance 10 bid in any suit but rejects abondance 9.
                var matches = Type != Bid.Type.Abondance || tricks == action.Bid.tricks;
                if (matches)
                {
                    MatchingActions.Add(action);
                    return true;
                }
            }
            
            return false;
        }

        private int tricks = -1;
    }
}
