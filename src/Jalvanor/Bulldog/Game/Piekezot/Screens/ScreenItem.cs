/*
 * Plays one object's part of a screen transition with iTween. The Phase flags select whether the
 * item reacts to Enter, Exit or both. Animate captures the object's transform once, then restores
 * it before every run so repeated transitions start from the same pose. In relative mode the item
 * moves and rotates by the deltas and scales to Scale; otherwise it starts offset by the deltas
 * and at Scale, and tweens back to the stored pose. An optional fade drives the alpha of active
 * tk2dSprite and TextMeshPro children.
 */
using Jalvanor.Thylacine.Commons.Util;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Bulldog.Game.Piekezot.Screens
{
    public class ScreenItem : MonoBehaviour
    {
        [Flags]
        public enum Phase
        {
            /// <summary>
            /// These are flag values so CurrentPhase can combine them; Enter | Exit (3) reacts to
            /// both phases.
            /// </summary>
            None = 0,
            Enter = 1 << 0,
            Exit = 1 << 1
        }

        public bool bUseFade = false;
        public bool bUseRelativeTransformData = false;

        public float Delay = 0.0f;
        public float Duration;

        public Phase CurrentPhase;

        public iTween.EaseType EaseType = iTween.EaseType.linear;

        public float AlphaFrom = 1.0f;
        public float AlphaTo = 1.0f;

        public Vector3 DeltaPosition = Vector3.zero;
        public Vector3 DeltaRotation = Vector3.zero;
        /// <summary>
        /// Scale is the target scale in relative mode and the start scale otherwise.
        /// </summary>
        public Vector3 Scale;

        private bool _bInitialized = false;

        private TransformData _originalTransformData;

        #region Initialization

        public void Initialize()
        {
            this.Initialize(false);
        }

        public void Initialize(bool force)
        {
            // The first capture is kept unless force is set, so later Animate calls cannot record
            // a mid-tween pose as the original.
            if (this._bInitialized == true && force == false)
            {
                return;
            }

            this._bInitialized = true;

            this._originalTransformData = this.transform.ToData();
        }

        public void Reset()
        {
            if (this._bInitialized == true)
            {
                this.transform.FromData(ref this._originalTransformData);
            }
        }

        #endregion Initialization

        public void Animate(Phase phase)
        {
            // Example: with CurrentPhase Enter (1) and phase Exit (2), 1 & 2 gives 0, so the call
            // returns.
            if (phase == Phase.None || (this.CurrentPhase & phase) != phase)
            {
                return;
            }

            this.Initialize();

            // Restoring first matters most in the From mode, whose end points are the current
            // position and rotation.
            this.Reset();

            if (this.bUseRelativeTransformData == true)
            {
                // There is no MoveToBy method
                iTween.MoveBy(this.gameObject, iTween.Hash("delay", this.Delay, "time", this.Duration, "easetype", this.EaseType, "amount", this.DeltaPosition));
                iTween.ScaleTo(this.gameObject, iTween.Hash("delay", this.Delay, "time", this.Duration, "easetype", this.EaseType, "scale", this.Scale));
                iTween.RotateBy(this.gameObject, iTween.Hash("delay", this.Delay, "time", this.Duration, "easetype", this.EaseType, "amount", this.DeltaRotation));

            }
            else
            {
                // MoveFrom jumps to position + DeltaPosition and tweens back; with DeltaPosition
                // (0, -2, 0) at y 1, the object rises from y -1.
                iTween.MoveFrom(this.gameObject, iTween.Hash("delay", this.Delay, "time", this.Duration, "easetype", this.EaseType, "position", this.transform.position + this.DeltaPosition));
                iTween.ScaleFrom(this.gameObject, iTween.Hash("delay", this.Delay, "time", this.Duration, "easetype", this.EaseType, "scale", this.Scale));
                iTween.RotateFrom(this.gameObject, iTween.Hash("delay", this.Delay, "time", this.Duration, "easetype", this.EaseType, "rotation", this.transform.rotation.eulerAngles + this.DeltaRotation));
            }

            if (bUseFade == true)
            {
                // Setting the start alpha right away holds the item at AlphaFrom during Delay.
                this.UpdateVisibility(this.AlphaFrom);
                iTween.ValueTo(this.gameObject, iTween.Hash("delay", this.Delay, "time", this.Duration, "easetype", this.EaseType, "from", this.AlphaFrom, "to", this.AlphaTo, "onupdate", "UpdateVisibility", "onupdatetarget", this.gameObject));
            }
        }

        private void UpdateVisibility(float alpha)
        {
            // Without the includeInactive argument, only active children are faded.
            tk2dSprite[] sprites = this.GetComponentsInChildren<tk2dSprite>();

            foreach (tk2dSprite sprite in sprites)
            {
                // RGB is forced to white, so any tint on these components is replaced.
                sprite.color = new Color(1.0f, 1.0f, 1.0f, alpha);
            }

            TextMeshPro[] textMeshes = this.GetComponentsInChildren<TextMeshPro>();

            foreach (TextMeshPro textMesh in textMeshes)
            {
                textMesh.color = new Color(1.0f, 1.0f, 1.0f, alpha);
            }
        }
    }
}
