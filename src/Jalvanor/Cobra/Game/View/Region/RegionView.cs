/*
 * Keeps the ordered list of objects placed in one rectangular region and decides how they are
 * sorted, shuffled and positioned. SetManager and then SetData must run before any sorting or
 * layout, because SetData gets the sort from the manager and the layout from the region data, with
 * NoSort and FreeLayout as fallbacks. Objects join through EnterRegion, which applies the region's
 * CARD_ENTER actions, and leave through LeaveRegion; both notify subscribers. Every shuffle and
 * SortAndLayout ends by passing the list to the layout behaviour, while the two corners drive the
 * bounds checks and the background and collider size.
 */
using System;
using System.Collections.Generic;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.Region;
using JalvaNor.Cobra.Game.View.Region.Layout;
using JalvaNor.Cobra.Game.View.Region.Sort;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;

namespace JalvaNor.Cobra.Game.View.Region {

	public class RegionView : MonoBehaviour, IRegion, ICardManageable {

		private CardGameManager cgManager;
		private RegionBase data;
		private CobraPlayer player;
		private Team team;

		/// <summary>
		/// World-space corners: TopLeft holds the smallest x and largest y, BottomRight the largest
		/// x and smallest y, which is what OutOfBounds and GetBorderPos expect.
		/// </summary>
		private Vector3 topLeft, bottomRight;

		private Camera currentCamera;
		private ILayoutBehaviour layout;
		private PropertyBasedData layoutProperties;
		private ISortBehaviour sort;

		/// <summary>
		/// The current order of objects; the split shuffles swap in a new list instance, so a
		/// reference taken from GetRegionObjectList can go stale across a shuffle.
		/// </summary>
		private List<IRegionObject> regionObjectList;

		event OnEnterRegion onRegionEnter;
		event OnLeaveRegion onRegionLeave;

		[SerializeField]
		private GameObject background;

		public Vector3 Position {
			get {
				return transform.position;
			}
			set {
				transform.position = value;
			}
		}

		public Vector3 TopLeft {
			get { return topLeft; }
			set {
				topLeft = value;
				UpdateComponentsSize ();
			}
		}

		public Vector3 BottomRight {
			get { return bottomRight; }
			set {
				bottomRight = value;
				UpdateComponentsSize ();
			}
		}

		public ILayoutBehaviour LayoutBehavior { get { return layout; } }

		public ISortBehaviour SortBehavior { get { return sort; } }

		public void SetManager (CardGameManager manager) {
			cgManager = manager;
		}

		public void __SetRegionObjectList (List<IRegionObject> regionObjectList) {
			this.regionObjectList = regionObjectList;
		}

		public List<IRegionObject> GetRegionObjectList () {
			return regionObjectList;
		}

		/// <summary>
		/// Only swaps the layout behaviour; unlike SetSort it does not lay out again, so call
		/// Layout or SortAndLayout for the change to show.
		/// </summary>
		public void SetLayout (string type) {
			DetermineLayoutBehaviour (type);
		}

		public void SetSort (string type) {
			DetermineSortBehaviour (type);
			SortAndLayout ();
		}

		private void Awake () {
			currentCamera = Camera.main;
			regionObjectList = new List<IRegionObject> ();
		}

		/// <summary>
		/// Needs cgManager set; when the manager returns null for the type, NoSort is used, so sort
		/// is never null afterward.
		/// </summary>
		private void DetermineSortBehaviour (string type) {

			sort = cgManager.GetSort (type);

			if (sort == null) {
				sort = new NoSort ();
			}
		}

		/// <summary>
		/// Looks the type up in the region data, then asks the manager for the behaviour named by
		/// that data's Type; if either step finds nothing, FreeLayout is used, and when no layout
		/// data is found layoutProperties keeps its previous value.
		/// </summary>
		private void DetermineLayoutBehaviour (string type) {
			LayoutBehaviour layoutData = data.GetLayout (type);

			if (layoutData != null) {
				layoutProperties = layoutData.Properties;
				layout = cgManager.GetLayout (layoutData.Type);
			} else {
				layout = null;
			}

			if (layout == null) {
				layout = new FreeLayout ();
			}
		}

