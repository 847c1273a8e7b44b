using UnityEngine;

/// <summary>
/// Each frame the sprite shrinks from full size towards zero and then jumps back. The phase is
/// (time·speed/360 + offset) mod 1, so a speed of 360 gives one cycle per second.
/// </summary>
public class LoaderSprite : MonoBehaviour {

	private float _offset;
	
	[SerializeField]
	private float _speed = 360.0f;

	void Update() {
		float scale = Mathf.Repeat(Time.time * _speed / 360.0f + _offset, 1.0f);
		// The z scale works out to 0.
		gameObject.transform.localScale = Vector3.one - new Vector3(scale, scale, 1);
	}

	public float Speed { get { return _speed; } set { _speed = value; } }

	public float Offset { get { return _offset; } set { _offset = value; } }

	/// <summary>
	/// Reads and writes the tk2dSprite on this same object.
	/// </summary>
	public Color Color {
		get { return GetComponent<tk2dSprite>().color; }
		set { GetComponent<tk2dSprite>().color = value; }
	}
}
