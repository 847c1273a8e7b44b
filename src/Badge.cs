/*
 * Shows a badge picture chosen by URL and mirrors a "current" flag into a Toggle. Setting Url to
 * null or empty hides the picture, the value "NoBadge" shows it without loading anything, and any
 * other value clears the texture and loads it from the shared cache or by download, showing it
 * once it arrives. Key is only stored and returned.
 */
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;
using UnityEngine.UI;

public class Badge : MonoBehaviour 
{
	public RawImage _badge;

	string _url = string.Empty;
	string _key = string.Empty;

	bool _current;

	void Awake()
	{
		// The picture stays hidden until a Url value makes it visible.
		_badge.gameObject.SetActive(false);
	}

	public string Url
	{
		get { return _url; }
		set 
		{
			_url = value;

			if(GeneralUtil.IsNotNullOrEmpty(_url))
			{
				if (_url != "NoBadge")
				{
					_badge.texture = null;
					// Capturing the requested URL lets a late result be dropped: if Url is set to
					// A and then B, and A finishes after B, A's texture is ignored.
					string requestedUrl = _url;
					DownloadObject downloadObject = SharedCachingManager.Singleton.LoadFromCacheOrDownload(_url, 1, Jalvanor.Thylacine.Commons.Managers.SharedCachingType.TEXTURE);
		            
		            downloadObject.Subscribe(null, null, delegate (string error) 
		            {
		                DebugConsole.LogError(error);
		            }		            , delegate(WWW www)
		            {
		                if (_url != requestedUrl)
		                {
		                    return;
		                }
		                _badge.gameObject.SetActive(true);
		                _badge.texture = www.texture;
		            });
                }
                else
                {
                    _badge.gameObject.SetActive(true);
                }
			}
			else
			{
				_badge.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Sets a value indicating whether this <see cref="Badge"/> is current.
	/// </summary>
	/// <value><c>true</c> if current; otherwise, <c>false</c>.</value>
	public bool Current
	{
		get
		{
			return _current;
		}
		set
		{
			_current = value;
            // The Toggle is optional; setting isOn also runs the toggle's own value-changed
            // listeners.
            Toggle toggle = GetComponent<Toggle>();
            if(toggle != null)
            {
				toggle.isOn = _current;
            }
		}
	}

	/// <summary>
	/// Gets or sets the key.
	/// </summary>
	/// <value>The key.</value>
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