		/// <summary>
		/// Duplicates are ignored; a new object is appended, each CARD_ENTER behaviour is applied
		/// in list order with unrecognised actions skipped, and subscribers are told last. Nothing
		/// is re-sorted or laid out here.
		/// </summary>
		public void EnterRegion (IRegionObject obj) {
			if (!regionObjectList.Contains (obj)) {
				regionObjectList.Add (obj);

				// Gets behaviours for this region of event type "CARD_ENTER"
				List<RegionBehaviour> regionBehaviourList = data.GetBehaviourListByTrigger ("CARD_ENTER");
				if (regionBehaviourList.Count > 0) {
					foreach (RegionBehaviour regionBehaviour in regionBehaviourList) {
						if (regionBehaviour.Action == "FACE_UP") {
							obj.FaceUp ();
						} else if (regionBehaviour.Action == "FACE_DOWN") {
							obj.FaceDown ();
						} else if (regionBehaviour.Action == "DISABLE_CARD") {
							obj.Disable ();
						} else if (regionBehaviour.Action == "ENABLE_CARD") {
							obj.Enable ();
						} else if (regionBehaviour.Action == "SET_CARD_ROTATABLE") {
							obj.SetRotatable (regionBehaviour.ValueAsBool);
						} else if (regionBehaviour.Action == "SCALE_CARD_TO") {
							obj.SetScale (regionBehaviour.ValueAsFloat);
						}
            
					}
				}

				// notifies observers
				if (onRegionEnter != null) {
					onRegionEnter (this, obj);
				}
			}
		}

		/// <summary>
		/// Makes the game object active again but keeps it alive, unlike Remove, which destroys it
		/// and raises no leave event.
		/// </summary>
		public void LeaveRegion (IRegionObject obj) {
			if (regionObjectList.Contains (obj)) {
				regionObjectList.Remove (obj);
				obj.GetGameObject ().SetActive (true);

				// notifies observers
				if (onRegionLeave != null) {
					onRegionLeave (this, obj);
				}
			}
		}

		public void Remove (IRegionObject obj) {
			if (regionObjectList.Contains (obj)) {
				regionObjectList.Remove (obj);
				UnityEngine.Object.Destroy (obj.GetGameObject ());
			}
		}

