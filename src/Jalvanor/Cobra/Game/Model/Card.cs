using System;
using JalvaNor.Cobra.Game.Model.RegionObject;

namespace JalvaNor.Cobra.Game.Model
{
    /// <summary>
    /// Two cards are equal when their Data.Id match, whatever their region, owner or facing side.
    /// </summary>
    public class Card : IEquatable<Card>
    {
        #region Public Events

        /// <summary>
        /// Event fired after the owner of the card changed
        /// </summary>
        public event Action<Card, GamePlayer> OnChangedOwner;

        /// <summary>
        /// Event fired after the region of the card changed
        /// </summary>
        public event Action<Card, CardRegion> OnChangedRegion;

        /// <summary>
        /// Event fired after the facing direction of the card changed
        /// </summary>
        public event Action<Card> OnChangedFacing;

        #endregion

        #region Private Accessors

        private GamePlayer owner;
        private CardRegion region;
        private bool isFacingUp = false;

        #endregion

        public Card(RegionObjectBase data)
        {
            this.Data = data;
        }

        public Card(Card card, CardRegion reg)
        {
            // Copies the data but keeps the owner and facing side; the region is set directly, so
            // Enter, Leave and OnChangedRegion are not run for it.
            this.Data = card.Data.Copy();
            this.region = reg;
            this.owner = card.Owner;
            this.isFacingUp = card.IsFacingUp;
        }

        #region Public Accessor

        /// <summary>
        /// Gets or sets the owner of the card.
        /// </summary>
        public GamePlayer Owner
        {
            get
            {
                return owner;
            }
            set
            {
                if (this.owner == value)
                {
                    return;
                }

                owner = value;

                if (OnChangedOwner != null)
                {
                    OnChangedOwner(this, this.owner);
                }
            }
        }

        /// <summary>
        /// Gets or sets the region of the card.
        /// </summary>
        public CardRegion Region
        {
            get
            {
                return region;
            }
            set
            {
                if (this.region == value)
                {
                    return;
                }

                // PreviousRegion is only set after the equality check, so setting the same region
                // leaves it unchanged.
                PreviousRegion = region;
                if (PreviousRegion != null)
                {
                    PreviousRegion.Leave(this);
                }

                region = value;

                // A region with an owner passes ownership to the card before Enter, so the owner
                // events fire first; a region with no owner leaves the card's owner as it was.
                if (this.region.Owner != null)
                {
                    this.Owner = this.region.Owner;
                }

                // A null value passes the equality check and then fails at region.Owner after the
                // card has already left its old region.
                this.region.Enter(this);

                if (OnChangedRegion != null)
                {
                    OnChangedRegion(this, this.region);
                }
            }
        }

        /// <summary>
        /// Gets the previous region of the card
        /// </summary>
        public CardRegion PreviousRegion { get; private set; }

        /// <summary>
        /// Gets or sets the data of this card
        /// </summary>
        /// <value>The data.</value>
        public RegionObjectBase Data { get; private set; }

        /// <summary>
        /// Gets or sets whether the card is facing up.
        /// </summary>
        public bool IsFacingUp
        {
            get
            {
                return isFacingUp;
            }
            set
            {
                ChangeBool(ref isFacingUp, value, OnChangedFacing);
            }
        }

        /// <summary>
        /// Helper function that adjusts a bool and executes the given callback if the bool had changed.
        /// </summary>
        /// <param name="oldValue">the value of the bool to adjust</param>
        /// <param name="newValue">the new value of the bool</param>
        /// <param name="callback">the callback to execute if the bool has changed</param>
        private void ChangeBool(ref bool oldValue, bool newValue, Action<Card> callback)
        {
            if (oldValue == newValue)
            {
                return;
            }

            oldValue = newValue;

            if (callback != null)
            {
                callback(this);
            }
        }

        #endregion

        #region IEquatable[Card] explicit implementation

        public virtual bool Equals(Card other)
        {
            if (other == null)
            {
                return false;
            }

            // Data must not be null on either card, or this throws.
            return this.Data.Id == other.Data.Id;
        }

        #endregion

        #region Object override

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Card);
        }

        public override int GetHashCode()
        {
            // Built from the same Id used in Equals, so equal cards have equal hash codes.
            return this.Data.Id.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("[Card: Id={0}, Region={1}, Owner={2}]", Data.Id, Region, Owner);
        }

        #endregion
    }
}
