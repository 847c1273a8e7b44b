/*
 * Streams a video with an optional separate audio track into a Unity UI, downloading both through
 * SharedCachingManager and showing a loading fill meanwhile. The public Play(url, url, autoPlay)
 * starts the downloads, and each completion callback calls the private Play(), which starts
 * playback only once every needed download is done. Pausing, stopping and the overlay share the
 * download flags kept here. OnVideoPlayerFinished is raised when both video and audio have
 * finished, or when either download fails.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;

public class BulldogVideoPlayer : MonoBehaviour
{
	[SerializeField]
	private MMT.CustomMobileMovieTexture _videoPlayer;
	
	[SerializeField]
	private AudioSource	_audioPlayer;
	
	[SerializeField]
	private RectTransform _videoOverlay;
	
	[SerializeField]
	private Image _loadingBackground;
	
	[SerializeField]
	private Image _loadingImage;
	
	private DownloadObject _videoDownload;
	private DownloadObject _audioDownload;
	private bool _videoDownloadComplete;
	private bool _audioDownloadComplete;
	/// <summary>
	/// Set from whether an audio URL was given. When false, all readiness checks ignore the audio
	/// download.
	/// </summary>
	private bool _audioIsNeededForVideo;
	private bool _autoPlay;
	private bool _videoFinished;
	private bool _audioFinished;
	private bool _paused;
	
	public delegate void VideoPlayerFinished();
	public event VideoPlayerFinished OnVideoPlayerFinished;
	
	protected bool _initialized = false;
	
	public MMT.CustomMobileMovieTexture VideoPlayer { get { return _videoPlayer; } }
	public AudioSource AudioPlayer { get { return _audioPlayer; } }
	public RectTransform VideoOverlay { get { return _videoOverlay; } }
	public Image LoadingBackground { get { return _loadingBackground; } }
	public Image LoadingImage { get { return _loadingImage; } }
	
	/// <summary>
	/// Reports 1 when no download is running, including after completion, which nulls the field.
	/// </summary>
	public float VideoDownloadProgress
	{
		get
		{
			if (_videoDownload != null && _videoDownload.WWW != null)
			{
				return _videoDownload.WWW.progress;
			}
			
			return 1f;
		}
	}
	
	public float AudioDownloadProgress
	{
		get
		{
			if (_audioDownload != null && _audioDownload.WWW != null)
			{
				return _audioDownload.WWW.progress;
			}
			
			return 1f;
		}
	}
	
	/// <summary>
	/// Before the downloads are ready, setting this only stores the flag. The private Play()
	/// applies it later through Paused = !_autoPlay. The overlay is shown exactly while paused.
	/// </summary>
	public bool Paused
	{
		get
		{
			return _paused;
		}
		set
		{
			_paused = value;
			Debug.Log("Setting paused to :: " + _paused);
			if (_videoDownloadComplete)
			{
				if (!_audioIsNeededForVideo || (_audioIsNeededForVideo && _audioDownloadComplete))
				{
					VideoPlayer.Pause = _paused;
					
					if (_audioIsNeededForVideo)
					{
						if (_paused)
						{
							AudioPlayer.Pause();
						}
						else
						{
							AudioPlayer.Play();
						}
					}
					
					VideoOverlay.gameObject.SetActive(_paused);
				}
			}
		}
	}
	
	protected virtual void Awake()
	{
		if (VideoPlayer == null)
		{
			Debug.LogError("VideoPlayer is null");
		}
		if (AudioPlayer == null)
		{
			Debug.LogError("AudioPlayer is null");
		}
		if (VideoOverlay == null)
		{
			Debug.LogError("VideoOverlay is null");
		}
		if (LoadingBackground == null)
		{
			Debug.LogError("LoadingBackground is null");
		}
		if (LoadingImage == null)
		{
			Debug.LogError("LoadingImage is null");
		}
		
		VideoPlayer.Init();
		
		VideoOverlay.gameObject.SetActive(false);
		LoadingBackground.gameObject.SetActive(false);
	}
	
	protected virtual void OnEnable()
	{
		VideoPlayer.onFinished += HandleOnVideoFinished;
	}
	
	protected virtual void OnDisable()
	{
		VideoPlayer.onFinished -= HandleOnVideoFinished;
		Stop();
	}
	
	protected virtual void OnDestroy()
	{

	}
	
	/// <summary>
	/// Sets _initialized, which the public Play and Stop check first and which otherwise only log a
	/// warning.
	/// </summary>
	public virtual void Init()
	{
		if (_initialized)
		{
			VideoPlayer.Init();
		}
		else
		{
			Debug.Log("Failed to initialize, initialized has already been called.");
		}
		
		_initialized = true;
	}
	
	/// <summary>
	/// Does nothing but log if not initialized or the video URL is null or empty. Playback starts
	/// later from the download callbacks, not here.
	/// </summary>
	public void Play(string videoUrl, string audioUrl, bool autoPlay = true)
	{
		if (_initialized)
		{
			if (videoUrl.IsNotNullOrEmpty())
			{
				LoadingBackground.gameObject.SetActive(true);
				_audioIsNeededForVideo = audioUrl.IsNotNullOrEmpty();
				_autoPlay = autoPlay;
				_videoDownloadComplete = false;
				_audioDownloadComplete = false;
				
				// A near-zero ratio is held until the private Play() sets the real ratio from
				// VideoPlayer.AspectRatio.
				VideoPlayer.GetComponent<AspectRatioFitter>().aspectRatio = 0.0001f;
				
				_videoDownload = SharedCachingManager.Singleton.LoadFromCacheOrDownload(videoUrl, 1, SharedCachingType.VIDEO);
				_videoDownload.Subscribe(null, null, VideoDownloadError, VideoDownloadComplete);
				
				if (_audioIsNeededForVideo)
				{
					_audioDownload = SharedCachingManager.Singleton.LoadFromCacheOrDownload(audioUrl, 1, SharedCachingType.AUDIO);
					_audioDownload.Subscribe(null, null, AudioDownloadError, AudioDownloadComplete);
				}
				else
				{
					Debug.Log("No audio needed for videoUrl : '" + videoUrl + "'.");
				}
			}
			else
			{
				Debug.LogError("Trying to play video, but videoUrl is invalid : '" + videoUrl + "'.");
			}
		}
		else
		{
			Debug.LogWarning("Trying to play video, but " + this + " has not yet been initialized.", gameObject);
		}
	}
	
	/// <summary>
	/// Called from both completion callbacks, so whichever download finishes second starts
	/// playback. For example, if video completes first while audio is needed, this returns, and the
	/// audio callback starts both.
	/// </summary>
	private void Play()
	{
		if (_videoDownloadComplete)
		{
			if ((!_audioIsNeededForVideo)
				|| (_audioIsNeededForVideo && _audioDownloadComplete))
			{
				Debug.Log("Starting to play\nVideo download complete : " + _videoDownloadComplete + "\nAudio download complete : " + _audioDownloadComplete + " | Audio needed for video : " + _audioIsNeededForVideo);
				LoadingBackground.gameObject.SetActive(false);
				_videoFinished = false;
				// Starts as true so that Update never raises an audio end for a video without
				// audio. It is cleared only when an audio clip is actually played.
				_audioFinished = true;
				VideoOverlay.gameObject.SetActive(false);
				
				VideoPlayer.Play();
				VideoPlayer.GetComponent<AspectRatioFitter>().aspectRatio = VideoPlayer.AspectRatio;
				
				if (_audioIsNeededForVideo)
				{
					AudioPlayer.Play();
					_audioFinished = false;
				}
				
				Paused = !_autoPlay;
			}
		}
	}
	
	/// <summary>
	/// Also clears both completion flags, so a callback arriving afterwards cannot satisfy the
	/// private Play() and start playback.
	/// </summary>
	public void Stop()
	{
		if (_initialized)
		{
			if (VideoPlayer.IsPlaying)
			{
				VideoPlayer.Stop();
			}
			
			if (AudioPlayer.isPlaying)
			{
				AudioPlayer.Stop();
			}
			
			if (_videoDownload != null)
			{
				_videoDownload.Stop();
			}
			
			if (_audioDownload != null)
			{
				_audioDownload.Stop();
			}
			
			_videoDownloadComplete = false;
			_audioDownloadComplete = false;
		}
		else
		{
			Debug.LogWarning("Tyring to stop video, but " + this + " has not yet been initialized.", gameObject);
		}
	}
	
	private void Update()
	{
		if (LoadingImage.gameObject.activeInHierarchy)
		{
			// Averages the two progress values. With video at 0.4 and no audio download, the fill
			// is (0.4 + 1) / 2 = 0.7.
			LoadingImage.fillAmount = (VideoDownloadProgress + AudioDownloadProgress) / 2f;
		}
		
		// AudioSource offers no end event, so the end of the audio is detected by polling for a
		// clip that stopped while not paused.
		if (!AudioPlayer.isPlaying && !Paused && !_audioFinished)
		{
			HandleOnAudioFinished();
		}
	}
	
	private void HandleOnVideoFinished(MMT.CustomMobileMovieTexture sender)
	{
		_videoFinished = true;
		HandleOnFinished();
	}
	
	private void HandleOnAudioFinished()
	{
		_audioFinished = true;
		HandleOnFinished();
	}
	
	/// <summary>
	/// Raises the event only after both ends are seen. The video end arrives through the onFinished
	/// handler and the audio end through Update.
	/// </summary>
	private void HandleOnFinished()
	{
		if (_videoFinished && _audioFinished && OnVideoPlayerFinished != null)
		{
			OnVideoPlayerFinished();
		}
	}
	
	/// <summary>
	/// A failed download ends playback from the caller's view by raising the same finished event.
	/// </summary>
	private void VideoDownloadError(DownloadObject dl, string error)
	{
		Debug.LogError(error);
		_videoDownload = null;
		LoadingBackground.gameObject.SetActive(false);
		if (OnVideoPlayerFinished != null)
		{
			OnVideoPlayerFinished();
		}
	}
	
	private void VideoDownloadComplete(DownloadObject dl, WWW www)
	{
		// CachePath is read before the field is nulled. Reversing these lines would dereference
		// null.
		VideoPlayer.Path = _videoDownload.CachePath;
		_videoDownloadComplete = true;
		_videoDownload = null;
		Play();
	}
	
	private void AudioDownloadError(DownloadObject dl, string error)
	{
		Debug.LogError(error);
		_audioDownload = null;
		LoadingBackground.gameObject.SetActive(false);
		if (OnVideoPlayerFinished != null)
		{
			OnVideoPlayerFinished();
		}
	}
	
	private void AudioDownloadComplete(DownloadObject dl, WWW www)
	{
		// Takes the clip from the completed WWW response rather than from the cache path.
		AudioPlayer.clip = www.GetAudioClip(false);
		_audioDownloadComplete = true;
		_audioDownload = null;
		Play();
	}
}
