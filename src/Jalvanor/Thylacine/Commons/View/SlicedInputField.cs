using System;
using System.Text;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using TMPro;
using UnityEngine;

namespace Jalvanor.Thylacine.Commons.View
{
    /// <summary>
    /// Runs in edit mode as well as play mode, so Awake and Start also run in the editor and
    /// dereference the serialized links there.
    /// </summary>
    [ExecuteInEditMode]
    public class SlicedInputField : MonoBehaviour
    {
        /// <summary>
        /// Activate to make this inputfield into a password style input field. Text will be drawn using *
        /// </summary>
        [SerializeField]
        private bool _isPasswordField = false;

        /// <summary>
        /// Link your Textmesh that will be drawing the text on the input field
        /// </summary>
        [SerializeField]
        private TextMeshPro _textMesh;

        /// <summary>
        /// Link a string/label to appear when the input field is close or not holding any text
        /// </summary>
        [SerializeField]
        private LocalizedTextMeshPro _placeholder;

        /// <summary>
        /// The UI component that should issue the open click action
        /// </summary>
        private tk2dUIItem _uiItem;

        /// <summary>
        /// The link to the sprite that should appear when the input field is not active
        /// </summary>
        [SerializeField]
        private tk2dBaseSprite _defaultSprite;

        /// <summary>
        /// The link to the sprite that should appear when the input field is active
        /// </summary>
        [SerializeField]
        private tk2dBaseSprite _activeSprite;

        /// <summary>
        /// The link to the sprite that should appear when the input field is inactive.
        /// </summary>
        [SerializeField]
        private tk2dBaseSprite _disabledSprite;

        /// <summary>
        /// Link to a sliced notification window that can be shown/hide. Used for pretty textmesh backgrounds
        /// </summary>
        [SerializeField]
        private UILegacyNotificationView _uiNotificationView;

        /// <summary>
        /// Turn on/off the rendering of a cursor "|" character on the end of the current string.
        /// </summary>
        private bool _showingIndicator = false;

        private bool _inputting = false;

        public delegate void KeyboardOpened();
        public event KeyboardOpened OnKeyboardOpened;

        public delegate void KeyboardClosed();

        public event KeyboardClosed OnKeyboardClosed;

