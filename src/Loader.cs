using UnityEngine;

/// <summary>
/// On Awake it places _count clones of the template sprite evenly on a circle of _radius and gives
/// each a staggered phase, so their pulses chase around the ring. It then hides the template.
/// </summary>
public class Loader : MonoBehaviour {

	public tk2dBaseSprite _backgroundSprite;
	
	public LoaderSprite _loaderSprite;

	
	public int _count = 12;
	public Color _color = Color.white;
	public float _radius = 1.0f;
	public float _speed = 360.0f;
	
	void Awake() {
		for (int i = 0; i < _count; i++) {
			var o = Instantiate(_loaderSprite.gameObject, Vector3.zero, Quaternion.identity);
			o.transform.parent = transform;
			o.transform.localScale = Vector3.one;
			// The angle is 2π·i/_count, so 12 clones sit 30 degrees apart.
			o.transform.localPosition = new Vector3(Mathf.Cos(2.0f * Mathf.PI * (1.0f * i / _count)) * _radius, Mathf.Sin(2.0f * Mathf.PI * (1.0f * i / _count)) * _radius, 0.0f);
			var child = o.GetComponent<LoaderSprite>();
			// Phases run from 1/_count up to 1, and 1 acts like 0 under Repeat.
			child.Offset = 1.0f * (i + 1) / _count;
			child.Speed = _speed;
			child.Color = _color;
		}
		
		_loaderSprite.gameObject.SetActive(false);
	}
}
