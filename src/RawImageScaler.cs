/*
 * Sizes this RectTransform from a width and height in texture pixels, divided by its own
 * PixelsPerUnit field, and can copy the result into a LayoutElement's min and preferred sizes.
 * ForceUpdate sets the AspectRatioFitter's ratio from the RawImage's texture. Setting
 * UseDefaultResolution to true feeds the texture's pixel size through the Width and Height
 * setters. Changing PixelsPerUnit or any layout flag does not resize anything by itself, so Width
 * or Height has to be set again afterwards.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Utility component that allows to scale an UI image using it's
/// virtual pixels.
/// e.g:
/// -> set _width = 150 and pixelsPerUnit = 100
/// -> Result: width = 1.5 world units
/// Source thread: http://forum.unity3d.com/threads/configurable-ui-imagecomponent-size.285747/
/// </summary>
[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(RawImage))]
[RequireComponent(typeof(AspectRatioFitter))]
public class RawImageScaler : MonoBehaviour
{
	[SerializeField][HideInInspector]
	bool _useWidthAsLayoutPreferredWidth = false;

	[SerializeField][HideInInspector]
	bool _useHeightAsLayoutPreferredHeight = false;

	[SerializeField][HideInInspector]
	bool _useDefaultResolution = true;

	[SerializeField][HideInInspector]
	float _pixelsPerUnit = 100f;

	[SerializeField][HideInInspector]
	float _width = 100f;

	[SerializeField][HideInInspector]
	float _height = 100f;

	[SerializeField][HideInInspector]
	bool _useWidthAsLayoutMinWidth = true;

	[SerializeField][HideInInspector]
	bool _useHeightAsLayoutMinHeight = true;

	public void ForceUpdate()
	{
		RawImage rawImage = GetComponent<RawImage>();
		AspectRatioFitter aspect = GetComponent<AspectRatioFitter>();
		// With no texture the fitter keeps its previous ratio.
		if (rawImage.texture != null)
		{
			// The 1f forces float division: a 1920 by 1080 texture gives about 1.78, where integer
			// division would give 1.
			aspect.aspectRatio = 1f * rawImage.texture.width / rawImage.texture.height;
		}
	}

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
				RawImage rawImage = GetComponent<RawImage>();
				// With no texture only the flag changes and the sizes are kept.
				if (rawImage.texture != null)
				{
					// Width is applied before Height, and each setter keeps the other axis of
					// sizeDelta.
					Width = rawImage.texture.width;
					Height = rawImage.texture.height;
				}
			}
		}
	}

	public float PixelsPerUnit 
	{
		get{return _pixelsPerUnit;}
		// Only stored here; call the Width and Height setters afterwards to apply the new divisor.
		set{_pixelsPerUnit = value;}
	}

	public float Width 
	{
		get{return _width;}
		set 
		{
			_width = value;
			RectTransform RT = GetComponent<RectTransform>();
			float scale = 1f;
			// Example: _width 150 with PixelsPerUnit 100 gives sizeDelta.x 1.5.
			RT.sizeDelta = new Vector2(_width / PixelsPerUnit * scale, RT.sizeDelta.y);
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
			RectTransform RT = GetComponent<RectTransform>();
			float scale = 1f;
			// Example: _height 200 with PixelsPerUnit 100 gives sizeDelta.y 2, and x is kept.
			RT.sizeDelta = new Vector2(RT.sizeDelta.x, _height/ PixelsPerUnit * scale);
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
