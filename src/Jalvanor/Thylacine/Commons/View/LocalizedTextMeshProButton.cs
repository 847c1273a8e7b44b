/*
 * Drives a tk2d button whose label is a LocalizedTextMeshPro in a child. Start caches the label,
 * sprite and UI item, pushes the serialized key and args to the label, and hooks a click sound
 * when ClickSoundPath is set. The Enabled property holds the shared state: it toggles the UI item,
 * dims or restores the label and sprite, and switches the optional enabled and disabled
 * containers. Lazy getters re-find components whenever the cached references are null, so the
 * setters also work before Start has run.
 */
using System;
using UnityEngine;
using Object=UnityEngine.Object;

using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;

namespace Jalvanor.Thylacine.Commons.View {
	
	[ExecuteInEditMode]
	public class LocalizedTextMeshProButton : MonoBehaviour {
		
		[SerializeField]
		protected string key;
		
		[SerializeField]
		protected string[] args;
		
		[SerializeField, HideInInspector]
		LocalizedTextMeshPro _textMesh;
		[SerializeField, HideInInspector]
		tk2dBaseSprite _baseSprite;
		[SerializeField, HideInInspector]
		tk2dUIItem _uiItem;
		
		[SerializeField]
		GameObject _enabledContainer;
		[SerializeField]
		GameObject _disabledContainer;
		
		[SerializeField]
		private UILegacyNotificationView _uiNotificationView;
		
		
		public string ClickSoundPath = string.Empty;
		

		// We can use that in the inspector, but feel free to change to just bool if desired.
		[SerializeField, HideInInspector]
		bool _enabled = true;
		Color _previousEnabledColor = Color.white;
		
		// Use this for initialization
		protected virtual void Awake () {
			
		}
		
		// Use this for initialization
		protected virtual void Start () {
			
			_textMesh = GetComponentInChildren<LocalizedTextMeshPro>();
			_baseSprite = GetComponent<tk2dBaseSprite>();
			_uiItem = GetComponent<tk2dUIItem>();
			
			// Assigning the stored value back leaves the inequality check false, so at Start only
			// the container activation runs and the colours are not touched.
			Enabled = _enabled;		
			
			LocalizedTextMesh.Key = key;
			LocalizedTextMesh.Args = args;
			
			
			// The handler is subscribed only here, so a ClickSoundPath assigned after Start never
			// gets one.
			if (_uiItem != null && GeneralUtil.IsNotNullOrEmpty(ClickSoundPath)) {
				_uiItem.OnClick += HandleOnClick;	
			}
		}
		
		private void HandleOnClick()
		{
			// Plays nothing while the button is disabled.
			if (Enabled) {
				AudioManager.Instance.ChannelInterface.Play(ClickSoundPath, null);
			}
		}
	
		protected virtual void OnDestroy()
		{
		}
		
		// Update is called once per frame
		protected virtual void Update () {
		}
		
		protected virtual void OnEnable () {
		}
		
		protected virtual void OnDisable () {
		}
		
		public bool Enabled {
			get { 
				return _enabled;
			}
			set {							
				if (_enabled != value) {
					_enabled = value;	
					
					UIItem.enabled = _enabled;	
	
					if (_enabled) {
						Color textColor = TextMesh.color;						
						textColor.a = 1;										
						TextMesh.color = textColor;
						
						BaseSprite.color = _previousEnabledColor;
					}
					else
					{
						// The sprite colour is saved before dimming so that enabling can restore
						// it exactly. With sprite alpha 1 the sprite drops to 0.5 and the label to
						// a fixed 0.5. Re-enabling sets the label alpha to 1 rather than to its
						// earlier value.
						_previousEnabledColor = BaseSprite.color;
						
						Color textColor = TextMesh.color;						
						textColor.a = 0.5f;										
						TextMesh.color = textColor;
						
						Color spriteColor = _previousEnabledColor;
						spriteColor.a = spriteColor.a/2;
						BaseSprite.color = spriteColor;
					}
				}
				
				// The containers are updated on every assignment, even when the value did not
				// change.
				if (_enabledContainer != null) {
					_enabledContainer.SetActive(_enabled);
				}
				if (_disabledContainer != null) {
					_disabledContainer.SetActive(!_enabled);
				} 
			}
		}
		
		public string Key { 
			get { 
				return key;
			}
			set {
				key = value;
				LocalizedTextMesh.Key = key;
			}
		}
		public string[] Args { 
			get { 
				return args;
			}
			set {
				args = value;
				LocalizedTextMesh.Args = args;
			}
		}
		
		public LocalizedTextMeshPro LocalizedTextMesh {
			get {
				if (_textMesh == null) {
					_textMesh = GetComponentInChildren<LocalizedTextMeshPro>();
				}
				return _textMesh;
			}
			set {
				_textMesh = value;
			}
		}
		
		/// <summary>
		/// Shares the cached _textMesh with LocalizedTextMesh and returns its underlying
		/// TextMeshPro, which the Enabled setter recolours.
		/// </summary>
		public TMPro.TextMeshPro TextMesh {
			get {
				if (_textMesh == null) {
					_textMesh = GetComponentInChildren<LocalizedTextMeshPro>();
				}
				return _textMesh.TextMeshObj;
			}
		}	
		
		public tk2dBaseSprite BaseSprite {
			get {
				if (_baseSprite == null) {
					_baseSprite = GetComponent<tk2dBaseSprite>();
				}
				return _baseSprite;
			}
			set {
				_baseSprite = value;
			}
		}
		
		public tk2dUIItem UIItem {
			get {
				if (_uiItem == null) {
					_uiItem = GetComponent<tk2dUIItem>();
				}
				return _uiItem;
			}
		}
		
		
		public UILegacyNotificationView UINotificationView {
			get { 
				return _uiNotificationView;
			}
			set {
				_uiNotificationView = value;
			}
		}
	}
}
