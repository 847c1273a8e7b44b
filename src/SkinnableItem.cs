/*
 * Tints the sprite, TextMeshPro and Image components on its own GameObject with a theme color
 * chosen by ColorType, multiplied by a per-item multiplier. Awake records the existing color as
 * the base. Start applies the theme and subscribes to ThemeManager.OnChange, and OnDestroy
 * unsubscribes. Items flagged for offline use get the disabled theme color when there is no
 * current user. Setting Type or ColorMultiplier reapplies the color at once.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalvanor.Thylacine.Commons.Util;
using TMPro;

public class SkinnableItem : MonoBehaviour {

	public enum ColorType {
		NONE,
		PRIMARY,
		SECONDARY,
		TERTIARY,
		/// <summary>
		/// These aliases share the values of PRIMARY, SECONDARY and NONE, so the switch treats them
		/// identically; NONE and Text fall through to the base color.
		/// </summary>
		BASE_1 = PRIMARY,
		Accent = SECONDARY,
		Text = NONE
	}

	[SerializeField] private bool _disableWhenOffline;

	[SerializeField] private ColorType _colorType = ColorType.PRIMARY;
	[SerializeField] private Color _colorMultiplier = Color.white;
	private Color _baseColor = Color.white;

	private bool _initialized = false;

    #region Unity lifecycle
    private void Awake() {

		tk2dBaseSprite[] sprites = GetComponents<tk2dBaseSprite>();
		foreach(tk2dBaseSprite sprite in sprites) {
			// With several component kinds present, later loops overwrite earlier ones, so an
			// Image's color wins over the others.
			_baseColor = sprite.color;
		}

		TextMeshPro[] labels = GetComponents<TextMeshPro>();
		foreach(TextMeshPro label in labels) {
			_baseColor = label.color;
		}

		TextMeshProUGUI[] labelsUI = GetComponents<TextMeshProUGUI>();
		foreach(TextMeshProUGUI label in labelsUI) {
			_baseColor = label.color;
		}

		Image[] images = GetComponents<Image>();
		foreach(Image image in images) {
			_baseColor = image.color;
		}

		// ApplyColor does nothing until this is set, so no tint is applied before the base color
		// is captured.
		_initialized = true;
	}

	private void Start() {
		ThemeChanged();

		ThemeManager.OnChange += ThemeChanged;
	}

	private void OnDestroy() {
		ThemeManager.OnChange -= ThemeChanged;
	}

	private void ThemeChanged() {

		// With no active theme, the current colors are left untouched.
		if(ThemeManager.Singleton.ActiveTheme != null) {

			if(_disableWhenOffline && BulldogAppManager.Singleton.Service.Services.CurrentUser == null) {
				ApplyColor(ThemeManager.Singleton.ActiveTheme.DisabledThemeColor);
				return;
			}

			switch(_colorType) {
				case ColorType.PRIMARY:
					ApplyColor(ThemeManager.Singleton.ActiveTheme.PrimaryThemeColor);
					break;

				case ColorType.SECONDARY:
					ApplyColor(ThemeManager.Singleton.ActiveTheme.SecondaryThemeColor);
					break;

				case ColorType.TERTIARY:
					ApplyColor(ThemeManager.Singleton.ActiveTheme.TertiaryThemeColor);
					break;

				default:
					ApplyColor(_baseColor);
					break;
			}
		}
	}
	#endregion

	#region API
	public void ApplyColor(Color c) {

		if(!enabled || !_initialized) {
			return;
		}

		tk2dBaseSprite[] sprites = GetComponents<tk2dBaseSprite>();
		foreach(tk2dBaseSprite sprite in sprites) {
			// Multiplication is per channel: (1,0.5,0,1) times (0.5,1,1,1) gives (0.5,0.5,0,1).
			sprite.color = c * _colorMultiplier;
		}

		TextMeshPro[] labels = GetComponents<TextMeshPro>();
		foreach(TextMeshPro label in labels) {
			label.color = c * _colorMultiplier;
		}

		TextMeshProUGUI[] labelsUI = GetComponents<TextMeshProUGUI>();
		foreach(TextMeshProUGUI label in labelsUI) {
			label.color = c * _colorMultiplier;
		}

		Image[] images = GetComponents<Image>();
		foreach(Image image in images) {
			image.color = c * _colorMultiplier;
		}
	}

	#endregion

	#region Getter / Setter
	public Color BaseColor {
		set {
			// Unlike the other setters, this does not reapply; the new base shows on the next
			// theme change or ThemeChanged call.
			_baseColor = value;
		}
		get {
			return _baseColor;
		}
	}

	public ColorType Type {
		set {
			_colorType = value;
			ThemeChanged();
		}
		get {
			return _colorType;
		}
	}

	public Color ColorMultiplier {
		set {
			_colorMultiplier = value;
			ThemeChanged();
		}
		get {
			return _colorMultiplier;
		}
	}
	#endregion
}
