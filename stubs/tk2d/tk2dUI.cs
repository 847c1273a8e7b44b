// Stand-in for 2D Toolkit's text, camera and UI parts: tk2dTextMesh, tk2dFontData, tk2dCamera,
// tk2dCameraAnchor, tk2dUICamera and tk2dUIItem. Texts keep their strings; an anchor sits at its
// point of the camera's view; there is no pointer, so the host clicks an item with SimulateClick(),
// which raises the item's events as a press and release on it would.
using System;
using UnityEngine;

public class tk2dFontData : MonoBehaviour { }

[RequireComponent(typeof(MeshRenderer))]
public class tk2dTextMesh : MonoBehaviour
{
    [SerializeField] string _text = string.Empty;
    public tk2dFontData font;
    public Vector3 scale = Vector3.one;
    public TextAnchor anchor = TextAnchor.LowerLeft;
    public int maxChars = 16;
    public Color color = Color.white;
    public Color color2 = Color.white;
    public bool useGradient;
    public bool inlineStyling;
    public bool formatting;
    public int wordWrapWidth;

    /// <summary>The text; as in the toolkit, no more than maxChars characters are shown.</summary>
    public string text { get { return _text; } set { _text = value ?? string.Empty; } }

    public string FormattedText { get { return _text.Length > maxChars ? _text.Substring(0, maxChars) : _text; } }

    public void Commit() { }

    public void ForceBuild() { }
}

[RequireComponent(typeof(Camera))]
public class tk2dCamera : MonoBehaviour
{
    public int nativeResolutionWidth = 960;
    public int nativeResolutionHeight = 640;

    public Camera ScreenCamera { get { return GetComponent<Camera>(); } }
}

/// <summary>Keeps its transform at its anchor point of the camera's view, the view being the
/// camera's orthographic size high and the screen's aspect wide, plus the offset in pixels.</summary>
public class tk2dCameraAnchor : MonoBehaviour
{
    [SerializeField] tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.UpperLeft;
    public Vector2 AnchorOffsetPixels;
    public Camera AnchorCamera;

    public tk2dBaseSprite.Anchor AnchorPoint
    {
        get { return anchor; }
        set { anchor = value; UpdateTransform(); }
    }

    void Awake() { UpdateTransform(); }

    void Start() { UpdateTransform(); }

    void Update() { UpdateTransform(); }

    void UpdateTransform()
    {
        Camera cam = AnchorCamera != null ? AnchorCamera : GetComponentInParent<Camera>();
        if (cam == null || transform == null) return;
        float halfH = cam.orthographicSize, halfW = halfH * cam.aspect;
        int a = (int)anchor;
        float x = (a % 3 - 1) * halfW, y = (a / 3 - 1) * halfH;
        tk2dCamera tk = cam.GetComponent<tk2dCamera>();
        float unitsPerPixel = 2f * halfH / (tk != null && tk.nativeResolutionHeight > 0 ? tk.nativeResolutionHeight : Screen.height);
        Vector3 world = cam.transform.TransformPoint(new Vector3(x + AnchorOffsetPixels.x * unitsPerPixel, y + AnchorOffsetPixels.y * unitsPerPixel, 0f));
        transform.position = new Vector3(world.x, world.y, transform.position.z);
    }
}

/// <summary>The camera that the toolkit's UI raycasts through, with the layers it tests.</summary>
public class tk2dUICamera : MonoBehaviour
{
    [SerializeField] LayerMask raycastLayerMask = -1;

    public LayerMask FilteredMask { get { return raycastLayerMask; } }

    public Camera HostCamera { get { return GetComponent<Camera>(); } }

    public void AssignRaycastLayerMask(LayerMask mask) { raycastLayerMask = mask; }
}

/// <summary>A clickable item. OnDown, OnUp, OnClick and OnRelease (and their forms with the item)
/// fire for a press and release on it.</summary>
public class tk2dUIItem : MonoBehaviour
{
    public event Action OnDown, OnUp, OnClick, OnRelease;
    public event Action<tk2dUIItem> OnDownUIItem, OnUpUIItem, OnClickUIItem, OnReleaseUIItem;

    public bool IsPressed { get; private set; }

    /// <summary>A click: press then release on the item, when it is enabled and active and its
    /// layer is one that a UI camera raycasts (where there is a UI camera). Returns whether the
    /// click was taken. A fault in a handler is logged, as the UI manager does.</summary>
    public bool SimulateClick()
    {
        if (!isActiveAndEnabled) return false;
        tk2dUICamera[] cameras = FindObjectsOfType<tk2dUICamera>();
        if (cameras.Length > 0 && !System.Array.Exists(cameras, c => c.isActiveAndEnabled && (c.FilteredMask & (1 << gameObject.layer)) != 0)) return false;
        Raise(() =>
        {
            IsPressed = true;
            if (OnDown != null) OnDown();
            if (OnDownUIItem != null) OnDownUIItem(this);
        });
        Raise(() =>
        {
            IsPressed = false;
            if (OnUp != null) OnUp();
            if (OnUpUIItem != null) OnUpUIItem(this);
            if (OnClick != null) OnClick();
            if (OnClickUIItem != null) OnClickUIItem(this);
            if (OnRelease != null) OnRelease();
            if (OnReleaseUIItem != null) OnReleaseUIItem(this);
        });
        return true;
    }

    static void Raise(Action action)
    {
        try { action(); }
        catch (Exception e) { Debug.LogException(e); }
    }
}
