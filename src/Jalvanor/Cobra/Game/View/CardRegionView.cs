/*
 * Keeps a Unity object in step with a card region model. Setting Model subscribes to the model's
 * enter, exit, index and sort events. Each handler updates a private list of cards to lay out,
 * applies the region behaviours whose trigger matches the event to the card's view, and requests a
 * layout. Requests are merged into one coroutine that runs the layout behaviour at the end of the
 * frame. Views and size info come from ViewInfoSupplier, which must be set before any event fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.Region;
using JalvaNor.Cobra.Game.View.Region.Layout;
using UnityEngine;

namespace JalvaNor.Cobra.Game.View
{
    public class CardRegionView : MonoBehaviour
    {
        /// <summary>
        /// Lets a listener veto a dropped card; with no subscriber every move is accepted.
        /// </summary>
        public event Func<CardRegion, Card, bool> OnRequestCardEnter;

        private CardRegion model;
        /// <summary>
        /// Cards in the order the layout will place them; it can differ from model.Cards after
        /// sorting, AddToLayout or RemoveFromLayout.
        /// </summary>
        private List<Card> layoutingList = new List<Card>();

        // Layout
        private IEnumerator queuedLayout;

        public ILayoutBehaviour LayoutBehaviour { get; set; }
        public PropertyBasedData LayoutProperties { get; set; }

        public List<RegionBehaviour> BehaviourList { get; set; }

        public CardRegion Model
        {
            get { return model; }
            set
            {
                model = value;

                model.OnCardEnter += EnterRegion;
                model.OnCardExit += ExitRegion;
                model.OnCardIndexChanged += CardIndexChanged;
                model.OnCardsSorted += CardsSorted;

                ResetLayoutingList();
            }
        }

        /// <summary>
        /// Size lives in the BoxCollider2D, so without one the getter reports zero and the setter
        /// does nothing.
        /// </summary>
        public Vector2 Size
        {
            get
            {
                BoxCollider2D collider = GetComponent<BoxCollider2D>();

                if (collider != null)
                {
                    return collider.size;
                }
                else
                {
                    return Vector2.zero;
                }
            }
            set
            {
                BoxCollider2D collider = GetComponent<BoxCollider2D>();

                if (collider != null)
                {
                    collider.size = value;
                }                
            }
        }

        public IViewInfoSupplier ViewInfoSupplier { get; set; }

        public bool CanDropCards { get; set; }

        public bool CanRearrangeCards { get; set; }

        public void TryCardMove(Card c)
        {
            // The card only changes region when the veto passes; otherwise the region it came from
            // is laid out again to pull its view back.
            if (OnRequestCardEnter == null || OnRequestCardEnter(model, c))
            {
                c.Region = model;
            }
            else
            {
                // Snap back
                ViewInfoSupplier.GetView(c.Region).Layout();
            }
        }

        public void EnterRegion(CardRegion region, Card obj)
        {
            // This check keeps a card that was already added through AddToLayout from being listed
            // twice.
            if (!layoutingList.Contains(obj))
            {
                layoutingList.Add (obj);
            }

			CardView view = ViewInfoSupplier.GetView(obj);
			view.transform.SetParent(transform);

			HandleTrigger(view, "CARD_ENTER");
        }

        public void ExitRegion(CardRegion region, Card obj)
        {
            layoutingList.Remove(obj);

			CardView view = ViewInfoSupplier.GetView(obj);
            view.gameObject.SetActive(true);

			HandleTrigger (view, "CARD_EXIT");
        }

        public void CardIndexChanged(CardRegion region, Card obj, int oldIndex, int newIndex)
        {
            // An index change can shift other cards too, so the whole list is rebuilt from the
            // model rather than moving one entry.
            ResetLayoutingList();

			CardView view = ViewInfoSupplier.GetView(obj);

			HandleTrigger (view, "CARD_INDEX_CHANGED");
        }

		private void HandleTrigger(CardView view, string trigger)
		{
			List<RegionBehaviour> behaviours = GetBehaviourListByTrigger(trigger);

			foreach(RegionBehaviour behaviour in behaviours)
			{
				HandleBehaviour(behaviour, view);
			}

			Layout();
		}

		private void HandleBehaviour(RegionBehaviour behaviour, CardView view)
		{
			// Actions not matched here are ignored; SCALE_CARD_TO takes its size from the
			// behaviour's value.
			switch(behaviour.Action)
			{
				case "FACE_UP":
					view.Model.IsFacingUp = true;
					break;
				case "FACE_DOWN":
					view.Model.IsFacingUp = false;
					break;
				case "DISABLE_CARD":
					view.IsEnabled = false;
					break;
				case "ENABLE_CARD":
					view.IsEnabled = true;
					break;
				case "SCALE_CARD_TO":
					view.Scale = (float) behaviour.ValueAsFloat;
					break;
			}
		}
		
		public void CardsSorted(CardRegion region)
		{
			// This sorts the layout list in place, not model.Cards; with no Sort set, only a
			// relayout happens.
			if (this.model.Sort != null)
			{
				this.model.Sort.Sort(this.model.Game, layoutingList);
			}
			
			Layout();
		}

		public List<RegionBehaviour> GetBehaviourListByTrigger(string trigger)
		{
			List<RegionBehaviour> behaviours = new List<RegionBehaviour>();

			foreach(RegionBehaviour behaviour in this.BehaviourList)
			{
				if (behaviour.Trigger == trigger)
				{
					behaviours.Add(behaviour);
				}
			}

			return behaviours;
		}

        public void Layout()
        {
            // Calls made while a layout is pending are merged into it, so several events in one
            // frame cause one layout.
            if (queuedLayout != null)
            {
                // Leave the queued layout the ball
                return;
            }

            queuedLayout = QueuedLayout();
            CoroutineManager.StartCoroutine(queuedLayout);
        }

        private IEnumerator QueuedLayout()
        {
            // Waiting for the end of the frame lets every change made in this frame land before
            // positions are computed.
            yield return new WaitForEndOfFrame();

            if (LayoutBehaviour == null)
            {
                // The field is cleared on both exit paths so the next Layout call can queue again.
                queuedLayout = null;
                yield break;
            }

			LayoutBehaviour.Layout(this, layoutingList, LayoutProperties, ViewInfoSupplier.SizeInfo);

            queuedLayout = null;
        }

        public CardView GetView(Card card)
        {
            return ViewInfoSupplier.GetView(card);
        }
        
        /// <summary>
        /// Example: with the region at z 5, index 0 gets 4.99 and index 2 gets 4.97, so each later
        /// card sits 0.01 lower.
        /// </summary>
        public float GetZPosForCardIndex(int i)
        {
            // In a layered structure, the first card should be in the back, at the highest Z position
            return (transform.position.z) - 0.01f * (i+1);
        }

        public void ResetLayoutingList()
        {
            layoutingList.Clear();
            layoutingList.AddRange(model.Cards);
        }

        public void AddToLayout(Card c)
        {
            layoutingList.Add(c);
        }

        public void RemoveFromLayout(Card c)
        {
            layoutingList.Remove(c);
        }
    }
}
