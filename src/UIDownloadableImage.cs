/*
 * Shows a texture loaded through SharedCachingManager by URL and version in a RawImage, and shows
 * or hides the GameObject by the result. Refresh drops the subscription to any pending download.
 * It then either clears and destroys the current texture when the URL is empty, or starts a new
 * load and subscribes four callbacks. Start calls Refresh only if nothing called it earlier, so an
 * explicit Refresh before Start avoids a second request.
 */
using UnityEngine;
using Jalvanor.Thylacine.Commons.Managers;
using System;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class UIDownloadableImage : MonoBehaviour
{
	[SerializeField][HideInInspector]
	private string _url;

	bool _initialized = false;
	DownloadObject _downloadObject;

	[SerializeField][HideInInspector]
	private int _version = 1;

	[SerializeField][HideInInspector]
	private bool _hideIfDownloadFails = true;

	void Start()
	{
		if(!_initialized)
		{
			Refresh();
		}
	}

	public void Refresh()
	{
		_initialized = true;

		if(_downloadObject != null)
		{
			// Unsubscribing means a superseded download can no longer call back and overwrite the
			// texture.
			_downloadObject.Unsubscribe(DownloadProgressUpdate, DownloadCancelled, DownloadError, DownloadComplete);
			_downloadObject = null;

		}
		if(string.IsNullOrEmpty(_url))
		{
			Texture t = GetComponent<RawImage>().texture;
			GetComponent<RawImage>().texture = null;
			GameObject.Destroy(t);
			// The object is deactivated only when _hideIfDownloadFails is true; otherwise it is
			// left active.
			gameObject.SetActive(!_hideIfDownloadFails);
		}
		else
		{
			_downloadObject = SharedCachingManager.Singleton.LoadFromCacheOrDownload(_url, _version, SharedCachingType.TEXTURE);
			_downloadObject.Subscribe(DownloadProgressUpdate, DownloadCancelled, DownloadError, DownloadComplete);
		}

	}
	void DownloadProgressUpdate(float progress)
	{

	}
	void DownloadCancelled()
	{
        _downloadObject = null;
    }

	void DownloadError(string error)
	{
        _downloadObject = null;
        // The error is logged unless the URL is "NoBadge", but hiding still follows the flag in
        // both cases.
        if (_url != "NoBadge")
        {
            Debug.LogError(error);
        }

        gameObject.SetActive(!_hideIfDownloadFails);
    }
	void DownloadComplete(WWW www)
	{
        _downloadObject = null;
        Texture oldTexture = GetComponent<RawImage>().texture;
        GetComponent<RawImage>().texture = www.texture;
        // The old texture is destroyed only if it is a different object, so a load that returns
        // the same texture does not destroy the one just assigned.
        if (oldTexture != null && oldTexture != GetComponent<RawImage>().texture)
        {
            GameObject.Destroy(oldTexture);
        }
		// The object is reactivated even if an earlier failure or an empty URL had hidden it.
		gameObject.SetActive(true);
	}


	#region Properties
	public string URL
	{
		get{return _url;}
		set{_url = value;}
	}

	public int Version
	{
		get{return _version;}
		set{_version = value;}
	}

	public bool HideIfDownloadFails
	{
		get{return _hideIfDownloadFails;}
		set{_hideIfDownloadFails = value;}
	}
	#endregion
}
