/*
 * Presents one card as a pair of front and back sprites on a physics body that can be dragged,
 * flicked, clicked and flipped. Assigning Model requests both sprites asynchronously. When both
 * have arrived, OnAllImagesLoaded sizes the card against the reference layout and subscribes to
 * facing changes. The Position, Rotation and Scale setters start iTween animations and record each
 * target in a Queued property until the matching completion callback clears it. StartTouch,
 * Update/Follow and EndTouch/CancelTouch share the touches dictionary: each held touch pulls the
 * rigidbody toward its follow object, and releasing the last touch raises OnClicked for a quick
 * tap, flicks the card, or hands it to the region view under it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Manager;
using UnityEngine;

namespace JalvaNor.Cobra.Game.View
{
    public class CardView : MonoBehaviour, ICardInput
    {
        /// <summary>
        /// Raised from EndTouch when the last touch is released within flipTime of StartTouch and
        /// the card has moved less than 0.01 units.
        /// </summary>
        public event Action<CardView> OnClicked;
        /// <summary>
        /// Raised on every non-secondary StartTouch, after the touch has been registered.
        /// </summary>
        public event Action<CardView> OnStartFollow;

        /// <summary>
        /// Used only in Update, to cancel touches that are still held while the card is disabled.
        /// </summary>
        public CardInputManager CardInputManager { get; set; }

        /// <summary>
        /// Must be set before both sprites finish loading, because OnAllImagesLoaded reads its
        /// properties and SizeInfo; repositioning also asks it for region views.
        /// </summary>
        public IViewInfoSupplier ViewInfoSupplier { get; set; }

        public bool IsEnabled
        {
            get { return isEnabled; }
            // The tint goes through Color, which does nothing while the front sprite is not loaded
            // yet.
            set
            {
                isEnabled = value;
                Color = !isEnabled ? disabledColor : Color.white;
            }
        }

        private bool isEnabled = true;

        /// <summary>
        /// Longest time in seconds between StartTouch and the final EndTouch for the release to
        /// count as a click.
        /// </summary>
        [SerializeField] private float flipTime = 0.5f;

        Card model;
        public Card Model
        {
            get { return model; }
            // Unsubscribes from the old card and destroys any existing sprites before requesting
            // new ones, so IsLoaded stays false until both new callbacks have run.
            set
            {
                // Without this, facing changes on the previous card would still flip this view.
                if (model != null)
                {
                    model.OnChangedFacing -= OnChangedFacing;
                }
                model = value;
                isLoaded = false;
                if (front != null)
                {
                    Destroy(front);
                    front = null;
                }
                if (back != null)
                {
                    Destroy(back);
                    back = null;
                }
                // The two callbacks may arrive in either order; each one goes through
                // OnImageLoaded, which continues only once both fields are set.
                CobraResourceManager.GetTk2SpriteFromPath(model.Data.Front, delegate (GameObject frontResult) { front = frontResult; front.name = "front"; OnImageLoaded(front); });
                CobraResourceManager.GetTk2SpriteFromPath(model.Data.Back, delegate (GameObject backResult) { back = backResult; back.name = "back"; OnImageLoaded(back); });
            }
        }

        /// <summary>
        /// Parents the sprite under the card and resets its local transform, so both faces sit at
        /// the card origin at unit scale.
        /// </summary>
        public void OnImageLoaded(GameObject result)
        {
            result.transform.SetParent(transform);
            result.transform.localScale = Vector3.one;
            result.transform.localPosition = Vector3.zero;
            result.transform.localRotation = Quaternion.identity;
            if (front != null && back != null)
            {
                OnAllImagesLoaded();
            }
        }

        GameObject front;
        GameObject back;

        /// <summary>
        /// Shows the correct face, then computes baseScale so the card's on-screen size matches the
        /// configured reference size. For example, with card-height 200, ReferenceHeight 800 and a
        /// 1080-pixel camera, desiredSize is 270 px; if the back measures 135 px at unit scale,
        /// baseScale becomes 2.
        /// </summary>
        public void OnAllImagesLoaded()
        {
            front.SetActive(model.IsFacingUp);
            back.SetActive(!model.IsFacingUp);

            model.OnChangedFacing += OnChangedFacing;

            //size
            var width = ViewInfoSupplier.Properties.GetInt("card-width", -1);
            var height = ViewInfoSupplier.Properties.GetInt("card-height", -1);

            // Resets the scale first so the measured bounds reflect the unscaled sprite.
            transform.localScale = Vector3.one;
            Bounds backBounds = back.GetComponent<Renderer>().bounds;

            BoxCollider2D boxCollider = gameObject.GetComponent<BoxCollider2D>();
            // Sizes the collider from the back sprite's bounds, so touches and region checks match
            // the card outline.
            boxCollider.size = new Vector2(backBounds.size.x, backBounds.size.y);

            Vector2 pixMin = (Vector2)Camera.main.WorldToScreenPoint(backBounds.min);
            Vector2 pixMax = (Vector2)Camera.main.WorldToScreenPoint(backBounds.max);
            Vector2 screenSize = pixMax - pixMin;
            float targetSize = 1f;
            float desiredSize = 1f;
            // Height takes precedence over width. When neither property is set, both sizes stay 1
            // and baseScale is 1.
            if (height != -1)
            {
                targetSize = screenSize.y;
                var referenceHeight = ViewInfoSupplier.SizeInfo.ReferenceHeight;
                desiredSize = (float)height / referenceHeight * Camera.main.pixelHeight;
            }
            else if (width != -1)
            {
                targetSize = screenSize.x;
                var referenceWidth = ViewInfoSupplier.SizeInfo.ReferenceWidth;
                desiredSize = (float)width / referenceWidth * Camera.main.pixelWidth;
            }

            isLoaded = true;

            // Sizing uses the on-screen size measured above at unit scale.
            baseScale = desiredSize / targetSize;
            // Suppresses the tween so that baseScale is applied immediately and no QueuedScale is
            // left pending.
            skipAnimations = true;
            Scale = 1f;
            skipAnimations = false;

            // Recenters x and y on the parent but keeps z, which controls draw order.
            transform.localPosition = new Vector3(0, 0, transform.localPosition.z);
        }

        bool isLoaded = false;
        public bool IsLoaded
        {
            get
            {
                return isLoaded;
            }
        }

        /// <summary>
        /// Factor from OnAllImagesLoaded that turns the logical Scale into localScale.
        /// </summary>
        private float baseScale = 1f;
        bool skipAnimations = false;

        public Vector3 Position
        {
            get { return transform.position; }
            // Compares against the pending tween target if there is one, otherwise against the
            // current position, so repeated assignments of the same target don't restart the
            // one-second tween.
            set
            {
                if (QueuedPosition != null)
                {
                    if (QueuedPosition.Value == value)
                    {
                        return;
                    }
                }
                else
                {
                    if (Position == value)
                    {
                        return;
                    }
                }
                var time = 1f;
                iTween.Stop(gameObject, "move");
                iTween.MoveTo(gameObject, iTween.Hash(new object[] { "easeType", "easeOutExpo", "time", time, "position", value, "oncomplete", "QueuedPositionComplete", "oncompletetarget", gameObject }));
                QueuedPosition = value;
                // z is applied at once, so layering changes immediately while x and y animate.
                var copyOfPos = transform.position;
                copyOfPos.z = value.z;
                transform.position = copyOfPos;
            }
        }

        public Vector3 Rotation
        {
            get { return transform.rotation.eulerAngles; }
            // Uses the same duplicate check as Position, comparing Euler angles against the queued
            // or current rotation.
            set
            {
                if (QueuedRotation != null)
                {
                    if (QueuedRotation.Value == value)
                    {
                        return;
                    }
                }
                else
                {
                    if (Rotation == value)
                    {
                        return;
                    }
                }
                var time = 1f;
                iTween.Stop(gameObject, "rotate");
                iTween.RotateTo(gameObject, iTween.Hash(new object[] { "easeType", "easeOutExpo", "time", time, "rotation", value, "oncomplete", "QueuedRotationComplete", "oncompletetarget", gameObject }));
                QueuedRotation = value;
            }
        }

        public float Scale
        {
            // Only the x component is read. For example, baseScale 2 and localScale.x 3 give Scale
            // 1.5.
            get { return transform.localScale.x / baseScale; }
            set
            {
                if (QueuedScale != null)
                {
                    if (QueuedScale.Value == value)
                    {
                        return;
                    }
                }
                else
                {
                    if (Scale == value)
                    {
                        return;
                    }
                }
                Vector3 scale = new Vector3(value * baseScale, value * baseScale, value * baseScale);
                // The immediate path leaves QueuedScale untouched.
                if (skipAnimations)
                {
                    gameObject.transform.localScale = scale;
                    return;
                }
                var time = 1f;
                iTween.Stop(gameObject, "scale");
                iTween.ScaleTo(gameObject, iTween.Hash(new object[] { "easeType", "easeOutExpo", "time", time, "scale", scale, "oncomplete", "QueuedScaleComplete", "oncompletetarget", gameObject }));
                QueuedScale = value;
            }
        }

        /// <summary>
        /// Each is non-null while a tween toward that value is pending, and is reset by the iTween
        /// oncomplete message to the matching Queued…Complete method.
        /// </summary>
        public Vector3? QueuedPosition { get; private set; }
        public Vector3? QueuedRotation { get; private set; }
        public float? QueuedScale { get; private set; }
        [SerializeField] private Color disabledColor = Color.grey;

        public Color Color
        {
            get
            {
                if (front == null)
                {
                    return Color.white;
                }
                var sprite = front.GetComponent<tk2dSprite>();
                return sprite.color;
            }
            set
            {
                if (front == null)
                {
                    return;
                }
                var sprite = front.GetComponent<tk2dSprite>();
                sprite.color = value;
            }
        }

        void Update()
        {
            // While touches are held, a disabled card asks the manager to cancel them; Follow
            // still runs for this frame.
            if (touches != null && touches.Count > 0)
            {
                if (!IsEnabled)
                {
                    CardInputManager.CancelTouches(this);
                }
                Follow();
            }
        }

        /// <summary>
        /// World position at the last StartTouch, used by the click test.
        /// </summary>
        private Vector2 checkPos = Vector2.zero;

        /// <summary>
        /// Spring strength for pulling the grab point toward the finger.
        /// </summary>
        private float followForce = 35;
        /// <summary>
        /// Gap below which Follow applies no force.
        /// </summary>
        private float deadZone = 0.01f;
        /// <summary>
        /// Release gap above which EndTouch flicks the card instead of repositioning it.
        /// </summary>
        private float maxForceForSwipe = 0.1f;
        /// <summary>
        /// Converts the release gap into the flick's starting force.
        /// </summary>
        private float swipeForceMultiplier = 50f;
        Dictionary<int, TouchInfo> touches = new Dictionary<int, TouchInfo>();

        /// <summary>
        /// Drops touches whose follow transform has been destroyed. Keys are collected first
        /// because a Dictionary can't be modified while it is enumerated.
        /// </summary>
        void RemoveUnnecessaryTouches()
        {
            List<int> toRemove = new List<int>();
            foreach (KeyValuePair<int, TouchInfo> ti in touches)
            {
                if (ti.Value.followObj == null)
                {
                    toRemove.Add(ti.Key);
                    continue;
                }
            }
            foreach (int t in toRemove)
            {
                touches.Remove(t);
            }
        }

        /// <summary>
        /// Every accepted touch stops motion and coroutines and restarts the click timer, but only
        /// non-secondary touches are tracked for following. Dictionary.Add throws if the id is
        /// already registered.
        /// </summary>
        public void StartTouch(int id, Transform obj, bool secondary = false)
        {
            if (!IsEnabled)
            {
                return;
            }
            isSecondary = secondary;
            iTween.Stop(gameObject, "MoveTo");
            QueuedPosition = null;
            RemoveUnnecessaryTouches();
            StopAllCoroutines();
            GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            checkPos = transform.position;
            if (!isSecondary)
            {
                Vector2 dir = obj.position - transform.position;
                // The grab offset is stored in card-local space, so it turns with the card.
                Vector2 offset = (Vector2)transform.InverseTransformDirection(dir);
                TouchInfo ti = new TouchInfo();
                ti.followObj = obj;
                ti.followOffset = offset;
                touches.Add(id, ti);
                // A second finger halves angular drag; EndTouch doubles it again when one finger
                // remains.
                if (touches.Count == 2)
                {
                    GetComponent<Rigidbody2D>().angularDrag *= .5f;
                }
                if (OnStartFollow != null)
                {
                    OnStartFollow(this);
                }
            }
            flipTimer = Time.time;
        }

        bool StillAroundStartPosition(float offset)
        {
            Vector2 curPos = transform.position;

            float dist = (checkPos - curPos).magnitude;
            return dist < offset;
        }

        private float flipTimer = 0;

        private bool isSecondary;

        /// <summary>
        /// Ids that are not tracked are ignored, which covers secondary touches.
        /// </summary>
        public void EndTouch(int id, Transform obj)
        {
            TouchInfo ti;
            touches.TryGetValue(id, out ti);
            if (ti != null)
            {
                touches.Remove(id);
                if (touches.Count <= 0)
                {
                    if (
                        Time.time - flipTimer < flipTime && StillAroundStartPosition(.01f))
                    {
                        if (OnClicked != null)
                        {
                            OnClicked(this);
                        }
                    }
                    // Measures the remaining gap between the finger and the grab point. For
                    // example, a gap of 0.3 exceeds 0.1, so the flick starts at force 15 and
                    // decays by 1.5 per frame for roughly ten frames.
                    Vector3 c = transform.position;
                    c.z = 0;
                    Vector3 offset = ti.followOffset;
                    Vector3 trueOffset = c + transform.TransformDirection(offset);
                    Vector3 dir = ti.followObj.position - trueOffset;
                    bool swipe = dir.magnitude > maxForceForSwipe;
                    float force = dir.magnitude * swipeForceMultiplier;
                    if (swipe)
                    {
                        StartCoroutine(AddForce(force, 1.5f, ti.followOffset));
                    }
                    else
                    {
                        RepositionInRegion();
                    }
                    isSecondary = false;
                }
                else if (touches.Count == 1)
                {
                    GetComponent<Rigidbody2D>().angularDrag *= 2f;
                }
            }
        }

        /// <summary>
        /// Unlike EndTouch, a cancel never clicks or flicks; it returns the card to its model's
        /// region.
        /// </summary>
        public void CancelTouch(int fingerId, Transform obj)
        {
            TouchInfo ti;
            touches.TryGetValue(fingerId, out ti);
            if (ti != null)
            {
                touches.Remove(fingerId);
                if (touches.Count <= 0)
                {
                    isSecondary = false;
                    RepositionInRegion(model.Region);
                }
            }
        }
        private void RepositionInRegion()
        {
            RepositionInRegion(null);
        }

        /// <summary>
        /// When the target is the card's current region, that region is simply laid out again,
        /// snapping the card back. Otherwise the target view is asked to accept the card through
        /// TryCardMove.
        /// </summary>
        private void RepositionInRegion(CardRegion region)
        {
            region = region ?? GetRegionWhereTheCardIs();
            if (model.Region == region)
            {
                ViewInfoSupplier.GetView(region).Layout();
            }
            else
            {
                ViewInfoSupplier.GetView(region).TryCardMove(model);
            }
        }

        /// <summary>
        /// Applies one spring force per touch at the grab point, so an off-centre grab also rotates
        /// the card.
        /// </summary>
        void Follow()
        {
            foreach (KeyValuePair<int, TouchInfo> ti in touches)
            {
                if (ti.Value.followObj == null)
                {
                    UnityEngine.Debug.Log("TODO: " + touches.Count);
                    // The break also skips the remaining touches for this frame.
                    break;
                }
                Vector3 c = transform.position;
                c.z = 0;
                Vector3 offset = ti.Value.followOffset;
                Vector3 trueOffset = c + transform.TransformDirection(offset);
                Vector3 dir = ti.Value.followObj.position - trueOffset;
                float mag = dir.magnitude;
                dir = dir.normalized;
                Vector2 finalForce = Vector2.zero;
                // For example, with deadZone 0.01 and a gap of 0.11, the force is 35 × 0.1 = 3.5
                // toward the finger.
                if (mag > deadZone)
                {
                    if ((dir * followForce * (mag - deadZone)).magnitude > deadZone)
                    {
                        finalForce = (Vector2)(dir * followForce * (mag - deadZone));
                    }
                }
                GetComponent<Rigidbody2D>().fixedAngle = false;
                GetComponent<Rigidbody2D>().AddForceAtPosition(finalForce, trueOffset);
            }
        }
        /// <summary>
        /// Keeps pushing along the current velocity with a linearly decaying force. It then picks
        /// the drop region under the card, falling back to the model's region when that view
        /// refuses drops.
        /// </summary>
        IEnumerator AddForce(float startForce, float decay, Vector2 offset)
        {
            {
                float force = startForce;
                while (force >= 0)
                {
                    Vector3 forcePos = transform.position + transform.TransformDirection(offset);
                    GetComponent<Rigidbody2D>().AddForceAtPosition(GetComponent<Rigidbody2D>().velocity.normalized * force, (Vector2)forcePos);
                    yield return null;
                    force -= decay;
                }

            }
            var regionWhereTheCardIs = GetRegionWhereTheCardIs();
            var currentRegion = ViewInfoSupplier.GetView(regionWhereTheCardIs);
            regionWhereTheCardIs = !currentRegion.CanDropCards ? model.Region : regionWhereTheCardIs;
            RepositionInRegion(regionWhereTheCardIs);
        }

        /// <summary>
        /// Flipping has two phases. The visible face shrinks to x 0, then Rotate_part_2 swaps the
        /// faces and grows the new one. If the wanted face is already active, as when a flip
        /// reverses mid-animation, its width is simply restored.
        /// </summary>
        void OnChangedFacing(Card obj)
        {
            iTween.Stop(front, "scale");
            iTween.Stop(back, "scale");
            if (model.IsFacingUp)
            {
                if (front.activeSelf)
                {
                    iTween.ScaleTo(front, iTween.Hash("time", .2f, "x", 1f, "easetype", iTween.EaseType.linear));
                }
                else
                {
                    iTween.ScaleTo(back, iTween.Hash("time", .2f, "x", 0f, "easetype", iTween.EaseType.linear, "oncomplete", "Rotate_part_2", "oncompletetarget", gameObject));
                }
            }
            else
            {
                if (back.activeSelf)
                {
                    iTween.ScaleTo(back, iTween.Hash("time", .2f, "x", 1f, "easetype", iTween.EaseType.linear));
                }
                else
                {
                    iTween.ScaleTo(front, iTween.Hash("time", .2f, "x", 0f, "easetype", iTween.EaseType.linear, "oncomplete", "Rotate_part_2", "oncompletetarget", gameObject));
                }
            }
        }

        void Rotate_part_2()
        {
            front.SetActive(model.IsFacingUp);
            back.SetActive(!model.IsFacingUp);
            if (model.IsFacingUp)
            {
                iTween.ScaleTo(front, iTween.Hash("time", .2f, "x", 1f, "easetype", iTween.EaseType.linear));
            }
            else
            {
                iTween.ScaleTo(back, iTween.Hash("time", .2f, "x", 1f, "easetype", iTween.EaseType.linear));
            }
        }

        CardRegion GetRegionWhereTheCardIs()
        {
            return GetRegionWhereTheCardIs(model.Region);
        }
        /// <summary>
        /// Looks for a collider on the Region layer under the card centre whose view accepts drops,
        /// and returns the first such one found; otherwise it returns defaultRegion.
        /// </summary>
        CardRegion GetRegionWhereTheCardIs(CardRegion defaultRegion)
        {
            Collider2D[] cols = Physics2D.OverlapPointAll(transform.position, LayerMask.GetMask("Region"));
            foreach (Collider2D c in cols)
            {
                var crv = c.gameObject.GetComponent<CardRegionView>();
                if (crv != null && crv.CanDropCards)
                {
                    return crv.Model;
                }
            }
            return defaultRegion;
        }

        void QueuedPositionComplete()
        {
            QueuedPosition = null;
        }

        void QueuedRotationComplete()
        {
            QueuedRotation = null;
        }

        void QueuedScaleComplete()
        {
            QueuedScale = null;
        }

        /// <summary>
        /// Tracks one finger: the transform it follows and the grab offset in card-local space.
        /// </summary>
        private class TouchInfo
        {
            public Transform followObj;
            public Vector2 followOffset;
        }
    }
}
