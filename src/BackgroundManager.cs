/*
 * Displays UI background textures loaded from Unity Resources or the shared cache, and cross-fades
 * each new one over the last. Paths collect in textureLocations. SelectRandomBackground picks one,
 * LoadBackgroundFromFile gets its texture, and CreateNewBackgroundFromTexture builds a transparent
 * RawImage child. FadeInCurrentBackground then fades that child in and destroys the image it
 * replaced. StartRandomBackgroundSelection repeats the random pick on a timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;
using UnityEngine.UI;

public class BackgroundManager : MonoSingleton<BackgroundManager>
{
  /// <summary>
  /// Seconds between automatic random background changes.
  /// </summary>
  public float DefaultNextBackgroundTime = 60f;

  /// <summary>
  /// Fade duration in seconds, used whenever a caller passes a negative time.
  /// </summary>
  private float defaultFadeTime = 2f;

  private RawImage rawCurrentBackground;

  private RawImage rawDeprecatedBackground;

  /// <summary>
  /// Index of the last random pick, where -1 means none yet. That makes the first random pick index
  /// 0.
  /// </summary>
  private int previousBackground = -1;

  private List<string> textureLocations = new List<string>();

  protected override void Init()
  {
    if (!MonoSingleton<BackgroundManager>.Initialized)
    {
      base.Init();
      // The splash path goes in first, so it becomes index 0. It is what the first random pick
      // shows unless the list is cleared.
      AddBackgroundTextures(new string[]
      {
                "Resources/Background/__splash"
      });
    }
  }

  public void ClearBackgroundTextures()
  {
    textureLocations.Clear();
  }

  public void AddBackgroundTextures(IEnumerable<string> collection)
  {
    textureLocations.AddRange(collection);
    // Distinct keeps the first occurrence of each path in its original order. Re-adding a path
    // therefore neither shifts indices nor weights the random pick.
    textureLocations = textureLocations.Distinct().ToList<string>();
    foreach (string text in collection)
    {
      // Remote paths that are not cached yet are requested now, ahead of being picked, and only
      // errors are handled.
      if (!text.StartsWith("Resources/") && !SharedCachingManager.DoesFileExistInCache(text, 1))
      {
        DownloadObject downloadObject = SharedCachingManager.Singleton.LoadFromCacheOrDownload(text, 1, SharedCachingType.TEXTURE);
        downloadObject.Subscribe(null, null, delegate (string error)
         {
           DebugConsole.LogError(error);
         }, null);
      }
    }
  }

  public void StartRandomBackgroundSelection(bool immediateBackgroundChange = true)
  {
    // Cancelling first stops repeated calls from stacking timers. The method is invoked by name,
    // so renaming SelectRandomBackground breaks the timer.
    base.CancelInvoke("SelectRandomBackground");
    base.InvokeRepeating("SelectRandomBackground", (!immediateBackgroundChange) ? this.DefaultNextBackgroundTime : 0f, this.DefaultNextBackgroundTime);
  }

  public void StopRandomBackgroundSelection()
  {
    base.CancelInvoke("SelectRandomBackground");
  }

  public void SelectBackground(string path, float time = -1f)
  {
    this.LoadBackgroundFromFile(path, (time >= 0f) ? time : this.defaultFadeTime);
  }

  public void SelectBackground(Texture2D texture, float time = -1f)
  {
    this.CreateNewBackgroundFromTexture(texture, (time >= 0f) ? time : this.defaultFadeTime);
  }

  public void SelectRandomBackground()
  {
    this.SelectRandomBackground(-1f);
  }

  public void SelectRandomBackground(float time)
  {
    if (this.textureLocations.Count > 0)
    {
      // The int Range excludes its maximum, so the pick is 0 to Count-1. A repeat of the last
      // index moves to the next one and wraps: with 3 paths and previous 2, a roll of 2 becomes 0.
      // With one path, the same index always repeats.
      int num = (this.previousBackground < 0) ? 0 : UnityEngine.Random.Range(0, this.textureLocations.Count);
      if (num == this.previousBackground)
      {
        num = (num + 1) % this.textureLocations.Count;
      }
      string path = this.textureLocations[num];
      this.previousBackground = num;
      this.LoadBackgroundFromFile(path, (time >= 0f) ? time : this.defaultFadeTime);
    }
  }

  private void LoadBackgroundFromFile(string path, float time)
  {
    if (path.StartsWith("Resources/"))
    {
      Texture2D texture = Resources.Load<Texture2D>(path.Remove(0, "Resources/".Length));
      this.CreateNewBackgroundFromTexture(texture, time);
    }
    else
    {
      DebugConsole.Log("DoesFileExistInCache: " + path + " - " + SharedCachingManager.DoesFileExistInCache(path, 1));
      if (SharedCachingManager.DoesFileExistInCache(path, 1))
      {
        DownloadObject downloadObject = SharedCachingManager.Singleton.LoadFromCacheOrDownload(path, 1, SharedCachingType.TEXTURE);
        downloadObject.Subscribe(null, null, delegate (string error)
         {
           DebugConsole.LogError(error);
         }, delegate (WWW www)
         {
           this.CreateNewBackgroundFromTexture(www.texture, time);
         });
      }
      else
      {
        DownloadObject downloadObject2 = SharedCachingManager.Singleton.LoadFromCacheOrDownload(path, 1, SharedCachingType.TEXTURE);
        downloadObject2.Subscribe(null, null, delegate (string error)
         {
           DebugConsole.LogError(error);
         }, delegate (WWW www)
         {
           // An uncached texture is shown only when it is the sole entry. Otherwise this call
           // downloads it without displaying it.
           if (this.textureLocations.Count == 1)
           {
             this.CreateNewBackgroundFromTexture(www.texture, time);
           }
         });
      }
    }
  }

  private void CreateNewBackgroundFromTexture(Texture2D tex, float time)
  {
    // A background still fading out from an earlier switch is destroyed now, so fast switches
    // leave at most two images.
    if (this.rawDeprecatedBackground != null)
    {
      this.DestroyTexture(this.rawDeprecatedBackground.texture);
      UnityEngine.Object.Destroy(this.rawDeprecatedBackground.gameObject);
    }
    if (this.rawCurrentBackground != null)
    {
      this.rawDeprecatedBackground = this.rawCurrentBackground;
      this.rawDeprecatedBackground.name = "Deprecated background";
      // First sibling draws the old image behind the new one while the new one fades in.
      this.rawDeprecatedBackground.transform.SetAsFirstSibling();
    }
    GameObject gameObject = new GameObject("Current background");
    gameObject.transform.SetParent(base.transform);
    gameObject.transform.localPosition = Vector3.zero;
    gameObject.transform.localScale = Vector3.one;
    gameObject.AddComponent<RectTransform>();
    gameObject.AddComponent<CanvasRenderer>();
    this.rawCurrentBackground = gameObject.AddComponent<RawImage>();
    AspectRatioFitter aspectRatioFitter = gameObject.AddComponent<AspectRatioFitter>();
    this.rawCurrentBackground.texture = tex;

    this.rawCurrentBackground.canvasRenderer.SetAlpha(0f);    
    
    aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
    // EnvelopeParent makes the image cover its parent at this ratio, for example 1920x1080 gives
    // 1.78. A null texture throws here.
    aspectRatioFitter.aspectRatio = 1f * (float)tex.width / (float)tex.height;
    base.StartCoroutine(this.FadeInCurrentBackground(time));
  }

  private IEnumerator FadeInCurrentBackground(float time)
  {
    if (time >= 0f)
    {
      this.rawCurrentBackground.CrossFadeAlpha(1f, time, false); 
      yield return new WaitForSeconds(time);
      // Whatever is deprecated when the wait ends is destroyed with its texture. Unity's null
      // check then reports it as null, so the next switch skips it.
      if (this.rawDeprecatedBackground != null)
      {
        this.DestroyTexture(this.rawDeprecatedBackground.texture);
        UnityEngine.Object.Destroy(this.rawDeprecatedBackground.gameObject);
      }
    }
  }

  private void DestroyTexture(Texture tex)
  {
    UnityEngine.Object.Destroy(tex);
  }
}
