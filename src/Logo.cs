/*
 * Keeps one logo object alive across scene loads and lets any scene change its visibility,
 * placement and image. The first Logo to wake becomes the shared instance held in the static
 * fields. Each later Logo applies its own hidden, fade and layout settings to that shared
 * instance, tweens it toward its own position and height, and then destroys itself. The static
 * Hide, Show and SetTexture methods all act on the shared instance, so a Logo must have woken
 * before they are called. Theme changes reload the image through the shared cache or a download.
 */
using System;
using Jalvanor.Thylacine.Commons.Managers;
using UnityEngine;
using UnityEngine.UI;

public class Logo : MonoBehaviour
{
	public bool hidden = false;

	public bool fadeIn = false;
	public bool fadeOut = false;

	public float tweenTime = 0.5f;

	private static Logo _instance;
	private static GameObject _logo;

	// Use this for initialization
	void Awake ()
	{
		//If duplicated
		if (_instance != null)
		{
			// The settings are read from this new copy but applied to the shared logo, because
			// Hide and Show work only through the statics.
			if (hidden)
			{
				Hide(fadeOut, tweenTime);
			}
			else
			{
				Show(fadeIn, tweenTime);

				// iTween calls UpdateAnchoredPosition and UpdateHeight by name on the shared logo,
				// so renaming those methods silently breaks these tweens.
				iTween.ValueTo(_logo, iTween.Hash("from", _logo.GetComponent<RectTransform>().anchoredPosition, "to", gameObject.GetComponent<RectTransform>().anchoredPosition, "time", tweenTime, "easetype", iTween.EaseType.linear, "onupdatetarget", _logo, "onupdate", "UpdateAnchoredPosition"));
				iTween.ValueTo(_logo, iTween.Hash("from", _logo.GetComponent<RectTransform>().sizeDelta.y, "to", gameObject.GetComponent<RectTransform>().sizeDelta.y, "time", tweenTime, "easetype", iTween.EaseType.linear, "onupdatetarget", _logo, "onupdate", "UpdateHeight"));
			}

			Destroy(gameObject);
		}
		else
		{
			_logo = gameObject;
			_instance = _logo.GetComponent<Logo>();

			DontDestroyOnLoad(_logo);

			if (hidden)
			{
				Hide(fadeOut, tweenTime);
			}
			else
			{
				Show(fadeIn, tweenTime);
			}

			ThemeManager.OnChange += ThemeChanged;
			// Calling once right after subscribing loads the current theme's logo without waiting
			// for a change.
			ThemeChanged();
		}
	}

	void OnDestroy()
	{
		ThemeManager.OnChange -= ThemeChanged;
	}

	void ThemeChanged()
	{
		if (ThemeManager.Singleton.ActiveTheme != null && !String.IsNullOrEmpty(ThemeManager.Singleton.ActiveTheme.Logo))
		{
			//Download image from theme
			DownloadObject downloadObject = SharedCachingManager.Singleton.LoadFromCacheOrDownload(ThemeManager.Singleton.ActiveTheme.Logo, 1, SharedCachingType.TEXTURE);
			downloadObject.Subscribe(null, null, (erro) =>
			{
				DebugConsole.LogError(erro);
			}, (WWW www) =>
			{
				SetTexture(www.texture);

				// Reapplies the current hidden flag, so a freshly loaded image cannot reveal a
				// logo that is meant to stay hidden.
				gameObject.GetComponent<RawImage>().canvasRenderer.SetAlpha(hidden ? 0f : 1f);
			});
		}
	}

	public static void SetTexture(Texture2D texture)
	{
		_logo.GetComponent<RawImage>().texture = texture;
		_logo.GetComponent<AspectRatioFitter>().aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
		// The 1f forces float division: a 300x200 texture gives 1.5, where integer division would
		// give 1.
		_logo.GetComponent<AspectRatioFitter>().aspectRatio = 1f * texture.width / texture.height;
	}

	public static void Hide(bool fadeOut, float time)
	{
		_instance.hidden = true;

		if (fadeOut)
		{
			_logo.GetComponent<RawImage>().CrossFadeAlpha(0f, time, false);
		}
		else
		{
			_logo.GetComponent<RawImage>().canvasRenderer.SetAlpha(0f);
		}
	}

	public static void Show(bool fadeIn, float time)
	{
		_instance.hidden = false;

		if (fadeIn)
		{
			_logo.GetComponent<RawImage>().CrossFadeAlpha(1f, time, false);
		}
		else
		{
			_logo.GetComponent<RawImage>().canvasRenderer.SetAlpha(1f);
		}
	}

	private void UpdateHeight(float val)
	{
		_logo.GetComponent<RectTransform>().sizeDelta = new Vector2(_logo.GetComponent<RectTransform>().sizeDelta.x, val);
	}

	private void UpdateAnchoredPosition(Vector2 val)
	{
		_logo.GetComponent<RectTransform>().anchoredPosition = val;

	}
}
