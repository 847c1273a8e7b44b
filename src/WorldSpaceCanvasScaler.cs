/*
 * Sizes a world-space canvas RectTransform: setting Width, Height or Retina stores the value and
 * recomputes the size and scale.
 */
using UnityEngine;
using UnityEngine.Events;
using Jalvanor.Thylacine.Commons.Util;

public class WorldSpaceCanvasScaler : MonoBehaviour
{

	[SerializeField, HideInInspector]
	private bool _retina = false;
	[SerializeField, HideInInspector]
	private float _width = 100;
	[SerializeField, HideInInspector]
	private float _height = 100;

	public bool Retina
	{
		get { return _retina; }
		set
		{
			_retina = value;
			this.UpdateTransform();
		}
	}

	public float Width
	{
		get { return _width; }
		set
		{
			_width = value;
			this.UpdateTransform();
		}
	}

	public float Height
	{
		get { return _height; }
		set
		{
			_height = value;
			this.UpdateTransform();
		}
	}

	private void UpdateTransform()
	{
		// A zero width or height leaves the transform untouched.
		if (_width != 0 && _height != 0)
		{
			RectTransform rtf = GetComponent<RectTransform>();
			// Retina doubles the rect size, and the scale divides by that doubled size, so the
			// world extent stays PixelsToUnits(_width) either way. For example, _width 100 gives
			// sizeDelta 200 and scale PixelsToUnits(100)/200.
			float width = (Retina) ? _width * 2.0f : _width;
			float height = (Retina) ? _height * 2.0f : _height;
			rtf.sizeDelta = new Vector2(width, height);

			float scale = GeneralUtil.PixelsToUnits(_width) / width;
			rtf.localScale = new Vector3(scale, scale, scale);
		}
	}
}
