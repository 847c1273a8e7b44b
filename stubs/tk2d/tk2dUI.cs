// Stand-in for 2D Toolkit's text, camera and UI parts: tk2dTextMesh, tk2dFontData, tk2dCamera,
// tk2dCameraAnchor, tk2dUICamera and tk2dUIItem. Texts keep their strings; an anchor sits at its
// point of the camera's view; there is no pointer, so the host clicks an item with SimulateClick(),
// which raises the item's events (and sends its click message) as a press and release on it would.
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
    /// <summary>How many characters the mesh shows.</summary>
    public int maxChars = 16;
    public Color color = Color.white;

    public string text { get { return _text; } set { _text = value ?? string.Empty; } }

    public void Commit() { }
}

[RequireComponent(typeof(Camera))]
public class tk2dCamera : MonoBehaviour
{
    public int nativeResolutionWidth = 960;
    public int nativeResolutionHeight = 640;
}

/// <summary>Keeps its transform at its anchor point of the view of the camera that it is under,
/// the view being twice the camera's orthographic size high and the screen's aspect wide.</summary>
public class tk2dCameraAnchor : MonoBehaviour
{
    [SerializeField] tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.UpperLeft;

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
        Camera cam = GetComponentInParent<Camera>();
        if (cam == null) return;
        float halfH = cam.orthographicSize, halfW = halfH * cam.aspect;
        int a = (int)anchor;
        Vector3 world = cam.transform.TransformPoint(new Vector3((a % 3 - 1) * halfW, (a / 3 - 1) * halfH, 0f));
        transform.position = new Vector3(world.x, world.y, transform.position.z);
    }
}

/// <summary>The camera that the toolkit's UI raycasts through, with the layers it tests.</summary>
public class tk2dUICamera : MonoBehaviour
{
    [SerializeField] LayerMask raycastLayerMask = -1;

    public LayerMask FilteredMask { get { return raycastLayerMask; } }

    public void AssignRaycastLayerMask(LayerMask mask) { raycastLayerMask = mask; }
}

/// <summary>A clickable item: OnDown fires when it is pressed, OnUp and OnClick when the press is
/// released on it.</summary>
public class tk2dUIItem : MonoBehaviour
{
    public event Action OnDown, OnUp, OnClick;
    /// <summary>The object that a click is also sent to by name (a scene's wiring).</summary>
    public GameObject sendMessageTarget = null;
    public string SendMessageOnClickMethodName = "";

    /// <summary>A click: press then release on the item, when it is enabled and active and its
    /// layer is one that a UI camera raycasts (where there is a UI camera). Returns whether the
    /// click was taken. A fault in a handler is logged, as the UI manager does.</summary>
    public bool SimulateClick()
    {
        if (!isActiveAndEnabled) return false;
        tk2dUICamera[] cameras = FindObjectsOfType<tk2dUICamera>();
        if (cameras.Length > 0 && !System.Array.Exists(cameras, c => c.isActiveAndEnabled && (c.FilteredMask & (1 << gameObject.layer)) != 0)) return false;
        Raise(() => { if (OnDown != null) OnDown(); });
        Raise(() =>
        {
            if (OnUp != null) OnUp();
            if (OnClick != null) OnClick();
            if (sendMessageTarget != null && SendMessageOnClickMethodName.Length > 0) sendMessageTarget.SendMessage(SendMessageOnClickMethodName, this, SendMessageOptions.RequireReceiver);
        });
        return true;
    }

    static void Raise(Action action)
    {
        try { action(); }
        catch (Exception e) { Debug.LogException(e); }
    }
}
