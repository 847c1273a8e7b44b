/*
 * Holds an avatar's URL, key and selected state. It pushes the URL to the linked view and the
 * selected state to a Toggle on the same object when one exists.
 */
using UnityEngine;
using JalvaNor.Cobra.Game.View;


public class BulldogAvatar : MonoBehaviour {
	private bool _current;
	public BulldogLegacyAvatarView avatarView;
	private string _url = string.Empty;
	private string _key = string.Empty;
	
	public string Url
	{
		get
		{
			return _url;
		}
		// avatarView must be assigned before Url is set, or this setter throws.
		set
		{
			_url = value;
			//UpdateUI
			avatarView.AvatarUrl = _url;
		}
	}

	public bool Current
	{
		get
		{
			return _current;
		}
		set
		{
			_current = value;
			UnityEngine.UI.Toggle toggle = GetComponent<UnityEngine.UI.Toggle>();
			if(toggle != null)
			{
				toggle.isOn = _current;
			}
		}
	}
	
	public string Key
	{
		get
		{
			return _key;
		}
		set
		{
			_key = value;
		}
	}
}