        private void Awake()
        {
            // Like Start, this treats _defaultSprite as optional and skips it when the link is
            // empty.
            if (_defaultSprite != null)
            {
                _defaultSprite.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The keyboard type to be used when the input is opened
        /// </summary>
        public TouchScreenKeyboardType keyboardType;

        private void Start()
        {
            // A negative _maxVisibleChars means "no separate visible limit", so it falls back to
            // _maxChars (e.g. -1 with _maxChars 20 shows up to 20).
            if (_maxVisibleChars < 0)
            {
                _maxVisibleChars = _maxChars;
            }

            // Requires a tk2dUIItem on the same object; the keyboard opens on release (OnUp), not
            // on press.
            _uiItem = GetComponent<tk2dUIItem>();
            _uiItem.OnUp += OpenKeyboard;

            if (_activeSprite != null)
            {
                _activeSprite.gameObject.SetActive(false);
            }
            if (_defaultSprite != null)
            {
                // Default and disabled sprites are kept mutually exclusive from the serialized
                // _enabled flag; the active sprite starts hidden until the keyboard opens.
                _defaultSprite.gameObject.SetActive(_enabled);
            }
            if (_disabledSprite != null)
            {
                _disabledSprite.gameObject.SetActive(!_enabled);
            }

            // A value already assigned before Start wins; otherwise the saved value for _saveKey
            // is loaded. Assigning through Text also clips, redraws and writes it back to
            // PlayerPrefs.
            if (GeneralUtil.IsNullOrEmpty(_internalString))
            {
                Text = PlayerPrefs.GetString(_saveKey, string.Empty);
            }
            else
            {
                Text = _internalString;
            }
        }

        private void OnDestroy()
        {
            // Start may not have run before destruction, so _uiItem can still be null here.
            if (_uiItem != null)
            {
                _uiItem.OnUp -= OpenKeyboard;
            }
        }

        public delegate void OnChangedHandler(SlicedInputField field);

        /// <summary>
        /// Assign this to know when the input field is changed
        /// </summary>
        public event OnChangedHandler OnChanged;

        /// <summary>
        /// Changing the key after Start does not reload the stored value; it only affects later
        /// saves.
        /// </summary>
        public string saveKey { get { return _saveKey; } set { _saveKey = value; } }
        [SerializeField]
        private string _saveKey = string.Empty;

        /// <summary>
        /// the max character count that will be input. Anything after this will be clipped.
        /// </summary>
        [SerializeField]
        private int _maxChars = 20;

        /// <summary>
        /// When drawing/displaying text, only this number of characters will be displayed. This is to prevent text spill outside the text container you can also see it as: Since the container is of
        /// fixed size. Only this number of characters will be able to be displayed.
        /// </summary>
        [SerializeField]
        private int _maxVisibleChars = 20;

        /// <summary>
        /// Store the text of this input field. Could either be clipped version or the full version
        /// </summary>
        private string _internalString = string.Empty;

        /// <summary>
        /// Keep track to the enabled state
        /// </summary>
        [SerializeField, HideInInspector]
        private bool _enabled = true;

        /// <summary>
        /// Get or Set whether the text is drawn using *
        /// </summary>
        public bool IsPasswordField
        {
            // Changing this does not redraw the current text; the mask applies on the next
            // assignment to Text.
            get { return _isPasswordField; }
            set { _isPasswordField = value; }
        }

        /// <summary>
        /// Get or Set the full text string. Will return the full text string, not the displayed string. Also, when setting, the setter will automatically clip and set whatever to be drawn.
        /// </summary>
        public string Text
        {
            get
            {
                return _internalString;
            }
            set
            {
                // Null is stored as an empty string, so the getter never returns null after any
                // assignment.
                string val = value == null ? string.Empty : value;
                // The full value is capped at _maxChars before it is saved or shown, so anything
                // past that length is lost, not only hidden.
                _internalString = GeneralUtil.Clip(val, _maxChars);
                // With an empty key nothing is persisted; otherwise every assignment writes and
                // flushes PlayerPrefs immediately.
                if (!GeneralUtil.IsNullOrEmpty(_saveKey))
                {
                    PlayerPrefs.SetString(_saveKey, _internalString);
                    PlayerPrefs.Save();
                }

                if (_isPasswordField)
                {
                    // One '*' per stored character, so the mask length reveals the text length.
                    StringBuilder builder = new StringBuilder(_internalString.Length);

                    for (int i = 0; i < _internalString.Length; i++)
                    {
                        builder.Append('*');
                    }

                    if (_textMesh != null)
                    {
                        // The sign of the limit passed to Clip flips while typing; the displayed
                        // text differs between editing and idle, and the cursor "|" is appended
                        // after clipping so it is never cut off.
                        _textMesh.text = GeneralUtil.Clip(builder.ToString(), (!_inputting ? _maxVisibleChars : -_maxVisibleChars), true) + (_showingIndicator ? "|" : string.Empty);
                    }
                }
                else
                {
                    if (_textMesh != null)
                    {
                        _textMesh.text = GeneralUtil.Clip(_internalString, (!_inputting ? _maxVisibleChars : -_maxVisibleChars), true) + (_showingIndicator ? "|" : string.Empty);
                    }
                }

                if (_placeholder != null)
                {
                    // The placeholder is visible exactly when the stored value is empty.
                    if (GeneralUtil.IsNullOrEmpty(_internalString))
                    {
                        _placeholder.gameObject.SetActive(true);
                    }
                    else
                    {
                        _placeholder.gameObject.SetActive(false);
                    }
                }
            }

        }
        private string previousInput;

        /// <summary>
        /// OnChanged fires at most once per frame, and only while the keyboard is open, by
        /// comparing against the previous frame's value.
        /// </summary>
        private void Update()
        {
            if (_inputting)
            {
                // Skips the first frame of input so opening the keyboard alone does not report a
                // change.
                if (previousInput != null)
                {
                    if (previousInput != _internalString)
                    {
                        if (OnChanged != null)
                        {
                            OnChanged(this);
                        }
                    }
                }
                // Kept across keyboard sessions and never reset, so a value changed while closed
                // is reported on the first frame of the next session.
                previousInput = _internalString + string.Empty;
            }
        }

        public TextMeshPro TextMesh
        {
            get { return _textMesh; }
            set { _textMesh = value; }
        }

        public LocalizedTextMeshPro Placeholder
        {
            get { return _placeholder; }
            set { _placeholder = value; }
        }

        public tk2dBaseSprite DefaultSprite
        {
            get { return _defaultSprite; }
            set { _defaultSprite = value; }
        }

        public tk2dBaseSprite ActiveSprite
        {
            get { return _activeSprite; }
            set { _activeSprite = value; }
        }

        public tk2dBaseSprite DisabledSprite
        {
            get { return _disabledSprite; }
            set { _disabledSprite = value; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // Sprites are switched only on an actual change, but text alpha is reapplied on
                // every assignment: full when enabled, half when disabled.
                if (_enabled != value)
                {
                    _enabled = value;
                    if (_defaultSprite != null)
                    {
                        _defaultSprite.gameObject.SetActive(_enabled);
                    }
                    if (_activeSprite != null)
                    {
                        // Disabling hides the active sprite even while the keyboard is open.
                        _activeSprite.gameObject.SetActive(false);
                    }
                    if (_disabledSprite != null)
                    {
                        _disabledSprite.gameObject.SetActive(!_enabled);
                    }
                }
                if (_textMesh != null)
                {
                    Color c = _textMesh.color;
                    c.a = _enabled ? 1f : 0.5f;
                    _textMesh.color = c;
                }
            }
        }

        /// <summary>
        /// Get or Set the key of the placeholder text
        /// </summary>
        public string PlaceholderText { get { return _placeholderText; } set { _placeholderText = value; } }

        /// <summary>
        /// Store the text which will be drawn as the placeholder
        /// </summary>
        [SerializeField]
        private string _placeholderText = string.Empty;

        /// <summary>
        /// Grab the text notification window if this class has one
        /// </summary>
        public UILegacyNotificationView UINotificationView { get { return _uiNotificationView; } set { _uiNotificationView = value; } }

        /// <summary>
        /// Get or Set whether to show or hide type of indicator
        /// </summary>
        public bool ShowingIndicator
        {
            get { return _showingIndicator; }
            set { _showingIndicator = value; }
        }

        public bool lowerCasePlaceHolderText = true;

        /// <summary>
        /// Bring up the keyboard
        /// </summary>
        private void OpenKeyboard()
        {
            // Disabled fields ignore taps; no sprites change and OnKeyboardOpened does not fire.
            if (_enabled == false)
            {
                return;
            }

            _inputting = true;
            // _placeholderText is a localization key; the translated text is what the keyboard
            // receives.
            string placeHolder = LanguageManager.Singleton.GetValue(_placeholderText);
            if (lowerCasePlaceHolderText)
            {
                placeHolder = placeHolder.ToLower();
            }
            // The field passes itself so the keyboard can write Text and call HandleKeyboardClose;
            // the same _maxChars limit is enforced there.
            Keyboard.Singleton.OpenKeyboard(this, placeHolder, _isPasswordField, false, _maxChars, keyboardType);

            if (_defaultSprite != null)
            {
                _defaultSprite.gameObject.SetActive(false);
            }
            if (_activeSprite != null)
            {
                _activeSprite.gameObject.SetActive(true);
            }
            if (OnKeyboardOpened != null)
            {
                OnKeyboardOpened();
            }
        }

        /// <summary>
        /// Close the input keyboard on demand
        /// </summary>
        public void CloseKeyboard()
        {
            // Only asks the keyboard to close; sprite and state reset happen in
            // HandleKeyboardClose.
            Keyboard.Singleton.CloseKeyboard();
        }

        /// <summary>
        /// When the keyboard has closed, restore the sprite displayed etc.
        /// </summary>
        public void HandleKeyboardClose()
        {
            if (_activeSprite != null)
            {
                _activeSprite.gameObject.SetActive(false);
            }
            if (_defaultSprite != null)
            {
                _defaultSprite.gameObject.SetActive(true);
            }

            if (_uiNotificationView != null)
            {
                _uiNotificationView.Close();
            }


            // Cleared before OnKeyboardClosed so handlers see the field as no longer inputting.
            _inputting = false;
            if (OnKeyboardClosed != null)
            {
                OnKeyboardClosed();
            }
        }

        /// <summary>
        /// Clears the current input
        /// </summary>
        public bool Clear()
        {
            // Clearing succeeds only while the default sprite is showing, i.e. not while the
            // keyboard is open; the return value tells the caller whether it happened.
            if (_defaultSprite != null && _defaultSprite.gameObject.activeSelf)
            {
                Text = string.Empty;
                return true;
            }
            return false;
        }
    }
}
