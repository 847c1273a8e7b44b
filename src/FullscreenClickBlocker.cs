/*
 * Resizes the 3D BoxCollider and the BoxCollider2D found by GetComponentInChildren so that both
 * span the rectangle reaching out to the upper-right camera anchor. Clicks anywhere in that area
 * then hit this object.
 */
using UnityEngine;

public class FullscreenClickBlocker : Jalvanor.Thylacine.Commons.View.FullScreenBorder
{
	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
		
        // The anchor's local position serves as a half-extent. Each size is twice that value times
        // TARGET_HEIGHT, so if x were 0.5 and TARGET_HEIGHT were 100, the width would be 100.
        tk2dCameraAnchor upperRightAnchor = GetUpperRightAnchor ();
		(this.GetComponent<BoxCollider> ()).size = new Vector2(2 * upperRightAnchor.transform.localPosition.x * (float)Jalvanor.Thylacine.Commons.Managers.ResourceManager.TARGET_HEIGHT, 2 * upperRightAnchor.transform.localPosition.y * (float)Jalvanor.Thylacine.Commons.Managers.ResourceManager.TARGET_HEIGHT);
		(this.GetComponent<BoxCollider> ()).center = new Vector2(upperRightAnchor.transform.localPosition.x, upperRightAnchor.transform.localPosition.y);
		
		
		// BoxCollider2D has offset where BoxCollider has center. GetComponentInChildren also
		// checks this object itself first.
		this.GetComponentInChildren<BoxCollider2D>().size = new Vector2 (2 * upperRightAnchor.transform.localPosition.x * (float)Jalvanor.Thylacine.Commons.Managers.ResourceManager.TARGET_HEIGHT, 2 * upperRightAnchor.transform.localPosition.y * (float)Jalvanor.Thylacine.Commons.Managers.ResourceManager.TARGET_HEIGHT);
		this.GetComponentInChildren<BoxCollider2D> ().offset = new Vector2 (upperRightAnchor.transform.localPosition.x, upperRightAnchor.transform.localPosition.y);
		
	}

    void IgnoreClicksForBackgroundLayers() {
    }
	
}
