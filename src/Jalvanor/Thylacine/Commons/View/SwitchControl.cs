/*
 * A two-state toggle: each click on the sibling tk2dUIItem slides the knob sprite between two
 * mirrored x positions with iTween, fades the background color in a coroutine, raises the matching
 * event and writes 1 or 0 under the save key. Start reads that stored value to choose the first
 * state, so the initial SetOn or SetOff also animates, fires its event and rewrites the value.
 * Clicks are dropped while the color fade runs.
 */
using System.Collections;
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;

namespace Jalvanor.Thylacine.Commons.View
{
    public class SwitchControl : MonoBehaviour
    {
        [SerializeField]
        private tk2dSprite _background;

        [SerializeField]
        private tk2dSprite _switch;

        public delegate void SwitchEnabled();
        public event SwitchEnabled OnSwitchEnabled;

        public delegate void SwitchDisabled();
        public event SwitchDisabled OnSwitchDisabled;

        [SerializeField]
        private Color _inactiveColor = Color.red;
        [SerializeField]
        private Color _activeColor = Color.green;

        /// <summary>
        /// Local x of the knob as placed in the scene, taken as the off position; the on position
        /// is its negation.
        /// </summary>
        private float _inactivePosition;

        /// <summary>
        /// True only while ColorTo runs; Click checks it so input during the fade is ignored.
        /// </summary>
        private bool _isAnimating;

        [SerializeField]
        private float _time = 0.25f;

        [SerializeField]
        private string _saveKey = string.Empty;

        [SerializeField]
        private LocalizedTextMeshPro _txtOn;
        [SerializeField]
        private LocalizedTextMeshPro _txtOff;

        private bool _isOn;
        public bool IsOn { get { return _isOn; } }

        void Start()
        {
            // The labels are colored crosswise: the on label takes the off color and the off label
            // takes the on color.
            _background.color = _inactiveColor;
            _txtOn.TextMeshObj.color = _background.color;
            _txtOff.TextMeshObj.color = _activeColor;
            _inactiveColor = _background.color;
            _inactivePosition = _switch.transform.localPosition.x;

            GetComponent<tk2dUIItem>().OnClick += Click;

            // Any stored value above zero counts as on; a key that was never written reads as 0
            // and starts the switch off.
            if (PlayerPrefs.GetInt(_saveKey, 0) > 0)
            {
                SetOn();
            }
            else
            {
                SetOff();
            }
        }

        void OnDestroy()
        {
            GetComponent<tk2dUIItem>().OnClick -= Click;
        }

        public void Click()
        {
            if (_isAnimating) return;

            if (_isOn)
            {
                SetOff();
            }
            else
            {
                SetOn();
            }
        }

        private void SetOn()
        {
            // Mirrors the off position about the parent's origin: an off x of -0.4 gives an on x
            // of 0.4.
            iTween.MoveTo(_switch.gameObject, iTween.Hash("x", -1 * _inactivePosition, "time", _time, "easeType", iTween.EaseType.linear, "islocal", true));
            StartCoroutine(ColorTo(_activeColor, _time));
            _isOn = true;
            if (OnSwitchEnabled != null)
            {
                OnSwitchEnabled();
            }
            if (!GeneralUtil.IsNullOrEmpty(_saveKey))
            {
                PlayerPrefs.SetInt(_saveKey, 1);
            }
        }

        private void SetOff()
        {
            iTween.MoveTo(_switch.gameObject, iTween.Hash("x", _inactivePosition, "time", _time, "easeType", iTween.EaseType.linear, "islocal", true));
            StartCoroutine(ColorTo(_inactiveColor, _time));
            _isOn = false;
            if (OnSwitchDisabled != null)
            {
                OnSwitchDisabled();
            }
            if (!GeneralUtil.IsNullOrEmpty(_saveKey))
            {
                PlayerPrefs.SetInt(_saveKey, 0);
            }
        }

        IEnumerator ColorTo(Color toColor, float time)
        {
            // The flag is set before the first yield, so it is already true when StartCoroutine
            // returns. With time 0.25 and 0.1 s elapsed, each channel sits 40% of the way to the
            // target.
            _isAnimating = true;
            float timePassed = 0f;
            Color startColor = _background.color;
            while (timePassed < time)
            {
                Color c = _background.color;
                c.r = Mathf.Lerp(startColor.r, toColor.r, timePassed / time);
                c.g = Mathf.Lerp(startColor.g, toColor.g, timePassed / time);
                c.b = Mathf.Lerp(startColor.b, toColor.b, timePassed / time);
                c.a = Mathf.Lerp(startColor.a, toColor.a, timePassed / time);
                _background.color = c;
                timePassed += Time.deltaTime;
                yield return null;
            }

            // Snaps to the exact target, since the loop exits before the lerp fraction reaches 1;
            // a time of zero or less skips the loop and lands here at once.
            _background.color = toColor;
            _isAnimating = false;
        }

        public tk2dSprite Background
        {
            get { return _background; }
            set { _background = value; }
        }

        public tk2dSprite Switch
        {
            get { return _switch; }
            set { _switch = value; }
        }

        public LocalizedTextMeshPro TxtOn
        {
            get { return _txtOn; }
            set { _txtOn = value; }
        }

        public LocalizedTextMeshPro TxtOff
        {
            get { return _txtOff; }
            set { _txtOff = value; }
        }
    }
}
