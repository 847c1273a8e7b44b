/*
 * Sizes a canvas RectTransform in world units from a pixel width and height, dividing each by a
 * pixels-per-unit factor.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Canvas))]
public class CanvasPixelResolution : MonoBehaviour {
    
    [SerializeField]
    [HideInInspector]
    private float _pixelsPerUnit = 100f;

    [SerializeField]
    [HideInInspector]
    private float _width = 100f;

    [SerializeField]
    [HideInInspector]
    private float _height = 100f;

    /// <summary>
    /// Stores the pixel width and sets sizeDelta.x to it divided by PixelsPerUnit, leaving y
    /// unchanged; 1920 pixels at 100 per unit gives 19.2.
    /// </summary>
    public float Width
    {
        get { return _width; }
        set
        {
            _width = value;

            RectTransform transform = GetComponent<RectTransform>();
            transform.sizeDelta = new Vector2((_width / PixelsPerUnit), transform.sizeDelta.y);

        }
    }

    public float Height
    {
        get { return _height; }
        set
        {
            _height = value;

            RectTransform transform = GetComponent<RectTransform>();
            transform.sizeDelta = new Vector2(transform.sizeDelta.x, (_height / PixelsPerUnit));

        }
    }

    public float PixelsPerUnit
    {
        get { return _pixelsPerUnit; }
        set
        {
            // Reassigning Width and Height reruns their setters, so the rect is rescaled by the
            // new factor.
            _pixelsPerUnit = value;
            Width = Width;
            Height = Height;
        }

    }
}
