/*
 * Plays a video with an optional separate audio track inside a UI canvas, once both are fetched
 * through SharedCachingManager. Init must run first; until then Preload, Play and Stop only log a
 * warning. Public Play shows the loading visuals and starts the downloads. Each completion
 * callback sets its flag and calls the private Play, which starts playback only when the video and
 * any needed audio are both ready, then slides the container in. OnVideoPlayerFinished fires when
 * a download fails, or when the movie's finished event or the end of the audio finds both players
 * stopped. MoveIn and MoveOut share one coroutine slot, so a new slide cancels a running one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using MMT;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;

public class UIVideoPlayer : MonoBehaviour
{
	[SerializeField]
	private Canvas _canvas;
	[SerializeField]
	[HideInInspector]
	private bool _useRectTransformAsCanvas;
	[SerializeField]
	private Image _backgroundImage;
	[SerializeField]
	private AspectRatioFitter _aspectRatioFitter;
	[SerializeField]
	private RectTransform _videoContainer;
	[SerializeField]
	private CustomMobileMovieTexture _videoPlayer;
	[SerializeField]
	private RectTransform _videoOverlay;
	[SerializeField]
	[HideInInspector]
	private Material _videoPlayerMaterial;
	[SerializeField]
	private AudioSource _audioPlayer;
	[SerializeField]
	private Image _loadingBackground;
	[SerializeField]
	private Image _loadingImage;

	[SerializeField]
	[HideInInspector]
	private float _pixelsPerUnit = 100f;
	[SerializeField]
	[HideInInspector]
	private float _width = 1;
	[SerializeField]
	[HideInInspector]
	private float _height = 1;
	[SerializeField]
	[HideInInspector]
	private Color _backgroundColor = Color.black;
	[SerializeField]
	[HideInInspector]
	private float _loaderSpeed = 360f;

	private DownloadObject _videoDownload;
	private DownloadObject _audioDownload;
	private bool _videoDownloadComplete;
	private bool _audioDownloadComplete;
	/// <summary>
	/// Set in Play from whether audioUrl is non-empty. It decides whether audio completion is
	/// required and whether AudioPlayer is started, paused and resumed.
	/// </summary>
	private bool _audioIsNeededForVideo;
	private bool _autoPlay = true;
	/// <summary>
	/// Lets Update notice AudioPlayer going from playing to stopped. Clearing it there makes
	/// HandleOnAudioFinished run once per playback.
	/// </summary>
	private bool _audioWasPlaying;

	public delegate void VideoPlayerFinished();
	public event VideoPlayerFinished OnVideoPlayerFinished;

	public delegate void MoveOutComplete();
	public event MoveOutComplete OnMoveOutComplete;

	public delegate void MoveInComplete();
	public event MoveInComplete OnMoveInComplete;

	protected bool _initialized;
	/// <summary>
	/// Holds the running slide so the next MoveIn or MoveOut can stop it before starting its own.
	/// </summary>
	private Coroutine _moveCoroutine;
	
	protected virtual void Awake()
	{
		if (LoadingBackground != null)
		{
			LoadingBackground.gameObject.SetActive(false);
		}

		if (LoadingImage != null)
		{
			LoadingImage.gameObject.SetActive(false);
		}

		if (VideoOverlay != null)
		{
			VideoOverlay.gameObject.SetActive(false);
		}
		
		VideoPlayer.Init();
		// Paired with the unsubscribe in OnDestroy, so the movie texture holds no handler after
		// this component is destroyed.
		VideoPlayer.onFinished += HandleOnVideoFinished;
	}

	protected virtual void OnDestroy()
	{
		VideoPlayer.onFinished -= HandleOnVideoFinished;
	}
	
	protected virtual void OnEnable()
	{
		
	}
	
	protected virtual void OnDisable()
	{
		// Disabling halts playback and cancels pending downloads. Before Init this only logs a
		// warning.
		Stop();
	}
	
	public virtual void Init()
	{
		// A second call does nothing but log, so VideoPlayer.Init runs at most once through this
		// method.
		if (!_initialized)
		{
			VideoPlayer.Init ();
			
			_initialized = true;
		}
		else
		{
			Debug.Log("Failed to initialize, because initialize has already been called.");
		}
	}

	private void Update()
	{
		if (LoadingImage != null)
		{
			if (LoadingImage.type == Image.Type.Filled)
			{
				// A missing download or WWW counts as fully loaded. For example, with video at 0.5
				// and no audio download, the fill is (0.5 + 1) / 2 = 0.75.
				float videoProgress = (_videoDownload == null || _videoDownload.WWW == null) ? 1f : _videoDownload.WWW.progress;
				float audioProgress = (_audioDownload == null || _audioDownload.WWW == null) ? 1f : _audioDownload.WWW.progress;
				LoadingImage.fillAmount = (videoProgress + audioProgress) / 2f;
			}
			else
			{
				// A non-filled loader spins instead, at LoaderSpeed degrees per second regardless
				// of frame rate.
				LoadingImage.transform.Rotate(Vector3.back, LoaderSpeed * Time.deltaTime);
			}
		}

		// The !Paused check is needed because AudioSource.isPlaying is also false while paused.
		// Without it, pausing would be taken as the audio ending.
		if (!AudioPlayer.isPlaying && _audioWasPlaying && !Paused)
		{
			_audioWasPlaying = false;
			HandleOnAudioFinished();
		}
	}

	public void UpdateLayout()
	{
		if (!UseRectTransformAsCanvas && Canvas != null)
		{
			// Sizes the canvas to Width × Height only when the canvas is not driven by a
			// RectTransform.
			Canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(Width, Height);
		}

		BackgroundImage.color = BackgroundColor;

		VideoPlayer.GetComponent<Image>().material = VideoPlayerMaterial;
	}

	/// <summary>
	/// Only asks SharedCachingManager for the files; the returned downloads are discarded and no
	/// player state changes. Audio is requested only when the video URL is valid.
	/// </summary>
	public void Preload(string videoUrl, string audioUrl = "")
	{
		if (_initialized)
		{
			if (videoUrl.IsNotNullOrEmpty())
			{
				SharedCachingManager.Singleton.LoadFromCacheOrDownload(videoUrl, 1, SharedCachingType.VIDEO);

				if (audioUrl.IsNotNullOrEmpty())
				{
					SharedCachingManager.Singleton.LoadFromCacheOrDownload(audioUrl, 1, SharedCachingType.AUDIO);
				}
				else
				{
					Debug.LogWarning("Trying to play video, but there is no valid sound : '" + audioUrl + "'");
				}
			}
			else
			{
				Debug.LogError("Trying to play video, but VideoUrl is invalid : '" + videoUrl + "'");
			}
		}
		else
		{
			Debug.LogWarning("Trying to preload video, but UIVideoPlayer has not yet been initialized");
		}
	}

	public void Play(string videoUrl, string audioUrl, bool autoPlay = true)
	{
		if (_initialized)
		{
			if (videoUrl.IsNotNullOrEmpty())
			{
				if (LoadingBackground != null)
				{
					LoadingBackground.gameObject.SetActive(true);
				}

				if (LoadingImage != null)
				{
					LoadingImage.gameObject.SetActive(true);
				}

				// A new request resets both completion flags, so the private Play waits for this
				// request's own downloads.
				_audioIsNeededForVideo = audioUrl.IsNotNullOrEmpty();
				_autoPlay = autoPlay;
				_videoDownloadComplete = false;
				_audioDownloadComplete = false;

				// The local copy is captured by the callbacks. Comparing it with _videoDownload
				// makes results from a download replaced by a later Play, or cleared on
				// completion, do nothing.
				DownloadObject videoDownload = SharedCachingManager.Singleton.LoadFromCacheOrDownload(videoUrl, 1, SharedCachingType.VIDEO);
				_videoDownload = videoDownload;
				_videoDownload.Subscribe(null, null,
				                         (error) =>
				                         {
					if (videoDownload != _videoDownload)
					{
						return;
					}

					Debug.LogError(error);
					// A failed load hides the loader and raises OnVideoPlayerFinished, so
					// listeners handle it like an ended video.
					_videoDownload = null;

					if (LoadingBackground != null)
					{
						LoadingBackground.gameObject.SetActive(false);
					}

					if (LoadingImage != null)
					{
						LoadingImage.gameObject.SetActive(false);
					}

					if (OnVideoPlayerFinished != null)
					{
						OnVideoPlayerFinished();
					}
				}, (www) =>
				{
					if (videoDownload == _videoDownload)
					{
						VideoDownloadComplete(www);
					}
				}); 

				if (audioUrl.IsNotNullOrEmpty())
				{
					DownloadObject audioDownload = SharedCachingManager.Singleton.LoadFromCacheOrDownload(audioUrl, 1, SharedCachingType.AUDIO);
					_audioDownload = audioDownload;
					_audioDownload.Subscribe(null, null,
					                         (error) =>
					                         {
						// Unlike the video handler, the error is logged before the staleness
						// check, so errors from replaced downloads are still logged.
						Debug.LogError(error);
						if (audioDownload == _audioDownload)
						{
							_audioDownload = null;

							if (LoadingBackground != null)
							{
								LoadingBackground.gameObject.SetActive(false);
							}

							if (LoadingImage != null)
							{
								LoadingImage.gameObject.SetActive(false);
							}

							if (OnVideoPlayerFinished != null)
							{
								OnVideoPlayerFinished();
							}
						}
					}, (www) =>
					{
						if (audioDownload == _audioDownload)
						{
							AudioDownloadComplete(www);
						}
					}); 
				}
				else
				{
					// Clearing the field makes Update count audio progress as 1.
					_audioDownload = null;
					Debug.LogWarning("Trying to play video, but there is no valid sound : '" + audioUrl + "'");
				}
			}
			else
			{
				Debug.LogError("Trying to play video, but VideoUrl is invalid : '" + videoUrl + "'");
			}
		}
		else
		{
			Debug.LogWarning("Trying to play video, but UIVideoPlayer has not yet been initialized");
		}
	}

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
			
			// Resetting the flags makes the Paused setter and the private Play ignore calls until
			// new downloads complete.
			_videoDownloadComplete = false;
			_audioDownloadComplete = false;
			_audioWasPlaying = false;
		}
		else
		{
			Debug.LogWarning("Trying to stop video, but UIVideoPlayer has not yet been initialized");
		}
	}

	private void VideoDownloadComplete(WWW www)
	{
		// CachePath must be read before the field is nulled on the next lines; the video plays
		// from the cached file.
		VideoPlayer.Path = _videoDownload.CachePath;

		_videoDownloadComplete = true;

		// Once null, Update counts video progress as 1, and any later callback from this download
		// fails the identity check.
		_videoDownload = null;

		Play();
	}
	
	private void AudioDownloadComplete(WWW www)
	{
		// Unlike the video, which plays from its cache path, the audio clip is built straight from
		// the WWW, with threeD set to false.
		AudioPlayer.clip = www.GetAudioClip(false);

		_audioDownloadComplete = true;

		_audioDownload = null;

		Play();
	}
	
	private void Play()
	{
		// Both completion handlers call this, so the first to finish usually fails the check and
		// logs the warning below. For example, with audio needed, video finishing first only logs;
		// audio finishing then sees both flags true and starts playback.
		if (_videoDownloadComplete && ((_audioIsNeededForVideo && _audioDownloadComplete) || !_audioIsNeededForVideo))
		{
			Debug.Log("Starting to play\nVideo download complete : " + _videoDownloadComplete + "\nAudio download complete : " + _audioDownloadComplete + " | Audio needed for video : " + _audioIsNeededForVideo);

			if (LoadingBackground != null)
			{
				LoadingBackground.gameObject.SetActive(false);
			}
			
			if (LoadingImage != null)
			{
				LoadingImage.gameObject.SetActive(false);
			}
			
			VideoPlayer.Play();
			
			if (_audioIsNeededForVideo)
			{
				AudioPlayer.Play();
			}

			if (!_autoPlay)
			{
				// Without autoplay both players start and are paused at once, and the overlay is
				// shown. Resuming goes through the Paused setter.
				VideoPlayer.Pause = true;

				if (_audioIsNeededForVideo)
				{
					AudioPlayer.Pause();
				}
				
				VideoOverlay.gameObject.SetActive(true);
			}
			
			// With time 0 the coroutine waits one frame, skips its loop and snaps the offsets to
			// zero, so the video appears in place and OnMoveInComplete still fires.
			MoveIn(MoveDirection.RIGHT, 0f);

			Debug.Log("VideoPlayer duration :: " + VideoPlayer.Duration);

			AspectRatioFitter.aspectRatio = VideoPlayer.AspectRatio;

			// Set even when there is no audio track. In that case Update calls
			// HandleOnAudioFinished on the next unpaused frame, which raises the event only if the
			// video has also stopped.
			_audioWasPlaying = true;
		}
		else
		{
			Debug.LogWarning("Trying to play\nVideo download complete : " + _videoDownloadComplete + "\nAudio download complete : " + _audioDownloadComplete + " | Audio needed for video : " + _audioIsNeededForVideo);
		}
	}

	public bool Paused
	{
		get
		{
			return VideoPlayer.Pause;
		}

		set
		{
			// Same readiness condition as the private Play; before downloads complete, setting the
			// value is silently ignored.
			if (_videoDownloadComplete && ((_audioIsNeededForVideo && _audioDownloadComplete) || !_audioIsNeededForVideo))
			{
				if (value)
				{
					VideoPlayer.Pause = true;

					if (_audioIsNeededForVideo)
					{
						AudioPlayer.Pause();
					}
					
					VideoOverlay.gameObject.SetActive(true);
				}
				else
				{
					VideoPlayer.Pause = false;
					
					if (_audioIsNeededForVideo)
					{
						AudioPlayer.Play();
					}
					
					VideoOverlay.gameObject.SetActive(false);
				}
			}
		}
	}
	
	private void HandleOnVideoFinished(CustomMobileMovieTexture sender)
	{
		Debug.Log("HandleOnVideoFinished :: Video is finished");

		HandleFinished();
	}

	private void HandleOnAudioFinished()
	{
		Debug.Log("HandleOnAudioFinished :: Audio is finished");

		HandleFinished();
	}

	private void HandleFinished()
	{
		Debug.Log("HandleFinished\nVideo is playing :: " + VideoPlayer.IsPlaying + "\nAudio is playing :: " + AudioPlayer.isPlaying);

		// Both the video's finished event and the audio's end call this. Only the one that finds
		// both stopped raises the event.
		if (!VideoPlayer.IsPlaying && !AudioPlayer.isPlaying)
		{
			if (OnVideoPlayerFinished != null)
			{
				OnVideoPlayerFinished();
			}
		}
	}

	public enum MoveDirection { RIGHT, LEFT, UP, DOWN }
	public void MoveOut(MoveDirection toDirection, float time)
	{
		if (_moveCoroutine != null)
		{
			StopCoroutine(_moveCoroutine);
		}
		
		_moveCoroutine = StartCoroutine(MoveOutCoroutine(toDirection, time));
	}
	private IEnumerator MoveOutCoroutine(MoveDirection toDirection, float time)
	{
		yield return null;
		
		float offset = 0f;
		
		// Offset grows linearly with t / time. For example, with time 0.5 and width 800, at t 0.25
		// the offset is 400. Setting offsetMin and offsetMax to the same vector shifts the
		// container without resizing it.
		for (float t = 0f; t < time; t += Time.deltaTime)
		{
			switch (toDirection)
			{
				case MoveDirection.LEFT:
					offset = Mathf.Lerp(0f, VideoContainer.rect.width, Mathf.Clamp(t / time, 0f, 1f));
					VideoContainer.offsetMin = new Vector2(-offset, 0f);
					VideoContainer.offsetMax = new Vector2(-offset, 0f);
					break;
				case MoveDirection.RIGHT:
					offset = Mathf.Lerp(0f, VideoContainer.rect.width, Mathf.Clamp(t / time, 0f, 1f));
					VideoContainer.offsetMin = new Vector2(offset, 0f);
					VideoContainer.offsetMax = new Vector2(offset, 0f);
					break;
				case MoveDirection.UP:
					offset = Mathf.Lerp(0f, VideoContainer.rect.height, Mathf.Clamp(t / time, 0f, 1f));
					VideoContainer.offsetMin = new Vector2(0f, offset);
					VideoContainer.offsetMax = new Vector2(0f, offset);
					break;
				case MoveDirection.DOWN:
					offset = Mathf.Lerp(0f, VideoContainer.rect.height, Mathf.Clamp(t / time, 0f, 1f));
					VideoContainer.offsetMin = new Vector2(0f, -offset);
					VideoContainer.offsetMax = new Vector2(0f, -offset);
					break;
			}

			yield return null;
		}

		// The loop exits with t below or at time, so this snaps to exactly one full width or
		// height off-screen.
		switch (toDirection)
		{
			case MoveDirection.LEFT:
				VideoContainer.offsetMin = new Vector2( -VideoContainer.rect.width, 0f);
				VideoContainer.offsetMax = new Vector2( -VideoContainer.rect.width, 0f);
				break;
			case MoveDirection.RIGHT:
				VideoContainer.offsetMin = new Vector2( VideoContainer.rect.width, 0f);
				VideoContainer.offsetMax = new Vector2( VideoContainer.rect.width, 0f);
				break;
			case MoveDirection.UP:
				VideoContainer.offsetMin = new Vector2(0f, VideoContainer.rect.height);
				VideoContainer.offsetMax = new Vector2(0f, VideoContainer.rect.height);
				break;
			case MoveDirection.DOWN:
				VideoContainer.offsetMin = new Vector2(0f, -VideoContainer.rect.height);
				VideoContainer.offsetMax = new Vector2(0f, -VideoContainer.rect.height);
				break;
		}

		if (OnMoveOutComplete != null)
		{
			OnMoveOutComplete();
		}
	}

	public void MoveIn(MoveDirection fromDirection, float time)
	{
		if (_moveCoroutine != null)
		{
			StopCoroutine(_moveCoroutine);
		}
		
		_moveCoroutine = StartCoroutine(MoveInCoroutine(fromDirection, time));
	}
	
	public IEnumerator MoveInCoroutine(MoveDirection fromDirection, float time)
	{
		yield return null;
		
		float offset = 0f;
		
		for (float t = 0f; t < time; t += Time.deltaTime)
		{
			switch (fromDirection)
			{
				case MoveDirection.LEFT:
					// Runs the lerp backward from a full width or height to 0. The sign matches
					// MoveOut, so RIGHT enters from the right.
					offset = Mathf.Lerp(VideoContainer.rect.width, 0f, Mathf.Clamp(t / time, 0f, 1f));
					VideoContainer.offsetMin = new Vector2(-offset, 0f);
					VideoContainer.offsetMax = new Vector2(-offset, 0f);
					break;
				case MoveDirection.RIGHT:
					offset = Mathf.Lerp(VideoContainer.rect.width, 0f, Mathf.Clamp(t / time, 0f, 1f));
					VideoContainer.offsetMin = new Vector2(offset, 0f);
					VideoContainer.offsetMax = new Vector2(offset, 0f);
					break;
				case MoveDirection.UP:
					offset = Mathf.Lerp(VideoContainer.rect.height, 0f, Mathf.Clamp(t / time, 0f, 1f));
					VideoContainer.offsetMin = new Vector2(0f, offset);
					VideoContainer.offsetMax = new Vector2(0f, offset);
					break;
				case MoveDirection.DOWN:
					offset = Mathf.Lerp(VideoContainer.rect.height, 0f, Mathf.Clamp(t / time, 0f, 1f));
					VideoContainer.offsetMin = new Vector2(0f, -offset);
					VideoContainer.offsetMax = new Vector2(0f, -offset);
					break;
			}
			
			yield return null;
		}
		
		// Every direction ends at zero offset, undoing any earlier MoveOut.
		switch (fromDirection)
		{
			case MoveDirection.RIGHT:
			case MoveDirection.LEFT:
			case MoveDirection.UP:
			case MoveDirection.DOWN:
				VideoContainer.offsetMin = new Vector2(0f, 0f);
				VideoContainer.offsetMax = new Vector2(0f, 0f);
				break;
		}

		if (OnMoveInComplete != null)
		{
			OnMoveInComplete();
		}
	}

	#region CUSTOM_PROPERTIES
	public Canvas Canvas
	{
		get
		{
			return _canvas;
		}
		
		set
		{
			_canvas = value;
		}
	}

	public bool UseRectTransformAsCanvas
	{
		get
		{
			return _useRectTransformAsCanvas;
		}
		
		set
		{
			_useRectTransformAsCanvas = value;
		}
	}
	
	public float PixelsPerUnit
	{
		get
		{
			return _pixelsPerUnit;
		}
		
		set
		{
			_pixelsPerUnit = value;
		}
	}
	
	public float Width
	{
		get
		{
			return _width;
		}
		
		set
		{
			_width = value;
		}
	}
	
	public float WidthInPixels
	{
		get
		{
			// With Width 4 and PixelsPerUnit 100 this is 400. The setter divides back, so setting
			// 400 stores Width 4.
			return Width * PixelsPerUnit;
		}
		
		set
		{
			Width = value / PixelsPerUnit;
		}
	}
	
	public float Height
	{
		get
		{
			return _height;
		}
		
		set
		{
			_height = value;
		}
	}
	
	public float HeightInPixels
	{
		get
		{
			return Height * PixelsPerUnit;
		}
		
		set
		{
			Height = value / PixelsPerUnit;
		}
	}

	public Image BackgroundImage
	{
		get
		{
			return _backgroundImage;
		}
		
		set
		{
			_backgroundImage = value;
		}
	}

	public Color BackgroundColor
	{
		get
		{
			return _backgroundColor;
		}
		
		set
		{
			_backgroundColor = value;
		}
	}

	public AspectRatioFitter AspectRatioFitter
	{
		get
		{
			return _aspectRatioFitter;
		}
		
		set
		{
			_aspectRatioFitter = value;
		}
	}

	public RectTransform VideoContainer
	{
		get
		{
			return _videoContainer;
		}
		
		set
		{
			_videoContainer = value;
		}
	}

	public CustomMobileMovieTexture VideoPlayer
	{
		get
		{
			return _videoPlayer;
		}
		
		set
		{
			_videoPlayer = value;
		}
	}

	public RectTransform VideoOverlay
	{
		get
		{
			return _videoOverlay;
		}
		
		set
		{
			_videoOverlay = value;
		}
	}

	public Material VideoPlayerMaterial
	{
		get
		{
			return _videoPlayerMaterial;
		}
		
		set
		{
			_videoPlayerMaterial = value;
		}
	}
	
	public AudioSource AudioPlayer
	{
		get
		{
			return _audioPlayer;
		}
		
		set
		{
			_audioPlayer = value;
		}
	}

	public Image LoadingBackground
	{
		get
		{
			return _loadingBackground;
		}
		
		set
		{
			_loadingBackground = value;
		}
	}

	public Image LoadingImage
	{
		get
		{
			return _loadingImage;
		}
		
		set
		{
			_loadingImage = value;
		}
	}

	public float LoaderSpeed
	{
		get
		{
			return _loaderSpeed;
		}
		
		set
		{
			_loaderSpeed = value;
		}
	}
	#endregion
}
