/*
 * Drives a cutoff value on a tk2d sprite's material, either set directly or changed by a step, and
 * always kept between 0 and 1.
 */
using UnityEngine;

public class CountDown : MonoBehaviour
{
	public Material _mat;
	public Color _color;
	private tk2dSprite _sprite;
	private float _cutoff;
	
	// Use this for initialization
	private void Init()
	{
		// Runs lazily from the first cutoff call and gives the sprite's material the shader of
		// _mat and the color _color. Reading Renderer.material gives this renderer its own
		// material instance.
		_sprite = this.gameObject.GetComponent<tk2dSprite>();
		if (_sprite != null)
		{
			_sprite.gameObject.SetActive(true);
			_sprite.GetComponent<Renderer>().material.shader = _mat.shader;
			_sprite.GetComponent<Renderer>().material.color = _color;
		}
	}

	public void SetCutoff(float co)
	{
		if(_sprite == null)
		{
			this.Init();
		}
		
		if (_sprite != null){
			_cutoff = Mathf.Clamp(co, 0, 1);
			_sprite.GetComponent<Renderer>().material.SetFloat("_Cutoff", _cutoff);
		}
		else
		{
			DebugConsole.LogError("Trying to set cutoff, but sprite == null");
		}
	}

	public void AddCutoff(float co)
	{
		if(_sprite == null)
		{
			this.Init();
		}
		
		if (_sprite != null){
			// Steps add to the stored value, so 0.9 plus 0.3 is clamped to 1.
			_cutoff = Mathf.Clamp(_cutoff + co, 0, 1);
			_sprite.GetComponent<Renderer>().material.SetFloat("_Cutoff", _cutoff);
		}
		else
		{
			DebugConsole.LogError("Trying to set cutoff, but sprite == null");
		}
	}
}
