/*
 * Slides a tile between three anchor objects with iTween: SetStartPosition puts it at the left or
 * right anchor, MoveIn tweens it to the center, and MoveOut carries it on to the opposite side.
 * Each target is the anchor's child sharing this object's name, falling back to the anchor itself,
 * and clicks can play a sound.
 */
using UnityEngine;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;

public class TileObject : MonoBehaviour 
{
	[HideInInspector]
	public GameObject AnchorToObjectLeft;
	[HideInInspector]
	public GameObject AnchorToObjectCenter;
	[HideInInspector]
	public GameObject AnchorToObjectRight;
	public float DelayFactor;
	public bool StartAtLeftSide = true;
	public float TweenTime = 0.5f;
	public string ClickSoundPath = string.Empty;
	
	/// <summary>
	/// The click sound is hooked up only here, when a tk2dUIItem exists and ClickSoundPath is
	/// non-empty, so setting the path after Awake has no effect.
	/// </summary>
	private void Awake () 
	{
		tk2dUIItem item = GetComponent<tk2dUIItem>();
		if(item != null && GeneralUtil.IsNotNullOrEmpty(ClickSoundPath))
		{
			item.OnClick += TileOnClick;
		}
	}

	private void TileOnClick()
	{
		MonoSingleton<AudioManager>.Instance.ChannelInterface.Play(ClickSoundPath, null);
	}
	
	public void SetStartPosition()
	{
		if(StartAtLeftSide)
		{
			Transform desiredPosition = AnchorToObjectLeft.transform.Find(gameObject.name);
			if(desiredPosition == null)
			{
				desiredPosition = AnchorToObjectLeft.transform;
			}
			gameObject.transform.position = desiredPosition.position;
		}
		else
		{
			Transform desiredPosition = AnchorToObjectRight.transform.Find(gameObject.name);
			if(desiredPosition == null)
			{
				desiredPosition = AnchorToObjectRight.transform;
			}
			gameObject.transform.position = desiredPosition.position;
		}
	}
	
	public float MoveIn()
	{
		// The delay grows with DelayFactor so tiles can stagger: DelayFactor 4 gives 0.2 s, and
		// MoveIn returns 0.5 + 0.2 = 0.7 s with the default TweenTime, letting callers wait for
		// the slowest tile.
		float delay = DelayFactor/20;
		
		Transform desiredPosition = AnchorToObjectCenter.transform.Find(gameObject.name);
		if(desiredPosition == null)
		{
			desiredPosition = AnchorToObjectCenter.transform;
		}
		// iTween invokes MoveInComplete by name when the tween ends.
		iTween.MoveTo(gameObject, iTween.Hash("position", desiredPosition.position, "time", TweenTime, "easetype", iTween.EaseType.linear, "delay", delay, "oncomplete", "MoveInComplete"));
		
		return TweenTime + delay;
	}
	
	private void MoveInComplete()
	{
	}
	
	public float MoveOut()
	{
		float delay = DelayFactor/20;
		
		// The tile leaves on the side opposite where it started, so a left-starting tile exits to
		// the right.
		if(StartAtLeftSide)
		{
			Transform desiredPosition = AnchorToObjectRight.transform.Find(gameObject.name);
			if(desiredPosition == null)
			{
				desiredPosition = AnchorToObjectRight.transform;
			}
			iTween.MoveTo(gameObject, iTween.Hash("position", desiredPosition.position, "time", TweenTime, "easetype", iTween.EaseType.linear, "delay", delay, "oncomplete", "MoveOutComplete"));
		}
		else
		{
			Transform desiredPosition = AnchorToObjectLeft.transform.Find(gameObject.name);
			if(desiredPosition == null)
			{
				desiredPosition = AnchorToObjectLeft.transform;
			}
			iTween.MoveTo(gameObject, iTween.Hash("position", desiredPosition.position, "time", TweenTime, "easetype", iTween.EaseType.linear, "delay", delay, "oncomplete", "MoveOutComplete"));
		}
			
		return TweenTime + delay;
	}
	
	private void MoveOutComplete()
	{
	}
	
	public void Resize(Vector2 sizeInPixels)
	{
		// Requires a tk2dSlicedSprite on this object.
		tk2dSlicedSprite sprite = GetComponent<tk2dSlicedSprite>();
		sprite.dimensions = sizeInPixels;
	}
}