		/// <summary>
		/// Comparisons are strict, so a point on an edge counts as inside; with TopLeft (-2,3) and
		/// BottomRight (2,-3), x = 2 is inside and x = 2.1 is out. Only x and y are checked.
		/// </summary>
		public bool OutOfBounds (Vector3 position) {

			if (position.y > TopLeft.y) {
				return true;
			} else if (position.x < TopLeft.x) {
				return true;
			} else if (position.x > BottomRight.x) {
				return true;
			} else if (position.y < BottomRight.y) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Pulls each axis lying outside back inside by padding and leaves the rest and z alone;
		/// with the corners above and padding 0.5, (5,4) becomes (1.5,2.5).
		/// </summary>
		public Vector3 GetBorderPos (Vector3 position, float padding) {
			if (position.y > TopLeft.y) {
				position.y = TopLeft.y - padding;
			}
			if (position.x < TopLeft.x) {
				position.x = TopLeft.x + padding;
			}
			if (position.x > BottomRight.x) {
				position.x = BottomRight.x - padding;
			}
			if (position.y < BottomRight.y) {
				position.y = BottomRight.y + padding;
			}

			return position;
		}

		public void Shuffle (ShuffleType type) {
			if (ShuffleType.SPLIT_SHUFFLE.Equals (type)) {
				int count = 0;
				int total = regionObjectList.Count;
				List<IRegionObject> tempCardList = regionObjectList;

				// Splits the card pile into two and then adds them together at most 5 times
				int splitTimes = UnityEngine.Random.Range (3, 6);
				// Each pass moves the tail from pos in front of the head, a rotation: cutting
				// [A,B,C,D,E] at 2 gives [C,D,E,A,B]. Rotations add up to a rotation, so the
				// cyclic order of the pile is kept; an empty list stays empty because Range(0, 0)
				// returns 0.
				while (count < splitTimes) {
					int pos = UnityEngine.Random.Range (0, tempCardList.Count);
					List<IRegionObject> leftTempList = tempCardList.GetRange (pos, tempCardList.Count - pos);
					leftTempList.AddRange (tempCardList.GetRange (0, pos));

					tempCardList = leftTempList;
					count++;
				}
				regionObjectList = tempCardList.GetRange (0, total);
			} else if (ShuffleType.SPLIT.Equals (type)) {
				int min = 4;
				int count = regionObjectList.Count;
				// With 20 cards the cut falls at 4 to 15, so each part keeps at least four cards;
				// below 8 cards the cut falls at the middle.
				int pos = UnityEngine.Random.Range (Mathf.Min (min, count / 2), Mathf.Max (count - min, count / 2));
				List<IRegionObject> newPilo = regionObjectList.GetRange (pos, count - pos);
				newPilo.AddRange (regionObjectList.GetRange (0, pos));

				regionObjectList = newPilo;
			} else if (ShuffleType.NO_SHUFFLE.Equals (type)) {
				// Nothing to do, just move on
			} else {
	
				GeneralUtil.Shuffle (regionObjectList);
			}
			Shuffle (regionObjectList);
		}

		public void Shuffle (List<IRegionObject> objList) {
			regionObjectList = objList;
			Layout ();
		}

		public void Layout () {
			layout.Layout (cgManager, regionObjectList, this, layoutProperties);
		}

		/// <summary>
		/// Stops each object's running iTween move, then sorts the list in place and lays it out in
		/// the new order.
		/// </summary>
		public void SortAndLayout () {

			foreach (IRegionObject obj in regionObjectList) {
				obj.StopiTweenMoveTo ();
			}

			sort.Sort (cgManager, regionObjectList);

			Layout ();
		}

		public void SubscribeRegionEnter (OnEnterRegion func) {
			onRegionEnter += func;
		}

		public void SubscribeRegionLeave (OnLeaveRegion func) {
			onRegionLeave += func;
		}

		public void UnsubscribeRegionEnter (OnEnterRegion func) {
			onRegionEnter -= func;
		}

		public void UnsubscribeRegionLeave (OnLeaveRegion func) {
			onRegionLeave -= func;
		}

		/// <summary>
		/// Order matters: data is stored first because DetermineLayoutBehaviour reads it, and
		/// SetManager must already have run because DetermineSortBehaviour asks the manager.
		/// </summary>
		public void SetData (RegionBase data) {
			this.data = data;

			SortBehaviour sortData = data.GetDefaultSort ();
			if (sortData != null) {
				DetermineSortBehaviour (sortData.Type);
			} else {
				DetermineSortBehaviour (null);
			}

			LayoutBehaviour layoutData = data.GetDefaultLayout ();
			if (layoutData != null) {
				DetermineLayoutBehaviour (layoutData.Type);
			} else {
				DetermineLayoutBehaviour (null);
			}

		}

		public RegionBase GetData () {
			return data;
		}

		public void SetPlayer (CobraPlayer player) {
			this.player = player;
		}

		public CobraPlayer GetPlayer () {
			return player;
		}

		public void SetTeam (Team team) {
			this.team = team;
		}

		public Team GetTeam () {
			return team;
		}

		private Vector3 ViewToWorldPos (Vector2 screenPos) {
			Vector3 newPos = screenPos;
			newPos.z = 10f;
			return currentCamera.ViewportToWorldPoint (newPos);
		}

		private void UpdateComponentsSize () {
			if (background != null) {
				// Since game manager will only selected region whose mouse is hover over it.
				// We still need to use the original size of the background. The only difference
				// is that we could have a softer edge when the card is in the region edge
				Vector3 spanSize = BottomRight - TopLeft;
				// Absolute values keep the background scale positive; with TopLeft (-2,3,0) and
				// BottomRight (2,-3,0) the span (4,-6,0) becomes (4,6,0).
				if (spanSize.x < 0f || spanSize.y < 0f || spanSize.z < 0f) {
					spanSize = new Vector3 (Mathf.Abs (spanSize.x), Mathf.Abs (spanSize.y), Mathf.Abs (spanSize.z));
				}
				background.transform.localScale = spanSize;
			}

			BoxCollider boxCollider = GetComponent<BoxCollider> ();
			if (boxCollider != null) {
				boxCollider.size = BottomRight - TopLeft;
			}
		}

		/// <summary>
		/// Unity calls this when a press and release both land on this object's collider; the click
		/// goes to the manager.
		/// </summary>
		void OnMouseUpAsButton () {
			cgManager.HandleRegionClick (this);
		}
	}

}
