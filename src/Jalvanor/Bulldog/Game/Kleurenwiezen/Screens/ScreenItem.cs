/*
 * Animates one element of a screen when the screen enters or exits, and can also fade its alpha.
 * Each item stores its starting transform the first time it animates and restores it before every
 * later animation, so repeated shows start from the same pose. _runPhase says which phases the
 * item reacts to, and Animate ignores the rest. BaseScreen calls Animate on every ScreenItem below
 * it.
 */
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen.Screens
{
    public class ScreenItem : MonoBehaviour
    {
        /// <summary>
        /// These are flags, so _runPhase can be Enter | Exit (3) for an item that animates both
        /// ways.
        /// </summary>
        [System.Flags]
        public enum Phase
        {
            None = 0,
            Enter = 1,
            Exit  = 2
        }

        public Phase _runPhase;

        // Animation parameters
        public iTween.EaseType _easeType = iTween.EaseType.linear;
        public float _delay  = 0;
        public float _time   = 0;

        
        public bool _useAnimateBy;  // animate by offset, or animate from position
        public Vector3 _dpos;       // position for animateBy or from position for animateFrom
        public Vector3 _scale;      // scale for animateBy or from scale for animateFrom
        public Vector3 _drot;       // rotation for animateBy or from rotation for animateFrom

        // Fading parameteres
        public bool _useFade;
        public float _alphaFrom = 1.0f;
        public float _alphaTo = 1.0f;

        private TransformData _oriTransform;
        private bool _inited;

        public void Init()
        {
            Init(false);
        }

        public void Init(bool force)
        {
            // Passing force captures the current transform again as the new base pose.
            if (_inited && !force)
                return;

            _inited = true;
            _oriTransform = GeneralUtil.ToData(this.transform);
        }

        public void Reset()
        {
            if (!_inited)
                return;

            // Does nothing before the first Init, because there is no stored pose yet.
            GeneralUtil.FromData(this.transform, ref _oriTransform);
        }

        public void Animate(Phase p)
        {
            if (p == Phase.None)
                return;
            // The item runs only when every bit of p is set in _runPhase. With _runPhase = Enter,
            // a call with Exit (2) returns here.
            if ((_runPhase & p) != p)
                return;

            Init();
            // Each animation starts from the stored pose, whatever an earlier tween left behind.
            Reset();

            // In "by" mode the item moves and rotates by relative amounts, while scale goes to
            // _scale as an absolute value.
            if (_useAnimateBy)
            {
                iTween.MoveBy(this.gameObject, iTween.Hash(
                    "time", _time, "delay", _delay, "easetype", _easeType,
                    "amount", _dpos));

                iTween.ScaleTo(this.gameObject, iTween.Hash(
                    "time", _time, "delay", _delay, "easetype", _easeType,
                    "scale", _scale));

                iTween.RotateBy(this.gameObject, iTween.Hash(
                    "time", _time, "delay", _delay, "easetype", _easeType,
                    "amount", _drot));
            }
            else
            {
                // In "from" mode the item jumps to the offset position, rotation and _scale and
                // tweens back to its current pose.
                iTween.MoveFrom(this.gameObject, iTween.Hash(
                    "time", _time, "delay", _delay, "easetype", _easeType,
                    "position", this.transform.position + _dpos));

                iTween.ScaleFrom(this.gameObject, iTween.Hash(
                    "time", _time, "delay", _delay, "easetype", _easeType,
                    "scale", _scale));

                iTween.RotateFrom(this.gameObject, iTween.Hash(
                    "time", _time, "delay", _delay, "easetype", _easeType,
                    "rotation", this.transform.rotation.eulerAngles + _drot));
            }

            if (_useFade)
            {
                // Alpha is set right away so the item does not show at full alpha during the
                // delay.
                UpdateColor(_alphaFrom);
                iTween.ValueTo(gameObject, iTween.Hash(
                    "time", _time, "delay", _delay, "easetype", _easeType,
                    "from", _alphaFrom,
                    "to", _alphaTo,
                    "onupdate", "UpdateColor", "onupdatetarget", gameObject));
            }
        }

        private void UpdateColor(float a)
        {
            // White is used with the new alpha, so any earlier tint on these sprites and texts is
            // replaced. Only active children are found here, because the include-inactive flag is
            // not passed.
            tk2dSprite[] sprites = gameObject.GetComponentsInChildren<tk2dSprite>();
            foreach (tk2dSprite sprite in sprites)
                sprite.color = new Color(1.0f, 1.0f, 1.0f, a);

            TMPro.TextMeshPro[] tmpTexts = gameObject.GetComponentsInChildren<TMPro.TextMeshPro>();
            foreach (TMPro.TextMeshPro text in tmpTexts)
                text.color = new Color(1.0f, 1.0f, 1.0f, a);
        }
    }
}
