/*
 * Wraps a ClassicCard in a Unity component that implements the region-object, card-manager and
 * card-input interfaces, so card data can be built from a rank, an internal value and a suit. Both
 * constructors leave a card in the protected data field, and the setters rewrite single properties
 * on that same instance. GetData hands the instance back as a RegionObjectBase, and ToString reads
 * its values back for logging. Every value is stored as text: the suit enum maps to a lower-case
 * name, and integers become decimal strings by concatenation with string.Empty.
 */
using System;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Rummy
{
    public class TestIRegionObject : MonoBehaviour, IRegionObject, ICardManageable, ICardInput
    {
        /// <summary>
        /// The one card model behind every setter, GetData and ToString. SetData replaces it as a
        /// whole, so values written before a SetData call are lost unless they were already on the
        /// new card.
        /// </summary>
        protected ClassicCard data;
        public event OnTextureLoadedHandler OnTextureLoaded;

        /// <summary>
        /// Starts with an empty ClassicCard so the setters have a card to write into straight away.
        /// </summary>
        public TestIRegionObject()
        {
            data = new ClassicCard();
        }

        /// <summary>
        /// Fills a local ClassicCard and only then installs it through SetData. For example, rank
        /// 12, internal value 3 and SUIT.HEARTS store the properties "hearts", "12" and "3".
        /// </summary>
        public TestIRegionObject(int rank, int internalvalue, SUIT suit)
        {
            ClassicCard data = new ClassicCard();
            // Stays empty for any SUIT value outside the four cases below, so such a suit is
            // stored as an empty string.
            string strSuit = string.Empty;
            switch (suit)
            {
                case SUIT.CLUBS: strSuit ="clubs";
                    break;
                case SUIT.DIAMONDS:
                    strSuit = "diamonds";
                    break;
                case SUIT.HEARTS:
                    strSuit = "hearts";
                    break;
                case SUIT.SPADES:
                    strSuit = "spades";
                    break;
            }
            data.SetProperty("suit",strSuit);
            // Concatenating with string.Empty turns the integer into its decimal text, so 7
            // becomes "7" and -1 becomes "-1".
            data.SetProperty("rank", rank + string.Empty);
            data.SetProperty("internal_value", internalvalue + string.Empty);
           
            // The local card shadows the field, so the field changes only here, through the same
            // cast that SetData applies to any caller.
            SetData(data);
           
        }

        /// <summary>
        /// Overwrites only the internal_value property of the current card; rank and suit keep
        /// their earlier values.
        /// </summary>
        public void SetInternalValue(int value)
        {
            data.SetProperty("internal_value", value+string.Empty);

           
        }

        public void SetSuit(SUIT suit)
        {
            // As in the constructor, a suit outside the four handled values leaves this empty and
            // clears the stored suit.
            string strSuit = string.Empty;

            switch (suit)
            {
                    case SUIT.CLUBS: strSuit = "clubs";
                    break;
                    case SUIT.DIAMONDS: strSuit = "diamonds";
                    break;
                    case SUIT.HEARTS: strSuit = "hearts";
                    break;
                    case SUIT.SPADES: strSuit = "spades";
                    break;
            }
            // Uses the same lower-case names as the constructor, so both paths give the card
            // identical suit text.
            data.SetProperty("suit", strSuit);

            
        }

        public void SetRank(int rank)
        {
            data.SetProperty("rank", rank + string.Empty);
        }

        public void SetManager(CardGameManager manager)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The cast throws InvalidCastException for any RegionObjectBase that is not a ClassicCard,
        /// and the field keeps its previous card in that case. A null argument passes the cast and
        /// is stored.
        /// </summary>
        public void SetData(RegionObjectBase data)
        {
            this.data = (ClassicCard) data;
           
        }

        /// <summary>
        /// Returns the field's reference itself, so a caller that changes the returned object
        /// changes this component's card.
        /// </summary>
        public RegionObjectBase GetData()
        {
            return data;
        }

        public void Enable()
        {
            throw new NotImplementedException();
        }

        public void Disable()
        {
            throw new NotImplementedException();
        }

        public bool IsEnabled()
        {
            throw new NotImplementedException();
        }

        public void StopMovement()
        {
            throw new NotImplementedException();
        }

        public Bounds GetBounds()
        {
            throw new NotImplementedException();
        }

        public void SetZpos(float pos)
        {
            throw new NotImplementedException();
        }

        public float GetZpos()
        {
            throw new NotImplementedException();
        }

        public void IncrementZpos(float offset)
        {
            throw new NotImplementedException();
        }

        public float GetCardZPosForIndex(int index)
        {
            throw new NotImplementedException();
        }

        public float GetCardZPosForIndex(IRegionObject obj, int index)
        {
            throw new NotImplementedException();
        }

        public void SetQueuedPosition(Vector3 position)
        {
            throw new NotImplementedException();
        }

        public void SetQueuedRotation(Vector3 rotation)
        {
            throw new NotImplementedException();
        }

        public bool HasQueuedLayout()
        {
            throw new NotImplementedException();
        }

        public void ResetQueuedLayout()
        {
            throw new NotImplementedException();
        }

        public Vector3 GetQueuedPosition()
        {
            throw new NotImplementedException();
        }

        public Vector3 GetQueuedRotation()
        {
            throw new NotImplementedException();
        }

        public void SetBaseScale(float baseScale)
        {
            throw new NotImplementedException();
        }

        public Vector3 GetPos()
        {
            throw new NotImplementedException();
        }

        public void SetPos(Vector3 pos)
        {
            throw new NotImplementedException();
        }

        public Vector3 GetRot()
        {
            throw new NotImplementedException();
        }

        public void SetScale(float scale)
        {
            throw new NotImplementedException();
        }

        public void Drop()
        {
            throw new NotImplementedException();
        }

        public void Place(Vector3 pos, Vector3 rot)
        {
            throw new NotImplementedException();
        }

        public void StopiTweenMoveTo()
        {
            throw new NotImplementedException();
        }

        public void Rotate()
        {
            throw new NotImplementedException();
        }

        public void Rotate(bool dispatchMultiplayerEvent)
        {
            throw new NotImplementedException();
        }

        public void SetRotatable(bool rotatable)
        {
            throw new NotImplementedException();
        }

        public void FaceUp()
        {
            throw new NotImplementedException();
        }

        public void FaceDown()
        {
            throw new NotImplementedException();
        }

        public bool IsFaceUp()
        {
            throw new NotImplementedException();
        }

        public void StartTouch(int fingerID, Transform obj, bool secondary = false)
        {
            throw new NotImplementedException();
        }

        public void EndTouch(int fingerID, Transform obj)
        {
            throw new NotImplementedException();
        }

        public void CancelTouch(int fingerId, Transform obj)
        {
            throw new NotImplementedException();
        }

        public void SetCurrentRegion(IRegion region)
        {
            throw new NotImplementedException();
        }

        public IRegion GetCurrentRegion()
        {
            throw new NotImplementedException();
        }

        public IRegion GetPreviousRegion()
        {
            throw new NotImplementedException();
        }

        public void SetOwner(CobraPlayer owner)
        {
            throw new NotImplementedException();
        }

        public CobraPlayer GetOwner()
        {
            throw new NotImplementedException();
        }

        public void SetFrontColor(Color c)
        {
            throw new NotImplementedException();
        }

        public GameObject GetGameObject()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Joins the card's Rank, InternalValue and SuitString with fixed labels, giving one line
        /// of text for debug output.
        /// </summary>
        public override string ToString()
        {
            return "rank: " + data.Rank + " , internalvalue: " + data.InternalValue + " , suit: " + data.SuitString;
        }
    }
}
