/*
 * Shows game instructions in two views. The text view is built from a downloaded plain-text file
 * that is split into chapters at lines starting with five hash marks. The video view is built from
 * a downloaded JSON list of chapters, each holding numbered parts. Awake registers picker
 * callbacks that turn _chapters and _videoChapters into table-of-contents cells, and
 * MoveInComplete starts the downloads whose handlers fill those lists and call RefreshData.
 * Picking a video chapter, Next, Previous, swipes and the player's finished event move through
 * parts and reach LoadContent directly or through picker selection. Play-all and sound choices
 * persist in PlayerPrefs as 1 or 0.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.View;
using JalvaNor.Cobra.Core.Util;
using UnityEngine.UI;
using TMPro;
using Debug = UnityEngine.Debug;

public class HowToPlay : BaseScene
{

	/// <summary>
	/// PlayerPrefs keys; each value is stored as 1 for on and 0 for off.
	/// </summary>
	private const string PLAY_ALL = "howtoplay.playall";
	private const string SOUND = "howtoplay.sound";

	private const float AUTO_PLAY_DELAY = 5f;

	[Header ("How to play")]
	public BulldogVideoPlayer _videoPlayer;

	public LocalizedUIText _videoText;
	public LocalizedUIText _fullText;
	public PagingIndicator _pagingIndicator;

	/// <summary>
	/// When true, a finished video advances through Next, and the flag is passed to the player's
	/// Play call.
	/// </summary>
	private bool _playAll;
	[SerializeField]
	private RectTransform _videoView;
	[SerializeField]
	private RectTransform _textView;
	[SerializeField]
	private RectTransform _videoTextToggles;
	[SerializeField]
	private UIPickerView _tableOfContentsText;
	[SerializeField]
	private UIPickerView _tableOfContentsVideo;
	[SerializeField]
	private RectTransform _videoControls;

	[SerializeField]
	private ScrollRect _scrollRect;
	[SerializeField]
	private RectTransform _textContainer;

	[SerializeField]
	private SimpleSpinner _textSpinner;

	/// <summary>
	/// ParseText replaces this list; a chapter's index, its Id and its child index in
	/// _textContainer all line up.
	/// </summary>
	List<TextChapterData> _chapters = new List<TextChapterData> ();
	/// <summary>
	/// ParseJson appends to this list rather than replacing it.
	/// </summary>
	List<ChapterData> _videoChapters = new List<ChapterData> ();

	[Header ("Video controls")]
	[SerializeField]
	private Toggle _playAllToggle;
	[SerializeField]
	private LocalizedUIText _playAllText;
	[SerializeField]
	private Image _playAllOnImage;
	[SerializeField]
	private Image _playAllOffImage;
	[SerializeField]
	private Toggle _soundToggle;
	[SerializeField]
	private LocalizedUIText _soundText;
	[SerializeField]
	private Image _soundOnImage;
	[SerializeField]
	private Image _soundOffImage;

	private bool _sound = true;

	/// <summary>
	/// The stopwatch and the start position measure a swipe between BeginSwipe and EndSwipe.
	/// </summary>
	private Stopwatch _stopwatch;
	private Vector3 _startPos = Vector3.zero;
	/// <summary>
	/// True only while Previous selects the previous chapter, so the selection handler keeps the
	/// last part chosen by MoveLast instead of resetting to the first.
	/// </summary>
	private bool _selectLast;

	#region Base methods

	protected override void Awake ()
	{
		base.Awake ();
		_stopwatch = new Stopwatch ();
		_videoPlayer.Init ();
		_videoPlayer.OnVideoPlayerFinished += HandleOnVideoPlayerFinished;
		// When no user setting is set, default to false instead of true
		_playAll = PlayerPrefs.GetInt (PLAY_ALL, (!_playAll) ? 0 : 1) == 1;
		// _sound starts true, so the default passed here is 1 and sound stays on until the user
		// turns it off.
		_sound = PlayerPrefs.GetInt (SOUND, (!_sound) ? 0 : 1) == 1;
		// These controls may be unassigned in the scene, hence the null checks before showing the
		// stored values.
		if (_playAllToggle != null) {
			_playAllToggle.isOn = _playAll;
		}
		if (_soundToggle != null) {
			_soundToggle.isOn = _sound;
		}
		_tableOfContentsText.OnNumberOfRectTransforms += delegate(UIGridView uiGridView) {
			return _chapters.Count;
		};
		// Besides filling a cell, this keeps one TextMeshPro child in _textContainer per chapter.
		// Existing children are reused, and new ones are cloned from child 0, so child 0 must
		// exist as the template. Example: one child and three chapters means index 0 reuses it and
		// indices 1 and 2 each append a clone.
		_tableOfContentsText.OnRectTransformAtIndex += delegate(UIGridView uiGridView, RectTransform rt, int index) {
			UIPickerViewItemData uiPickerViewItemData = new UIPickerViewItemData (string.Empty, index);
			// Change the data of the UIPickerViewItem
			rt.GetComponent<UIPickerViewItem> ().SetData (uiPickerViewItemData);
			// Change the name of the cell
			rt.GetComponentInChildren<LocalizedUIText> (true).Key = _chapters [index].Name;

			rt.GetComponent<TextChapter> ().FromData (_chapters [index]);

			if (index < _textContainer.childCount) {
				_textContainer.GetChild (index).GetComponent<TextMeshProUGUI> ().text = rt.GetComponent<TextChapter> ().Text;
			} else {
				GameObject instance = GameObject.Instantiate (_textContainer.GetChild (0).gameObject);
				instance.transform.SetParent (_textContainer);
				instance.transform.localScale = Vector3.one;
				instance.GetComponent<TextMeshProUGUI> ().text = rt.GetComponent<TextChapter> ().Text;
			}
		};
		// Scrolls the text to the selected chapter, using its Id as the child index. Example: y =
		// -300 and a height of 1200 give 1 - 0.25 = 0.75, and Clamp01 keeps the result within 0 to
		// 1.
		_tableOfContentsText.OnSelectedValueChanged += delegate(UIPickerView uiPickerView, List<Toggle> activeToggleList) {
			if (activeToggleList.Count > 0) {
				int containerChildIndex = activeToggleList.First ().GetComponent<TextChapter> ().Id;
				Debug.Log ("ID : " + containerChildIndex);
				if (containerChildIndex < _textContainer.childCount) {
					float y = _textContainer.GetChild (containerChildIndex).GetComponent<RectTransform> ().localPosition.y;
					float max = _textContainer.sizeDelta.y;
					_scrollRect.verticalNormalizedPosition = Mathf.Clamp01 (1 - Mathf.Abs (y) / max);
				}

			}
		};
		_tableOfContentsText.Init ();
		_tableOfContentsVideo.OnNumberOfRectTransforms += delegate(UIGridView uiGridView) {
			return _videoChapters.Count;
		};
		_tableOfContentsVideo.OnRectTransformAtIndex += delegate(UIGridView uiGridView, RectTransform rt, int index) {
			UIPickerViewItemData uiPickerViewItemData = new UIPickerViewItemData (string.Empty, index);
			// Change the data of the UIPickerViewItem
			rt.GetComponent<UIPickerViewItem> ().SetData (uiPickerViewItemData);
			// Change the name of the cell
			rt.GetComponentInChildren<LocalizedUIText> (true).Key = _videoChapters [index].Name;
			// Set the chapter data from the video chapters list
			rt.GetComponent<Chapter> ().FromData (_videoChapters [index]);
		};
		_tableOfContentsVideo.OnSelectedValueChanged += delegate(UIPickerView uiPickerView, List<Toggle> activeToggleList) {
			if (activeToggleList.Count > 0) {
				// Selecting a chapter restarts at its first part, unless stepping back into it from
				// the next chapter, and resets the page count to that chapter's number of parts.
				_pagingIndicator.NumPages = activeToggleList.First ().GetComponent<Chapter> ().Items.Count;
				if (!_selectLast) {
					activeToggleList.First ().GetComponent<Chapter> ().MoveFirst ();
				}
				// Plays the chapter's current part, which is the first part or the last when
				// _selectLast is set.
				LoadContent ();
			}
		};
		_tableOfContentsVideo.Init ();

		// Show loading images
		_tableOfContentsText.LoadingImage.gameObject.SetActive (true);
		_tableOfContentsVideo.LoadingImage.gameObject.SetActive (true);

		// If no video is available we shouldn't use the video text toggles
		if (GeneralUtil.IsNullOrEmpty (GameManager.Singleton.CurrentGame.Theme.VideoInstructions)) {
			_videoTextToggles.gameObject.SetActive (false);
		}

		// Default to the text view
		ToggleTextView (true);
		ToggleVideoView (false);
	}

	/// <summary>
	/// Downloads start only once the scene has moved in. In kiosk mode only the text instructions
	/// load, with the language folder swapped for the default locale's language. Example: locale
	/// "fr_BE" becomes "fr", and ".../nl/rules.txt" becomes ".../fr/rules.txt". Only the first of
	/// the nl, fr and en folders found is replaced.
	/// </summary>
	protected override void MoveInComplete ()
	{
		base.MoveInComplete ();
		if (BulldogAppManager.Singleton.KioskMode) {
			string textUrl = GameManager.Singleton.CurrentGame.Theme.Instructions;
			if (GeneralUtil.IsNullOrEmpty (textUrl)) {
				return;
			}
			string lan = LanguageManager.Singleton.DefaultLocale.Split ('_') [0];
			if (textUrl.Contains ("/nl/")) {
				textUrl = textUrl.Replace ("/nl/", "/" + lan + "/");
			} else if (textUrl.Contains ("/fr/")) {
				textUrl = textUrl.Replace ("/fr/", "/" + lan + "/");
			} else if (textUrl.Contains ("/en/")) {
				textUrl = textUrl.Replace ("/en/", "/" + lan + "/");
			}
			DownloadObject d = SharedCachingManager.Singleton.LoadFromCacheOrDownload (textUrl, 1, SharedCachingType.TEXTASSET);
			// The third delegate receives an error message to log, and the fourth receives the
			// finished download whose text is parsed.
			d.Subscribe (null, null, delegate(string error) {
				Debug.LogError (error);
			}, delegate(WWW www) {
				ParseText (www.text);
			}
		);
		} else {
			if (GeneralUtil.IsNotNullOrEmpty (GameManager.Singleton.CurrentGame.Theme.Instructions)) {
				DownloadObject d = SharedCachingManager.Singleton.LoadFromCacheOrDownload (GameManager.Singleton.CurrentGame.Theme.Instructions, 1, SharedCachingType.TEXTASSET);
				d.Subscribe (null, null, delegate(string error) {
					Debug.LogError (error);
				}, delegate(WWW www) {
					ParseText (www.text);
				}
		);
			}
			// Video instructions are loaded only outside kiosk mode.
			if (GeneralUtil.IsNotNullOrEmpty (GameManager.Singleton.CurrentGame.Theme.VideoInstructions)) {
				DownloadObject d = SharedCachingManager.Singleton.LoadFromCacheOrDownload (GameManager.Singleton.CurrentGame.Theme.VideoInstructions, 1, SharedCachingType.TEXTASSET);
				d.Subscribe (null, null, delegate(string error) {
					Debug.LogError (error);
				}, delegate(WWW www) {
					ParseJson (www.text);
				}
		);
			}
		}
	}

	/// <summary>
	/// Example: the lines "#####Setup", "Deal cards" and "#####Turns" give two chapters, Ids 0 and
	/// 1. The first holds "&lt;b&gt;Setup&lt;/b&gt;" and "Deal cards". Lines before the first
	/// heading are dropped.
	/// </summary>
	private void ParseText (string text)
	{
		_chapters = new List<TextChapterData> ();
		using (StringReader sr = new StringReader(text)) {
			string line;
			int i = 0;
			while ((line = sr.ReadLine()) != null) {
				if (line.StartsWith ("#####")) {
					// New chapter starts
					TextChapterData chapter = new TextChapterData ();
					chapter.Name = line.Substring (5);
					chapter.Id = i++;
					chapter.Lines.Add ("<b>" + line.Substring (5) + "</b>");
					_chapters.Add (chapter);
				} else {
					// Add the line to the current chapter
					if (_chapters.Count > 0 && _chapters [_chapters.Count - 1] != null) {
						_chapters [_chapters.Count - 1].Lines.Add (line);
					}
				}
			}
		}
		// Rebuilding the cells also rebuilds the text container through the OnRectTransformAtIndex
		// callback.
		_tableOfContentsText.RefreshData ();
		if (_textSpinner != null) {
			_textSpinner.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Expects "chapters", each with "id", "name" and "subchapters". Each subchapter has "id" and
	/// "text", and may have "video" and "audio". The video path gets the theme's URL prefix. The
	/// audio value is treated as a localization key, and the localized result is appended to the
	/// base URL.
	/// </summary>
	private void ParseJson (string text)
	{
		JSONObject json = new JSONObject (text);
		foreach (JSONObject chapterObj in json ["chapters"].list) {
			ChapterData receivedChapterData = new ChapterData ();
			receivedChapterData.Id = (int)chapterObj ["id"].n;
			receivedChapterData.Name = chapterObj ["name"].str;

			foreach (JSONObject subChapterObj in chapterObj ["subchapters"].list) {
				SubChapterData receivedSubChapterData = new SubChapterData ();
				receivedSubChapterData.Id = (int)subChapterObj ["id"].n;
				if (subChapterObj.HasField ("video")) {
					receivedSubChapterData.Video = ThemeManager.Singleton.ActiveTheme.GetUrlPrefix () + subChapterObj ["video"].str;
				}
				if (subChapterObj.HasField ("audio")) {
					receivedSubChapterData.Audio = BulldogAppManager.Singleton.BaseURL + LanguageManager.Singleton.GetValue (subChapterObj ["audio"].str);
				}
				receivedSubChapterData.Text = subChapterObj ["text"].str;

				receivedChapterData.Items.Add (receivedSubChapterData);
			}
			_videoChapters.Add (receivedChapterData);
		}
		_tableOfContentsVideo.RefreshData ();
	}

	protected override void Start ()
	{
		base.Start ();
	}

	/// <summary>
	/// Tags the view with the game's scene, or with the scene name when no game is set.
	/// </summary>
	protected override void AnalyticsTrackView ()
	{
		base.AnalyticsTrackView ();
		if (GameManager.Singleton.CurrentGame != null) {
			AnalyticsUtil.TrackEvent (Application.loadedLevelName, GameManager.Singleton.CurrentGame.GameScene);
		} else {
			AnalyticsUtil.TrackEvent (Application.loadedLevelName, Application.loadedLevelName);
		}
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		// Unsubscribing stops the player from calling into this scene after it is destroyed.
		_videoPlayer.OnVideoPlayerFinished -= HandleOnVideoPlayerFinished;
	}

	#endregion

	/// <summary>
	/// A hidden view is taken out of layout and moved off-screen. ignoreLayout on the video view
	/// also tells LoadContent whether the video view is showing. Hiding pauses the player. Showing
	/// replays the active part, or asks the picker to select the first chapter when none is active.
	/// </summary>
	public void ToggleVideoView (bool isOn)
	{
		_videoView.GetComponent<LayoutElement> ().ignoreLayout = !isOn;
		if (!isOn) {
			_videoView.localPosition = new Vector3 (9999f, 9999f, 0f);
		}
		_tableOfContentsVideo.gameObject.SetActive (isOn);
		_videoControls.gameObject.SetActive (isOn);
		if (!isOn) {
			_videoPlayer.Paused = true;
		}
		if (isOn) {
			if (_tableOfContentsVideo.ActiveToggles.Count > 0) {
				LoadContent ();
			} else {
				_tableOfContentsVideo.SetActiveByIntValue (0);
			}
		}
	}

	/// <summary>
	/// Hides or shows the text view the same way as the video view, without any playback handling.
	/// </summary>
	public void ToggleTextView (bool isOn)
	{
		_textView.GetComponent<LayoutElement> ().ignoreLayout = !isOn;
		if (!isOn) {
			_textView.localPosition = new Vector3 (9999f, 9999f, 0f);
		}
		_tableOfContentsText.gameObject.SetActive (isOn);
	}

	/// <summary>
	/// At a chapter's first part, this jumps to the previous chapter's last part. Example: picker
	/// value 2 becomes 1. At value 0 the clamp keeps 0, so the same chapter is moved to its last
	/// part.
	/// </summary>
	public void Previous ()
	{
		// When there are active toggles -> play part
		if (_tableOfContentsVideo.ActiveToggles.Count > 0) {
			Chapter active = _tableOfContentsVideo.ActiveToggles.First ().GetComponent<Chapter> ();
			if (active.IsFirst) {
				// Get ID of the button to the left of the active toggle
				int nextActive = Mathf.Clamp (_tableOfContentsVideo.ActiveToggles.First ().GetComponent<UIPickerViewItem> ().GetData ().IntValue - 1, 0, _tableOfContentsVideo.CellCount - 1);
				_tableOfContentsVideo.GetItemsByIntValue (nextActive).First ().GetComponent<Chapter> ().MoveLast ();
				// Set the active chapter
				_selectLast = true;
				_tableOfContentsVideo.SetActiveByIntValue (nextActive);
				_selectLast = false;
			} else {
				active.MovePrevious ();
				LoadContent ();
			}
		}
	}

	/// <summary>
	/// Replays the current part only when the control turns on.
	/// </summary>
	public void Reload (bool isOn)
	{
		if (isOn) {
			LoadContent ();
		}
	}

	/// <summary>
	/// At a chapter's last part, this jumps to the next chapter's first part. Example: with 4 cells
	/// and value 3, Clamp(4, 0, 3) stays at 3, so the last chapter restarts at its first part.
	/// </summary>
	public void Next ()
	{
		// When there are active toggles -> play part
		if (_tableOfContentsVideo.ActiveToggles.Count > 0) {
			Chapter active = _tableOfContentsVideo.ActiveToggles.First ().GetComponent<Chapter> ();
			if (active.IsLast) {
				int nextActive = Mathf.Clamp (_tableOfContentsVideo.ActiveToggles.First ().GetComponent<UIPickerViewItem> ().GetData ().IntValue + 1, 0, _tableOfContentsVideo.CellCount - 1);
				_tableOfContentsVideo.GetItemsByIntValue (nextActive).First ().GetComponent<Chapter> ().MoveFirst ();
				// Set the active chapter
				_tableOfContentsVideo.SetActiveByIntValue (nextActive);
			} else {
				active.MoveNext ();
				LoadContent ();
			}
		}
	}

	/// <summary>
	/// Does nothing when no chapter is active or the video view is hidden. The page indicator is
	/// 1-based, so ActiveInt 0 shows page 1. The caption is always set, but playback starts only
	/// when the part has a video URL. The analytics label joins the scene with "chapterId.partId",
	/// for example "2.3".
	/// </summary>
	private void LoadContent ()
	{
		if (_tableOfContentsVideo.ActiveToggles.Count > 0 && !_videoView.GetComponent<LayoutElement> ().ignoreLayout) {
			Chapter active = _tableOfContentsVideo.ActiveToggles.First ().GetComponent<Chapter> ();
			_pagingIndicator.CurrentPage = _tableOfContentsVideo.ActiveToggles.First ().GetComponent<Chapter> ().ActiveInt + 1;
			SubChapterData subChapter = active.Active;
			_videoText.Key = subChapter.Text;
			if (GeneralUtil.IsNotNullOrEmpty (subChapter.Video)) {
				_videoPlayer.Play (subChapter.Video, subChapter.Audio, _playAll);
			}
			if (active != null && subChapter != null) {
				AnalyticsUtil.TrackEvent ("How to play", "Load content", GameManager.Singleton.CurrentGame.GameScene + " " + active.Id + "." + subChapter.Id);
			}
		}
	}

	private void HandleOnVideoPlayerFinished ()
	{
		// With play all on, each finished part leads into the next, across chapter boundaries.
		if (_playAll) {
			Next ();
		}
	}

	/// <summary>
	/// Saves the choice, then updates the label key and the on and off images to match, and tracks
	/// the change.
	/// </summary>
	public void TogglePlayAll (bool isOn)
	{
		_playAll = isOn;
		// Save preference
		PlayerPrefs.SetInt (PLAY_ALL, (!_playAll) ? 0 : 1);
		if (_playAllText != null) {
			_playAllText.Key = (!_playAll) ? "howtoplay.playall.off" : "howtoplay.playall.on";
		}
		if (_playAllOnImage != null) {
			_playAllOnImage.gameObject.SetActive (_playAll);
		}
		if (_playAllOffImage != null) {
			_playAllOffImage.gameObject.SetActive (!_playAll);
		}
		// Track tutorial
		if (_playAll) {
			AnalyticsUtil.TrackEvent ("How to play", "Toggle play all", "On");
		} else {
			AnalyticsUtil.TrackEvent ("How to play", "Toggle play all", "Off");
		}
	}

	public void ToggleSound (bool isOn)
	{
		_sound = isOn;
		// Save preference
		PlayerPrefs.SetInt (SOUND, (!_sound) ? 0 : 1);
		if (_soundText != null) {
			_soundText.Key = (!_sound) ? "howtoplay.sound.off" : "howtoplay.sound.on";
		}
		if (_soundOnImage != null) {
			_soundOnImage.gameObject.SetActive (_sound);
		}
		if (_soundOffImage != null) {
			_soundOffImage.gameObject.SetActive (!_sound);
		}
		// Sound mutes only the player's AudioPlayer; playback itself continues.
		_videoPlayer.AudioPlayer.mute = !_sound;
		// Track tutorial
		if (_sound) {
			AnalyticsUtil.TrackEvent ("How to play", "Toggle sound", "On");
		} else {
			AnalyticsUtil.TrackEvent ("How to play", "Toggle sound", "Off");
		}
	}

	public void BeginSwipe ()
	{
		Debug.Log ("Begin swipe");
		_stopwatch.Reset ();
		_stopwatch.Start ();
		_startPos = Input.mousePosition;
	}

	/// <summary>
	/// Counts as a swipe only when it takes less than 1000 ms and moves more horizontally than
	/// vertically. A move to the left goes to the next part. Example: from (500,300) to (300,320)
	/// gives dx = -200 and dy = 20, which calls Next.
	/// </summary>
	public void EndSwipe ()
	{
		Debug.Log ("End swipe");
		_stopwatch.Stop ();
		if (_stopwatch.ElapsedMilliseconds < 1000) {
			// Fast swipe?
			Vector3 direction = Input.mousePosition - _startPos;
			if (Mathf.Abs (direction.x) > Mathf.Abs (direction.y)) {
				// Horizontal swipe
				if (direction.x < 0) {
					Next ();
				} else {
					Previous ();
				}
			}
		}
	}
}
