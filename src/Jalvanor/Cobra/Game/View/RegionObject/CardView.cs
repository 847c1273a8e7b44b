/*
 * A Unity component for one card that can be dragged by touches, flung, dropped into regions,
 * stacked in depth and flipped face up or down. StartTouch records each touch's follow transform
 * and grab offset, then Update calls Follow every frame, which pulls the Rigidbody2D toward the
 * touch points, and calls Drop to re-sort depth while the card is held. On release, EndTouch
 * either starts the AddForce coroutine for a swipe or calls RepositionInRegion, which picks the
 * region under the card and either asks the manager's service to move it or sets the region and
 * lays it out locally. Depth is shared with the region's other cards through SetCardZPos and
 * ResetZrange. SetManager and SetData must run before touches arrive, because most methods read
 * cgManager, data, front and back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model.Region;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.Region.Layout;
using JalvaNor.Cobra.Core.Model;
using UnityEngine;
using JalvaNor.Cobra.Core.Manager;

namespace JalvaNor.Cobra.Game.View.RegionObject
{
	/// <summary>
	/// The Rigidbody2D is what Follow and AddForce push around, and the BoxCollider2D, sized in
	/// SetData from the back sprite, is used by CheckCardOverLap and the overlap circle queries.
	/// </summary>
	[RequireComponent(typeof (Rigidbody2D))]
	[RequireComponent(typeof (BoxCollider2D))]
	public class CardView : MonoBehaviour, IRegionObject, ICardManageable, ICardInput
	{
		//memorize current and previous regions
		private IRegion 			currentRegion;
		/// <summary>
		/// Set by SetCurrentRegion to the region being replaced, just before currentRegion changes.
		/// </summary>
		private IRegion 			previousRegion;
		private CobraPlayer 		owner;
		protected RegionObjectBase 	data;
		
		[HideInInspector]
		public  bool 	isTouched;
		
		/// <summary>
		/// Time.time at StartTouch; EndTouch counts a release within flipTime of this, and within
		/// 0.01 units of checkPos, as a tap.
		/// </summary>
		private float 	flipTimer;
		/// <summary>
		/// Position at touch start with z zeroed, so depth changes made while held do not count as
		/// movement in StillAroundStartPosition.
		/// </summary>
		private Vector3 checkPos;
		/// <summary>
		/// When non-null and the current region cannot rearrange cards, RepositionInRegion restores
		/// this depth and clears it.
		/// </summary>
		private float? 	previousZPosition;
		
		private bool 	isFloating;		// whether the card is currently floating (in the air)
		private bool 	isAnchored;		// whether the card is currently dragged or animated
		private bool 	incoming;		// whether the card is currently in animation entering a region 
		protected bool 	isFacingUp;		// whether the card is facing up
		private bool 	stopMovement;	// set to true to stop card animation
		private bool 	isRotating;		// whether the card is currently in rotation
		private bool 	isSecondary;	// whether this card is the result of a multiple touch
	
		/// <summary>
		/// Set by SetQueuedPosition or SetQueuedRotation and cleared only by ResetQueuedLayout;
		/// HasQueuedLayout also reports true when the card has drifted from the queued values.
		/// </summary>
		private bool 	hasQueuedLayout;
		/// <summary>
		/// Also the target of the Place tween; StopiTweenMoveTo measures the remaining distance
		/// against it.
		/// </summary>
		private Vector3 	queuedPosition;
		private Vector3 	queuedRotation;
		
		protected GameObject front;		// front gameObject
		protected GameObject back;		// back gameObject
		
		private float 	baseScale;
		/// <summary>
		/// Set through SetBaseScale and multiplied into every scale that SetScale and ResetScale
		/// apply.
		/// </summary>
		private float 	originalScale = 1;
		/// <summary>
		/// Cards dragged along with this one: Follow pushes them with the same force, and EndTouch
		/// or CancelTouch passes the release on to each of them.
		/// </summary>
		private List<IRegionObject> linkedCardList;
		/// <summary>
		/// Spring strength in Follow: force equals followForce times the finger's distance beyond
		/// deadZone.
		/// </summary>
		private float 	followForce = 35.0f;
		private float 	deadZone = 0.01f;
		/// <summary>
		/// Release distance between finger and grab point above which EndTouch treats the release
		/// as a swipe instead of a drop.
		/// </summary>
		private float 	maxForceForSwipe = 0.1f;
		/// <summary>
		/// Converts release distance into the coroutine's starting force: a distance of 0.2 gives
		/// 0.2 * 50 = 10.
		/// </summary>
		private float 	swipeForceMultiplier = 50.0f;
		/// <summary>
		/// Keyed by finger id; each entry holds the transform being followed and the grab offset in
		/// card-local space.
		/// </summary>
		private Dictionary<int, TouchInfo> touches;

		public bool 	rotateOnTap = true;
		public float 	elasticity = 1.0f;
		public float 	damping = 1.0f;
		/// <summary>
		/// Tap window in seconds used by EndTouch to tell a tap (rotate and click) from a drag.
		/// </summary>
		public float 	flipTime = 0.1f;
		public float 	floatTime = 1.0f;
		public float 	groupFloatTime = 2.0f;
		
		/// <summary>
		/// A disabled card refuses StartTouch, and if it is already held Update asks the manager to
		/// cancel the touch.
		/// </summary>
		private bool 	isEnabled = true;
		
		/// <summary>
		/// When false Rotate does nothing; FaceUp and FaceDown lift this for their own call only.
		/// </summary>
		private bool 	rotatable = true;

		protected CardGameManager cgManager;
		protected string id;

		public void SetBaseScale(float baseScale)
		{
			this.originalScale = baseScale;
		}

		private void InternalDebug(string msg) {
		}

		/// <summary>
		/// Creates the touch and linked-card collections; Update checks touches for null so frames
		/// before Start do nothing.
		/// </summary>
		protected virtual void Start()
		{
			linkedCardList = new List<IRegionObject>();
			touches = new Dictionary<int, TouchInfo>();
		}

		protected virtual void OnDestroy()
		{
		}

		/// <summary>
		/// Runs the follow physics while any finger holds the card, re-sorts depth every frame
		/// while it is anchored, and clears the incoming flag once a card pushed back from a border
		/// is inside its region.
		/// </summary>
		private void Update()
		{

			if (touches != null && touches.Count > 0)
			{
				if (!isEnabled) 
				{
					// The card was disabled while being held, so the manager is asked to end the
					// hold; Follow still runs for this frame.
					cgManager.CancelTouchOnHoldingCard(this);
				}
				Follow();
				
			}

			if (isAnchored && !incoming && !isFloating)
			{
				// Drop runs every frame while held, so the card keeps jumping just in front of
				// whatever it currently overlaps.
				Drop();
			}
		
			// Set by RepositionInRegion when it clamps an out-of-bounds card to the border; until
			// the card is back inside, Drop is suppressed.
			if(isAnchored && incoming && !currentRegion.OutOfBounds(this.transform.position)){
				incoming = false;
			}
		}

		/// <summary>
		/// Drops entries whose follow transform has been destroyed, since Follow stops at the first
		/// such entry; keys are gathered first because a Dictionary cannot be modified while it is
		/// enumerated.
		/// </summary>
		private void RemoveUnnecessaryTouches()
		{
			List<int> touchesToRemove = new List<int>();

			foreach (KeyValuePair<int, TouchInfo> otherTouch in touches)
			{
				if (otherTouch.Value.followObj == null)
				{
					touchesToRemove.Add(otherTouch.Key);
				}
			}

			foreach (int key in touchesToRemove)
			{
				touches.Remove(key);
			}
		}

		/// <summary>
		/// Begins a hold by finger id. It does nothing when the card is disabled or its region does
		/// not allow taking cards, and otherwise halts any tween and any running fling before
		/// registering the touch.
		/// </summary>
		public void StartTouch(int id, Transform obj, bool secondary = false)
		{
			if (!isEnabled || !currentRegion.GetData().CanTakeCards)
			{
				return;
			}
			
			InternalDebug("StartTouch: "+ data.Id + " ----------------------------- START" );
			
			cgManager.HandleCardStartTouch(this);
			isSecondary = secondary;

			iTween.Stop(gameObject, "MoveTo");
			RemoveUnnecessaryTouches();


			// Makes a running AddForce coroutine stop at its next step, so a thrown card can be
			// caught mid-flight.
			stopMovement = true;

			// cancel the card's current velocity
			GetComponent<Rigidbody2D>().velocity = Vector2.zero;
			
			checkPos = this.transform.position;
			checkPos.z = 0;
			
			if(!isSecondary)
			{
				// The grab offset is stored in the card's local space so the grab point turns with
				// the card; Follow and EndTouch convert it back with TransformDirection.
				Vector2 followOffsetWorldPos = (Vector2) (obj.position - this.transform.position);
				var followOffset = (Vector2) this.transform.InverseTransformDirection(followOffsetWorldPos);
				
				var info = new TouchInfo();
				info.followObj = obj;
				info.followOffset = followOffset;
				
				// Dictionary.Add throws if this finger id is already registered.
				touches.Add(id, info);
				
				// A second finger halves angular drag so two-finger twisting turns the card more
				// easily; EndTouch doubles it again when one finger lifts.
				if (touches.Count == 2)
					GetComponent<Rigidbody2D>().angularDrag = GetComponent<Rigidbody2D>().angularDrag / (2);

				cgManager.HandleCardHandlingSound(CardHandlingSoundType.TAKE_CARD);
			}
			
			// A secondary touch adds no entry, so this card does not follow any finger itself, yet
			// it is still marked touched and anchored.
			isTouched = true;
			isAnchored = true;
			flipTimer = Time.time;
		}

		/// <summary>
		/// True when the card's x/y position is within the given distance of checkPos.
		/// </summary>
		private bool StillAroundStartPosition(float offset)
		{
			Vector3 v = this.transform.position;
			v.z = 0;
			return (checkPos - v).magnitude < offset;
		}

		/// <summary>
		/// Ends one finger's hold. The manager is notified even when the card is not anchored; an
		/// unknown finger id changes nothing else.
		/// </summary>
		public void EndTouch(int id, Transform obj)
		{
			InternalDebug("EndTouch: "+ data.Id + " ----------------------------- END" );
			
			cgManager.HandleCardStopTouch(this);
			if (!isAnchored)
			{
				return;
			}
			
			TouchInfo info;
			touches.TryGetValue(id, out info);

			if (info != null)
			{
				touches.Remove(id);
				if (touches.Count <= 0)
				{
					isAnchored = false;
					
					//check trigger on card click
					List<RegionBehaviour> behaviorsList = currentRegion.GetData().GetBehaviourListByTrigger("CARD_CLICK");
					// Rotation on tap is driven by the region's CARD_CLICK behaviours, so a region
					// without a ROTATE behaviour never flips cards on tap.
					if(behaviorsList.Count > 0)
					{
						foreach(RegionBehaviour behavior in behaviorsList)
						{
							if (behavior.Action == "ROTATE" && rotateOnTap && Time.time - flipTimer < flipTime && StillAroundStartPosition(0.01f))
								Rotate(true);
						}
					}

					if (Time.time - flipTimer < flipTime && StillAroundStartPosition(0.01f))
						cgManager.HandleCardClick(this);
					
					Vector3 origPoint = transform.position;
					origPoint.z = 0;
					
					Vector3 followOffsetWorldPos = info.followOffset;
					Vector3 offsetOrigPoint = origPoint + transform.TransformDirection(followOffsetWorldPos);

					// Gap between the finger and the grab point at release: a gap of 0.3 exceeds
					// 0.1 and starts a fling with force 15, while a gap of 0.05 just repositions
					// the card.
					Vector3 diff = info.followObj.position - offsetOrigPoint;

					bool addSwipeForce = diff.magnitude > maxForceForSwipe;
					float swipeForce = diff.magnitude * swipeForceMultiplier;
					if (addSwipeForce)
					{
						StartCoroutine(AddForce(swipeForce, 1.5f, info.followOffset));
						cgManager.HandleCardHandlingSound(CardHandlingSoundType.SHOVE_CARD);
					}
					else
					{
						RepositionInRegion();
					}

					isSecondary = false;
					// Linked cards receive the same swipe decision, force and grab offset before
					// the list is cleared.
					foreach (CardView obj2 in linkedCardList)
					{
						obj2.EndTouchForSecondary(addSwipeForce, swipeForce, info.followOffset);
					}
					linkedCardList.Clear();
					
					isAnchored = false;
					isSecondary = false;
					isTouched = false;
					isFloating = false;
				}
				else if (touches.Count == 1)
				{
					// Back to one finger, so the halving done in StartTouch for the second finger
					// is undone.
					GetComponent<Rigidbody2D>().angularDrag = GetComponent<Rigidbody2D>().angularDrag * 2;
				}
			}
		}

		/// <summary>
		/// Like EndTouch but with no tap, click or swipe handling: the card is put back into its
		/// current region without a multiplayer event.
		/// </summary>
		public void CancelTouch(int fingerId, Transform obj)
		{
			cgManager.HandleCardStopTouch(this);
			if (!isAnchored)
			{
				return;
			}
			
			TouchInfo info;
			touches.TryGetValue(fingerId, out info);
			
			if (info != null)
			{
				touches.Remove(fingerId);

				if (touches.Count <= 0)
				{
					isTouched = false;
					isFloating = false;
					isAnchored = false;
					isSecondary = false;

					RepositionInRegion(currentRegion,false);

					foreach (CardView obj2 in linkedCardList)
					{
						obj2.CancelTouchForSecondary();
					}
				}
			}
		}

		/// <summary>
		/// Called on linked cards when the main card's touch is cancelled; it resets the hold flags
		/// unconditionally and repositions locally without dispatching.
		/// </summary>
		public void CancelTouchForSecondary()
		{
			cgManager.HandleCardStopTouch(this);
			isTouched = false;
			isFloating = false;
			isAnchored = false;
			isSecondary = false;
			RepositionInRegion(currentRegion,false);
		}

		/// <summary>
		/// Called on linked cards when the main card is released; it repeats the main card's fling
		/// or reposition using the values passed in.
		/// </summary>
		public void EndTouchForSecondary(bool addSwipeForce, float force, Vector2 offset)
		{
			cgManager.HandleCardStopTouch(this);
			if (!isAnchored)
			{
				return;
			}

			isAnchored = false;
			isSecondary = false;
			isTouched = false;
			isFloating = false;
			if (addSwipeForce)
			{
				StartCoroutine(AddForce(force, 1.5f, offset));
			}
			else
			{
				RepositionInRegion();
			}
			linkedCardList.Clear();
		}

		/// <summary>
		/// Fling coroutine: each frame it pushes along the current velocity direction with a force
		/// reduced by decay, so 15 with decay 1.5 lasts about 11 frames. A zero velocity gives no
		/// push. The region under the card is tracked every frame, and a new touch ends the loop
		/// early through stopMovement.
		/// </summary>
		private IEnumerator AddForce(float startForce, float decay, Vector2 offset)
		{
			stopMovement = false;

			//check destination
			var testRegion = this.currentRegion;
			
			for (var force = startForce; force >= 0; force -= decay)
			{
				Vector3 forcePos = this.transform.position + this.transform.TransformDirection(offset);
				GetComponent<Rigidbody2D>().AddForceAtPosition(GetComponent<Rigidbody2D>().velocity.normalized * force, forcePos);
	
				testRegion = GetRegionWhereTheCardIs(testRegion);
			
				if (stopMovement)
				{
					break;
				}
				yield return null;
			}
			
			// If the card was not grabbed again, it settles in the region it landed in when that
			// region accepts drops or is its own region; otherwise it returns to its current
			// region.
			if (!isTouched && !isAnchored && (testRegion.GetData().CanDropCards || testRegion.GetData().Id == currentRegion.GetData().Id))
			{
				RepositionInRegion(testRegion);
			}
			else if (!isTouched && !isAnchored && !testRegion.GetData().CanDropCards && testRegion.GetData().Id != currentRegion.GetData().Id)
			{
				RepositionInRegion(currentRegion);
			}
			
			// Marks the fling as finished so later checks see no motion in progress.
			stopMovement = true;		
		}

		public void Enable()
		{
			isEnabled = true;
		}

		public void Disable()
		{
			isEnabled = false;
		}

		public bool IsEnabled()
		{
			return isEnabled;
		}

		public void StopMovement()
		{
			stopMovement = true;
		}

		private void RepositionInRegion()
		{
			RepositionInRegion(null);
		}

		private void RepositionInRegion(IRegion region)
		{
			RepositionInRegion(region, true);
		}

		/// <summary>
		/// Chooses the target region (the one under the card when none is given), clamps the card
		/// back inside it if it lies outside, then either sends a move request through the
		/// manager's service or sets the region locally and lays out the old and new regions.
		/// </summary>
		private void RepositionInRegion(IRegion region, bool dispatchMultiplayerEvent)
		{	
			// fallback to get region where the card is
			if (region == null)
			{
				region = GetRegionWhereTheCardIs();
			}

			//reset old z pos for fixed regions to keep card's deck sorting (of cards in fixed regions)

			if (!currentRegion.GetData().CanRearrangeCards)
			{
				if (previousZPosition != null)
				{
					SetZpos((float)previousZPosition);
					previousZPosition = null;
				}
			}

			//save current Region
			IRegion lastRegion = currentRegion;

			Vector3 pos;

			// An outside card is clamped to the border 0.1 inside, stopped, and marked incoming so
			// Drop waits until it is back within bounds.
			if (region.OutOfBounds(transform.position))
			{
				pos = region.GetBorderPos(transform.position, 0.1f);
				stopMovement = true;
				GetComponent<Rigidbody2D>().velocity = Vector2.zero;
				incoming = true;
			}
			else
			{
				pos = GetPos();
			}

			// Free layouts keep the card where it was released, so its current position and
			// rotation become the queued layout.
			if (region.LayoutBehavior is FreeLayout)
			{
				// Set the queued position to the current position
				// It'll be moved by the next layout
				SetQueuedPosition(pos);
				SetQueuedRotation(GetRot());
			}

			// A request is sent when the region asks for multiplayer dispatch or the card changes
			// region; in that case the region is not set here.
			if ((region.GetData().DispatchMultiplayer || lastRegion.GetData().Id != region.GetData().Id) && dispatchMultiplayerEvent)
			{
				cgManager.Service.RequestCardMove(cgManager.Room, this, region);
			}
			else
			{
				SetCurrentRegion(region);
				if (lastRegion != null && lastRegion != region)
				{
					lastRegion.SortAndLayout();
				}
				region.SortAndLayout();
			}
		}

		/// <summary>
		/// Assigning the same region does nothing; otherwise the old region is left before the new
		/// one is entered, and the old one is remembered in previousRegion.
		/// </summary>
		public void SetCurrentRegion(IRegion region)
		{
			if (region != currentRegion)
			{
				previousRegion = currentRegion;
				if (currentRegion != null)
				{
					currentRegion.LeaveRegion(this);
				}

				currentRegion = region;
				region.EnterRegion(this);
			}
		}
		
		/// <summary>
		/// Tweens the card to a layout position over one second. A held card is ignored so layout
		/// cannot pull it out of the finger; the body is put to sleep and depth is set at once,
		/// with only x/y and rotation animated.
		/// </summary>
		public void Place(Vector3 pos, Vector3 rot)
		{
			InternalDebug("Place "+ data.Id +": start tween to:"+pos);
			
			if (isAnchored)
			{
				return;
			}
			
			GetComponent<Rigidbody2D>().Sleep();
			
			SetZpos(pos.z);
			
			float speed = 1.0f;
			
			iTween.RotateTo(gameObject, iTween.Hash("easeType", "easeOutExpo", "time", speed, "rotation", rot));
			iTween.MoveTo(gameObject, iTween.Hash("easeType", "easeOutExpo", "time", speed, "position", pos));
			queuedPosition = pos;
			queuedRotation = rot;
		}
		
		/**
         * Stop the iTween.MoveTo() of this card if it's close enough to the destination
         */
		public void StopiTweenMoveTo()
		{
			// Stops the move tween once the card is within 0.005 units of the queued position, so
			// a nearly finished tween does not keep overriding depth changes made by Drop.
			float distance = Vector3.Distance(GetPos(), queuedPosition);
			float distance_treshold = 0.005f;
			if(distance < distance_treshold)
			{
				iTween.StopByName(gameObject,"MoveTo");
			}
		}

		public void IncrementZpos(float increment)
		{
			SetZpos(GetZpos() + increment);
		}

		public float GetZpos()
		{
			return transform.position.z;
		}

		public void SetZpos(float zPos)
		{
			InternalDebug("SetZpos "+ data.Id +": "+zPos );
			var pos = transform.position;
			pos.z = zPos;

			transform.position = pos;
		}

		public Vector3 GetPos()
		{
			return transform.position;
		}

		public Vector3 GetRot()
		{
			return transform.rotation.eulerAngles;
		}

        /// <summary>
        /// Scales x and y to scale times originalScale and keeps z at 1, starting after a 0.1
        /// second delay.
        /// </summary>
        public void SetScale(float scale)
        {
        	float speed = 1;
        	float delay = 0.1f;
        	iTween.ScaleTo(gameObject, iTween.Hash("easeType", "easeOutExpo", "time", speed, "scale", new Vector3(scale*originalScale, scale*originalScale, 1), "delay", delay));
        }

		public void SetPos(Vector3 value)
		{
			InternalDebug("SetPos "+ data.Id +": "+value.z );
			transform.position = value;
		}

		/// <summary>
		/// Only rearrangeable regions change depth on drop. The card is placed just in front of the
		/// lowest z among overlapping cards at or behind its own z: overlaps at 5.0 and 5.2 with
		/// ZOffset 0.1 give 4.95 before renumbering. With no overlap it goes to the back of the
		/// region.
		/// </summary>
		public void Drop()
		{
			if (currentRegion.GetData().CanRearrangeCards)
			{
				List<CardView> cardsBelow = GetCardsBelow();
				if (cardsBelow.Count >= 1)
				{
					// Starting at 100 caps the result, so any overlapping z above 100 is treated
					// as 100.
					float minImpact = 100;
					for (int i = 0; i < cardsBelow.Count; i++)
					{
						minImpact = Mathf.Min(minImpact, cardsBelow[i].GetZpos());
					}

					InternalDebug("Drop on card:"+data.Id );

					SetCardZPos(minImpact, this);
				}
				else
				{
					InternalDebug("Drop on region:"+data.Id );

					SendToBack();
				}

				// Cards close to their tween target stop tweening so the new depth order is not
				// overwritten.
				foreach(IRegionObject obj in currentRegion.GetRegionObjectList())
				{
					obj.StopiTweenMoveTo();
				}
				
			}
		}
		
		public void ResetScale()
		{
			gameObject.transform.localScale = new Vector3(originalScale,originalScale,originalScale);
		}

		public void Rotate()
		{
			Rotate(false);
		}

		/// <summary>
		/// Second half of a flip, run when the shrink tween completes: it shows the face matching
		/// isFacingUp and grows it back to full width.
		/// </summary>
		private void Rotate_part_2()
		{
			front.SetActive(isFacingUp);
			back.SetActive(!isFacingUp);
			isRotating = false;
			if (isFacingUp)
			{
				iTween.ScaleTo(front, iTween.Hash("time", 0.2f, "x", 1f, "easetype", iTween.EaseType.linear));
			}
			else
			{
				iTween.ScaleTo(back, iTween.Hash("time", 0.2f, "x", 1f, "easetype", iTween.EaseType.linear));
			}
		}

		/// <summary>
		/// A flip is two tweens: the visible face shrinks to zero width, then Rotate_part_2 swaps
		/// faces and grows the other. A call during the shrink reverses it by growing the shrinking
		/// face back to full width. Both flags toggle immediately, so IsFaceUp reports the target
		/// side before the animation ends.
		/// </summary>
		public void Rotate(bool dispatchMultiplayerEvent)
		{
			if (rotatable)
			{
				if (isFacingUp)
				{
					if (isRotating)
					{
						iTween.ScaleTo(back, iTween.Hash("time", 0.2f, "x", 1f, "easetype", iTween.EaseType.linear));
					}
					else
					{
						iTween.ScaleTo(front, iTween.Hash("time", 0.2f, "x", 0f, "easetype", iTween.EaseType.linear, "oncomplete", "Rotate_part_2", "oncompletetarget", gameObject));

					}
				}
				else
				{
					if (isRotating)
					{
						iTween.ScaleTo(front, iTween.Hash("time", 0.2f, "x", 1f, "easetype", iTween.EaseType.linear));
					}
					else
					{
						iTween.ScaleTo(back, iTween.Hash("time", 0.2f, "x", 0f, "easetype", iTween.EaseType.linear, "oncomplete", "Rotate_part_2", "oncompletetarget", gameObject));
					}
				}
				
				if (dispatchMultiplayerEvent)
				{
					// Sent only for tap-driven flips from EndTouch; Rotate() with no argument
					// stays local.
					cgManager.Service.CardRotated(cgManager.Room, this);
				}
				
				isRotating = !isRotating;
				isFacingUp = !isFacingUp;
			}
		}

		public void SetRotatable(bool rotate){
			rotatable = rotate;
		}

		/// <summary>
		/// Flips only when needed and overrides rotatable for this call, restoring it afterwards.
		/// </summary>
		public void FaceUp()
		{
			bool prevRotatingState = rotatable;
			rotatable = true;
			if (!isFacingUp)
			{
				Rotate();
			}
			rotatable = prevRotatingState;
		}

		public void FaceDown()
		{
			bool prevRotatingState = rotatable;
			rotatable = true;
			if (isFacingUp)
			{
				Rotate();
			}
			rotatable = prevRotatingState;
		}

		public bool IsFaceUp()
		{
			return isFacingUp;
		}

		public void SetManager(CardGameManager manager)
		{
			cgManager = manager;
		}

		/// <summary>
		/// With cascading on, the list grows while it is indexed, so cards overlapping found cards
		/// are collected transitively.
		/// </summary>
		private List<CardView> GetOverlappingCards(bool cascadingOverlap)
		{		
			List<CardView> cardList = new List<CardView>();
			GetOverlappingCards(this, cardList);
            
			if (cascadingOverlap)
			{
				for (int i = 0; i < cardList.Count; i++)
				{
					GetOverlappingCards(cardList[i],cardList);
				}
			}
			return cardList;
		}

		/// <summary>
		/// Keeps overlapping cards whose z is at or above this card's own z.
		/// </summary>
		private List<CardView> GetCardsBelow()
		{
			List<CardView> cardList = new List<CardView>();
			GetOverlappingCards(this, cardList);
			cardList.RemoveAll(o => o.GetZpos() < GetZpos());
			
			return cardList;
		}

		private IRegion GetRegionWhereTheCardIs()
		{
			return GetRegionWhereTheCardIs(currentRegion);
		}

		/// <summary>
		/// Returns the first region, in the manager's order, that accepts drops and contains the
		/// card's position; otherwise defaultRegion.
		/// </summary>
		private IRegion GetRegionWhereTheCardIs(IRegion defaultRegion)
		{
			IRegion foundRegion = defaultRegion;

			var regions = cgManager.GetRegions();
			foreach (IRegion region in regions)
			{
				if (region.GetData().CanDropCards && !region.OutOfBounds(transform.position))
				{
					return region;
				}
			}

			return foundRegion;
		}
		
		public IRegion GetCurrentRegion()
		{
			return currentRegion;
		}
		

		public IRegion GetPreviousRegion()
		{
			return previousRegion;
		}

		/// <summary>
		/// For each finger, applies a spring force at the grab point so an off-centre grip also
		/// produces torque: a gap of 0.11 with deadZone 0.01 and followForce 35 gives force 3.5.
		/// Linked cards get the same force at their centre, and rotation is frozen while any are
		/// linked.
		/// </summary>
		private void Follow()
		{
            foreach (KeyValuePair<int, TouchInfo> touch in touches)
            {
                if (touch.Value.followObj == null) 
                {
                	Debug.Log("TODO: "+touches.Count);
                	break;
                }
                
                Vector3 origPoint = transform.position;
                origPoint.z = 0;
                
                Vector3 followOffsetWorldPos = touch.Value.followOffset;
                Vector3 offsetOrigPoint = origPoint + transform.TransformDirection(followOffsetWorldPos);
                
                Vector3 diff = touch.Value.followObj.position - offsetOrigPoint;

                float mag = diff.magnitude;
                
                diff = diff.normalized;
                Vector2 force = Vector2.zero;
                if (mag > deadZone)
                {
                    if ((diff * followForce * (mag - deadZone)).magnitude > deadZone)
                    {
                        force = diff * followForce * (mag - deadZone);
                    }
                }
                
                GetComponent<Rigidbody2D>().fixedAngle = (linkedCardList.Count > 0);
                GetComponent<Rigidbody2D>().AddForceAtPosition(force, offsetOrigPoint);
                
                foreach (CardView obj in linkedCardList)
                {
                    obj.GetComponent<Rigidbody2D>().AddForce(force);
                }
            }
        }

		/// <summary>
		/// Front sprite renderer bounds; they also set the radius of the overlap search.
		/// </summary>
		public Bounds GetBounds()
		{
			return front.GetComponent<Renderer>().bounds;
		}
		
		/// <summary>
		/// Loads the front sprite, then the back sprite inside its callback, parents both under the
		/// card and sizes the collider from the back. front and back stay unassigned until these
		/// callbacks run, and OnTextureLoaded is raised only after both.
		/// </summary>
		public virtual void SetData(RegionObjectBase data)
		{
			this.data = data;

			CobraResourceManager.GetTk2SpriteFromPath(data.Front, delegate(GameObject frontResult) {
				front = frontResult;
				front.name = "front";
				front.transform.parent = transform;
				front.transform.localPosition = Vector3.zero;
				front.SetActive(isFacingUp);
				
				CobraResourceManager.GetTk2SpriteFromPath(data.Back, delegate(GameObject backResult) {
					back = backResult;
					back.name = "back";
					back.transform.parent = transform;
					back.transform.localPosition = Vector3.zero;

					BoxCollider2D boxCollider = gameObject.GetComponent<BoxCollider2D>();

					boxCollider.size = new Vector2(back.GetComponent<Renderer>().bounds.size.x, back.GetComponent<Renderer>().bounds.size.y);
					back.SetActive(!isFacingUp);
					if (OnTextureLoaded != null){
						OnTextureLoaded(this, true);
					}

				});
				
			});
		}

		public event OnTextureLoadedHandler OnTextureLoaded;

		public tk2dSprite Front()
		{
			return front.GetComponent<tk2dSprite>();
		}

		public tk2dSprite Back()
		{
			return back.GetComponent<tk2dSprite>();
		}

		public RegionObjectBase GetData()
		{
			return data;
		}

		/// <summary>
		/// Rearrangeable regions go through SetCardZPos, which also renumbers the region; others
		/// get FloatZ + 0.5 + ZOffset + z*ZOffset, so FloatZ -5, ZOffset 0.1 and z -0.3 give -4.43.
		/// </summary>
		public void FloatCard(IRegionObject obj)
		{
			if (obj.GetCurrentRegion().GetData().CanRearrangeCards)
			{
				SetCardZPos(cgManager.GetData().FloatZ, obj);
			}
			else
			{
				obj.SetZpos(cgManager.GetData().FloatZ + 0.5f + cgManager.GetData().ZOffset + (obj.GetZpos() * cgManager.GetData().ZOffset));
			}
		}

		/// <summary>
		/// Applies the same formula as the non-rearrangeable branch of FloatCard to every card in
		/// the list, regardless of its region.
		/// </summary>
		public void FloatCardGroup(List<IRegionObject> objList)
		{
			float actualZ;
			foreach (var obj2 in objList)
			{
				actualZ = (-0.5f - cgManager.GetData().ZOffset - (obj2.GetZpos() * cgManager.GetData().ZOffset));
				obj2.SetZpos(cgManager.GetData().FloatZ - actualZ);
			}
		}


		public float GetCardZPosForIndex(int index)
		{
			return GetCardZPosForIndex(this, index);
		}
		/// <summary>
		/// Uses this card's current region position: with region z 0 and ZOffset 0.1, indexes 0, 1
		/// and 2 give -0.1, -0.2 and -0.3.
		/// </summary>
		public float GetCardZPosForIndex(IRegionObject obj, int index)
		{			
			return currentRegion.Position.z - 0.1f - (cgManager.GetData().ZOffset * index);
		}
		
		/// <summary>
		/// Moves the card one ZOffset beyond the largest z of the region's other cards (starting
		/// from 0), then renumbers, which gives it index 0.
		/// </summary>
		public void SendToBack()
		{
			float maxZ = 0;
			foreach (IRegionObject obj in currentRegion.GetRegionObjectList())
			{
				if (obj.GetData().Id != GetData().Id && obj.GetZpos() > maxZ)
				{
					maxZ = obj.GetZpos();
				}
			}
			
			SetZpos(maxZ + cgManager.GetData().ZOffset);
			ResetZrange(currentRegion.GetRegionObjectList());
		}

		public void SetQueuedPosition(Vector3 position)
		{
			hasQueuedLayout = true;
			queuedPosition = position;
		}
		
		public void SetQueuedRotation(Vector3 rotation) {
			hasQueuedLayout = true;
			queuedRotation = rotation;
		}

		/**
		 * Check whether a layout is queued or the card is away from the queued position
		 */
		public bool HasQueuedLayout()
		{
			// Compare only x, y and z rotation
			return hasQueuedLayout || Mathf.RoundToInt(GetPos().x * 13) != Mathf.RoundToInt(queuedPosition.x * 13) || Mathf.RoundToInt(GetPos().y * 13) != Mathf.RoundToInt(queuedPosition.y * 13) || Mathf.RoundToInt(GetRot().z * 13) != Mathf.RoundToInt(queuedRotation.z * 13);
		}
		
		public void ResetQueuedLayout() {
			hasQueuedLayout = false;
		}
		
		
		public Vector3 GetQueuedPosition() {
			return queuedPosition;
		}
		
		public Vector3 GetQueuedRotation() {
			return queuedRotation;
		}

		/**
		 *  re-sort the Zpositioning of objects in the supplied list
		 */
		private void ResetZrange(List<IRegionObject> objList)
		{
			objList.Sort(delegate(IRegionObject x, IRegionObject y) {
            	if (x.GetZpos() > y.GetZpos()) 
            	{
                	return -1;
            	}
            	else if (x.GetZpos() < y.GetZpos()) 
            	{
                    return 1;
            	}
				return 0;
			});

			int i = 0;
			foreach (IRegionObject obj in objList)
			{
				obj.SetZpos(GetCardZPosForIndex(obj, i));
				i++;
			}
		}
		

		/**
		 *  z-depth sets a card and places it properly in the z-axis
		 */
		public void SetCardZPos(float zPos, IRegionObject currentcard)
		{
			currentcard.SetZpos(zPos);

			currentcard.IncrementZpos(-cgManager.GetData().ZOffset / 2);

			ResetZrange(currentcard.GetCurrentRegion().GetRegionObjectList());
		}
		
		/**
         * Get the list of cards overlapped by the supplied card 
         */
		public void GetOverlappingCards(CardView cardToCheck, List<CardView> cardList)
		{
			// A circle with the front's half-diagonal as radius gathers candidates cheaply;
			// CheckCardOverLap then decides each one, skipping the card itself and cards already
			// listed.
			Vector3 colPos = cardToCheck.transform.position;
			float radius = cardToCheck.GetBounds().extents.magnitude;
			
			//Check for overlap using radius
			Collider2D[] cols = Physics2D.OverlapCircleAll(colPos, radius);
			foreach (Collider2D col in cols)
			{
				CardView obj = col.gameObject.GetComponent<CardView>();
				
				if (obj != null && !cardList.Contains(obj) && obj != cardToCheck && CheckCardOverLap(cardToCheck, obj))
				{
					cardList.Add(obj);
				}
			}				
		}
		
		/**
         * Check whether the centre or a corner of either card lies inside the other card's collider 
         */
		public bool CheckCardOverLap(CardView cardToCheck, CardView otherCard)
		{
			// Tests the centre and four corners of each card's rectangle, turned with its
			// transform, against the other's collider; the size is scaled by localScale.x on both
			// axes.
			BoxCollider2D collider = cardToCheck.GetComponent<BoxCollider2D>();
			BoxCollider2D collider2 = otherCard.GetComponent<BoxCollider2D>();
			
			Vector2 size = collider.size * cardToCheck.transform.localScale.x;
			
			Vector2 temp = cardToCheck.transform.right * (size.x / 2);
			Vector2 temp2 = cardToCheck.transform.up * (size.y / 2);
			
			Vector2 pos = cardToCheck.transform.position;
			Vector2[] testPoints = new[]{pos, pos - temp + temp2, pos - temp - temp2, pos + temp + temp2, pos + temp - temp2};
			
			foreach (Vector2 testPoint in testPoints)
			{
				if (collider2.OverlapPoint(testPoint))
				{
					return true;
				}
			}

			size = collider2.size * collider2.transform.localScale.x;

			temp = otherCard.transform.right * (size.x / 2);
			temp2 = otherCard.transform.up * (size.y / 2);
			
			pos = otherCard.transform.position;
			testPoints = new[]{pos, pos - temp + temp2, pos - temp - temp2, pos + temp + temp2, pos + temp - temp2};

			foreach (Vector2 testPoint in testPoints)
			{
				if (collider.OverlapPoint(testPoint))
				{
					return true;
				}
			}

			return false;
		}
		
		public void SetOwner(CobraPlayer owner)
		{
			this.owner = owner;
		}
		
		public CobraPlayer GetOwner()
		{
			return this.owner;
		}

		public void SetFrontColor(Color c)
		{
			Front().color = c;
		}
		
		public GameObject GetGameObject()
		{
			return this.gameObject; 
		}
		
		public int GetNumTouches()
		{
			return this.touches.Count;
		}

		#region Nested type: TouchInfo

		/// <summary>
		/// followObj is the transform the card chases, and followOffset is the grab point in the
		/// card's local space.
		/// </summary>
		private class TouchInfo
		{
			public Transform followObj;
			public Vector2 followOffset;
		}

        #endregion
    }
}
