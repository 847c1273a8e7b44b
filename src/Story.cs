/*
 * Story scene that hides the no-story message on Awake. When the move-in completes, it hides the
 * spinner if one is assigned and shows that message. For analytics, it reports the current game's
 * scene, or the loaded level name when no game is current.
 */
using UnityEngine;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.View;

using JalvaNor.Cobra.Core.Util;

public class Story : BaseScene {

    #region Editor properties
    public LocalizedTextMeshPro _noStoryText;
	public SimpleSpinner _storySpinner;
	#endregion

	#region Unity lifecycle
	protected override void Awake() {
		base.Awake();

		_noStoryText.gameObject.SetActive(false);
	}

	protected override void Start() {
		base.Start();
	}

	protected override void MoveInComplete() {
		base.MoveInComplete();
		if (_storySpinner != null)
			_storySpinner.gameObject.SetActive (false);
		_noStoryText.gameObject.SetActive(true);
	}
    #endregion

	protected override void AnalyticsTrackView() {
		base.AnalyticsTrackView();

		if (GameManager.Singleton.CurrentGame != null) {
			// The loaded level name is the event's first argument in both branches; only the
			// second differs.
			AnalyticsUtil.TrackEvent(Application.loadedLevelName, GameManager.Singleton.CurrentGame.GameScene);
		} else {
			AnalyticsUtil.TrackEvent(Application.loadedLevelName, Application.loadedLevelName);
		}
	}
}
