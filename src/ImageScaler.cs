/*
 * Sizes this RectTransform from a width and height given in sprite pixels by dividing them by the
 * Image's pixelsPerUnit, and can copy the result into a LayoutElement's min and preferred sizes.
 * Setting Width or Height recomputes sizeDelta at once. Setting UseDefaultResolution to true feeds
 * the sprite's rect size through those same setters. The four layout flags are read only inside
 * the setters, so changing a flag takes effect the next time Width or Height is set.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Utility component that allows to scale an UI image using it's
/// virtual pixels.
/// e.g:
/// -> set _width = 150 and sprite.PixelsPerUnit = 100
/// -> Result: width = 1.5 world units
///   Source thread: http://forum.unity3d.com/threads/configurable-ui-imagecomponent-size.285747/
/// </summary>
[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Image))]
public class ImageScaler : MonoBehaviour 
{
	[SerializeField][HideInInspector]
	bool _useWidthAsLayoutPreferredWidth = false;
	
	[SerializeField][HideInInspector]
	bool _useHeightAsLayoutPreferredHeight = false;

	[SerializeField][HideInInspector]
	bool _useDefaultResolution = true;

	[SerializeField][HideInInspector]
	float _width = 100f;

	[SerializeField][HideInInspector]
	float _height = 100f;

	[SerializeField][HideInInspector]
	bool _useWidthAsLayoutMinWidth = true;

	[SerializeField][HideInInspector]
	bool _useHeightAsLayoutMinHeight = true;

	public bool UseDefaultResolution
	{
		get{return _useDefaultResolution;}
		set
		{
			_useDefaultResolution = value;
			//If you wanted to scale the image down, feed it with the proper values
			//whether Unity is flat scaling it size. Then _useDefaultResolution = false
			if (_useDefaultResolution) 
			{
				Image image = GetComponent<Image>();
				// With no sprite only the flag changes, and the current sizes are kept.
				if (image.sprite != null)
				{
					// Width runs before Height, and each setter keeps the other axis of sizeDelta,
					// so both axes end up from the sprite rect.
					Width = image.sprite.rect.width;
					Height = image.sprite.rect.height;
				}
			}
		}
	}

	public float Width 
	{
		get{return _width;}
		set 
		{
			_width = value;
			Image image = GetComponent<Image>();
			RectTransform RT = GetComponent<RectTransform>();
			float scale = 1f;
			// Example: _width 150 with pixelsPerUnit 100 gives sizeDelta.x 1.5, and scale 1 leaves
			// that unchanged; the y axis keeps its current value.
			RT.sizeDelta = new Vector2(_width / image.pixelsPerUnit * scale, RT.sizeDelta.y);
			// LayoutElement is optional; without one only sizeDelta changes.
			LayoutElement le = GetComponent<LayoutElement>();
			if(_useWidthAsLayoutMinWidth && le != null)
			{
				le.minWidth = RT.sizeDelta.x;
			}
			if(_useWidthAsLayoutPreferredWidth && le != null)
			{
				le.preferredWidth = RT.sizeDelta.x;
			}
		}
	}

	public float Height 
	{
		get{return _height;}
		set 
		{
			_height = value;
			Image image = GetComponent<Image>();
			RectTransform RT = GetComponent<RectTransform>();
			float scale = 1f;
			// Example: _height 50 with pixelsPerUnit 100 gives sizeDelta.y 0.5, and x is kept.
			RT.sizeDelta = new Vector2(RT.sizeDelta.x, _height/ image.pixelsPerUnit * scale);
			LayoutElement le = GetComponent<LayoutElement>();
			if(_useHeightAsLayoutMinHeight && le != null)
			{
				le.minHeight = RT.sizeDelta.y;
			}
			if(_useHeightAsLayoutPreferredHeight && le != null)
			{
				le.preferredHeight = RT.sizeDelta.y;
			}
		}
	}
	public bool UseWidthAsLayoutMinWidth
	{
		get { return _useWidthAsLayoutMinWidth;}
		set { _useWidthAsLayoutMinWidth = value;}
	}
	public bool UseHeightAsLayoutMinHeight
	{
		get { return _useHeightAsLayoutMinHeight;}
		set { _useHeightAsLayoutMinHeight = value;}
	}

	public bool UseWidthAsLayoutPreferredWidth
	{
		get { return _useWidthAsLayoutPreferredWidth;}
		set { _useWidthAsLayoutPreferredWidth = value;}
	}
	public bool UseHeightAsLayoutPreferredHeight
	{
		get { return _useHeightAsLayoutPreferredHeight;}
		set { _useHeightAsLayoutPreferredHeight = value;}
	}
}
