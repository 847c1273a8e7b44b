/*
 * Lazily creates a persistent singleton that drives the touch-screen keyboard for one
 * SlicedInputField at a time. OpenKeyboard stores the field and options and opens the keyboard.
 * Update then polls it every frame: it copies text into the field, applies the character limit,
 * blinks the indicator, and once the keyboard area appears, tweens the main camera so the field is
 * not covered. OnKeyboardDone pushes the final text, tells the field, clears the session state,
 * fires the callback, and tweens the camera back to its recorded y.
 */
using UnityEngine;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.View;
using Jalvanor.Thylacine.Commons.Util;

public delegate void KeyboardCallback();

namespace Jalvanor.Thylacine.Commons.View
{
	/// <summary>
	/// Keyboard behaviour
	/// </summary>
	public class Keyboard : MonoBehaviour
	{


		#region Singleton
		private static Keyboard _instance = null;
		/// <summary>
		/// The host GameObject is created when the class is first initialised, and the component is
		/// added on first access to Singleton.
		/// </summary>
		private static GameObject _keyboard = new GameObject("Keyboard");

		public static Keyboard Singleton 
		{
			get
			{
				if(_instance == null)
				{
					if(_keyboard == null)
					{
						return null;
					}
					
					_instance = _keyboard.AddComponent<Keyboard>();
					// Keeps the keyboard object alive across scene loads.
					DontDestroyOnLoad(_keyboard);
				}
				
				return _instance;
			}
		}
		#endregion Singleton

		public event KeyboardCallback _callback = null;
		private string _placeholderText = string.Empty;

		private TouchScreenKeyboard _touchScreenKeyboard = null;
		private SlicedInputField _inputTextField = null;
		private bool _clipping = false;
		private int _clipAmount = 0;
		private bool _showingIndicator = false;
		private bool _keyboardOpened;
		private Vector3 _cameraPreviousPosition = Vector3.zero;
		
		private Keyboard()
		{
		}
		
		public void OpenKeyboard(SlicedInputField textField, string placeholderText, bool clearText = true, int maxCharacters = 0)
		{
			OpenKeyboard(textField, placeholderText, false, clearText, maxCharacters, TouchScreenKeyboardType.Default);
		}
		
		public void OpenKeyboard(SlicedInputField textField, string placeholderText, bool isPassword, bool clearText = true, int maxCharacters = 0, TouchScreenKeyboardType keyType = TouchScreenKeyboardType.Default)
		{
			if(_touchScreenKeyboard != null && _touchScreenKeyboard.active)
			{
				// Ending the active session resets _cameraPreviousPosition to zero. It is saved
				// and restored here so the new session returns the camera to the original resting
				// y, not to a panned position.
				Vector3 restPosition = _cameraPreviousPosition;
				OnKeyboardDone();
				_cameraPreviousPosition = restPosition;
			}

			gameObject.SetActive (true);

			_inputTextField = textField;
			_placeholderText = placeholderText;
			if(clearText)
			{
				_inputTextField.Text = string.Empty;
			}
			
			// A limit of zero or less turns clipping off.
			if(maxCharacters > 0)
			{
				_clipping = true;
				_clipAmount = maxCharacters;
			}
			else
			{
				_clipping = false;
			}
			
			// The arguments are text, type, autocorrection off, single line, secure when
			// isPassword, alert off, and placeholder.
			_touchScreenKeyboard = TouchScreenKeyboard.Open(_inputTextField.Text, keyType, false, false, isPassword, false, _placeholderText);
		}
		
		public void CloseKeyboard()
		{
			if(_touchScreenKeyboard != null)
			{
				_touchScreenKeyboard.active = false;
			}
		}

		private void Update()
		{
			// The indicator is on during the second half of every second.
			_showingIndicator = Mathf.Repeat(Time.time, 1f) >= .5f;

			if (_touchScreenKeyboard != null)
			{
				// CloseKeyboard ends the session through the !active check.
				if (_touchScreenKeyboard.done || _touchScreenKeyboard.wasCanceled || !_touchScreenKeyboard.active)
				{
					OnKeyboardDone();
				}
				else
				{
					// A non-empty area means the keyboard is now visible. _keyboardOpened limits
					// the camera adjustment to once per session.
					if(TouchScreenKeyboard.area != new Rect(0,0,0,0) && !_keyboardOpened)
					{
						_keyboardOpened = true;
						// Zero marks "not recorded", so a position carried over from OpenKeyboard
						// is kept.
						if(_cameraPreviousPosition == Vector3.zero)
						{
							_cameraPreviousPosition = Camera.main.transform.position;
						}
						// Converts the keyboard's pixel rect into units measured from the screen
						// centre, with the vertical axis negated. x and y come from the rect's
						// origin corner, and z and w come from the opposite corner.
						Vector4 keyboardRect = new Vector4(GeneralUtil.PixelsToUnits(TouchScreenKeyboard.area.x - Screen.width / 2, AppManager.Retina), GeneralUtil.PixelsToUnits(-(TouchScreenKeyboard.area.y - Screen.height / 2), AppManager.Retina), GeneralUtil.PixelsToUnits(TouchScreenKeyboard.area.x + TouchScreenKeyboard.area.width - Screen.width / 2, AppManager.Retina), GeneralUtil.PixelsToUnits(-(TouchScreenKeyboard.area.y + TouchScreenKeyboard.area.height - Screen.height / 2), AppManager.Retina));

						// LimitCanvas
						Vector4 boundRect = GeneralUtil.GetDataRect(_inputTextField.gameObject, true, false, false);
						// Example: with w -2, keyboard y -1, keyboard w -4 and previous camera y
						// 0, the target is max(min(-1, -2), 0 - 1 - 0.5) = -1.5. Stop cancels any
						// running camera tween first.
						if(boundRect.w < keyboardRect.y + 0.25f)
						{
							iTween.Stop(Camera.main.gameObject);
							iTween.MoveTo(Camera.main.gameObject, iTween.Hash("y", Mathf.Max(Mathf.Min(boundRect.w - keyboardRect.y, keyboardRect.w / 2), _cameraPreviousPosition.y + boundRect.w - keyboardRect.y - 0.5f), "time", 0.3f, "easetype", iTween.EaseType.linear));
						}
					}

					if (_clipping && _touchScreenKeyboard.text.Length > _clipAmount)
					{
						// The clipped text is written back to the keyboard, so what the user sees
						// matches the limit.
						_touchScreenKeyboard.text = _touchScreenKeyboard.text.Substring(0, _clipAmount);
					}

					_inputTextField.ShowingIndicator = _showingIndicator;
					_inputTextField.Text = _touchScreenKeyboard.text;
				}
			}
		}

		private void OnKeyboardDone()
		{
			// The final text is copied before the references are cleared. Clearing
			// _touchScreenKeyboard stops Update from polling.
			_inputTextField.ShowingIndicator = false;
			_inputTextField.Text = _touchScreenKeyboard.text;
			_inputTextField.HandleKeyboardClose ();

			_inputTextField = null;
			_touchScreenKeyboard = null;
			_placeholderText = string.Empty;
			
			if(_callback != null)
			{
				_callback();
			}		

			// The camera is tweened back whenever the keyboard area appeared this session, whether
			// or not a pan happened.
			if(_keyboardOpened)
			{
				iTween.Stop(Camera.main.gameObject);
				iTween.MoveTo(Camera.main.gameObject, iTween.Hash("y", _cameraPreviousPosition.y, "time", 0.3f, "easetype", iTween.EaseType.linear));
				_keyboardOpened = false;
			}
			_cameraPreviousPosition = Vector3.zero;

		}
	}
}
