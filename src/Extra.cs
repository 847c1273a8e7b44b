/*
 * Runs a screen that unlocks a reward from a code, which is either typed in or passed to
 * HandleOnDetected. When the screen finishes moving in, it downloads every file listed under
 * "touchcode-data" and keeps each pending download in downloadObjects until one of the two
 * handlers removes it. A coroutine waits for that list to empty, then hides the spinning loader
 * and starts the touch area animation. Both input paths go through InternalHandleCodeEntered. It
 * asks the product service for a token and stores the first reward in Reward before loading the
 * "Reward" scene.
 */
using UnityEngine;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Util;
using JalvaNor.Cobra.Core.Model;
using Jalvanor.Thylacine.Commons.Managers;
using System.Collections;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.View;

public class Extra : BaseScene {

	public tk2dSprite loader;
	public SlicedInputField _codeInput;

	public List<tk2dSprite> _fullMarkers = new List<tk2dSprite> ();
	public Animator _touchArea;
	public static string Code;
	public static string ReturnToScene;
	private static ProductService.GetTokenErrorHandler cachedTokenErrorHandler;
	public List<DownloadObject> downloadObjects = new List<DownloadObject> ();

	protected override void Awake() {
		base.Awake ();

		// Forces the centre container's anchoring to update straight after base setup, but only
		// when the container has an AnchorControl.
		AnchorControl targetCenterControl = tilesTargetsContainerCenter.GetComponent<AnchorControl> ();
		if (targetCenterControl != null) {
			targetCenterControl.ForceUpdate ();
		}
	}

	protected override void Start() {
		base.Start ();
		// Puts the code from the last successful unlock back into the field, so returning from the
		// Reward scene shows it again.
		if (_codeInput != null && Reward.CurrentCode != null) {
			_codeInput.Text = Reward.CurrentCode;
		}
	}

	protected override void MoveInComplete() {
		base.MoveInComplete ();
		ApplicationInfo application_Info = BulldogAppManager.Singleton.Service.Services.ApplicationInfo;

		List<string> ts = application_Info.GetStringList ("touchcode-data");

		foreach (string t in ts) 
		{
			DownloadObject dl = SharedCachingManager.Singleton.LoadFromCacheOrDownload (BulldogAppManager.Singleton.BaseURL + t, 1, SharedCachingType.TEXTASSET);
			// Either handler removes the download from downloadObjects, which is what lets
			// LoadingDataFiles finish.
			dl.Subscribe (null, null, new DownloadObject.DownloadError (DownloadErrorHandler), new DownloadObject.DownloadComplete (DownloadSuccessHandler));
			downloadObjects.Add (dl);
		}

		// If "touchcode-data" is empty, the coroutine finds no downloads and hides the loader on
		// its first run.
		StartCoroutine (LoadingDataFiles());
	}

	protected override void OnEnable() {
		base.OnEnable ();
	}

	protected override void OnDisable() {
		base.OnDisable ();
	}

	private void DownloadErrorHandler(DownloadObject dl, string error) 
	{
		Debug.LogError (error);
		this.downloadObjects.Remove (dl);
	}

	private void DownloadSuccessHandler(DownloadObject dl, UnityEngine.WWW www) 
	{
		this.downloadObjects.Remove (dl);
	}

	IEnumerator LoadingDataFiles() 
	{
		// Polls once per frame. A download that never reaches either handler keeps the loader
		// visible.
		while (this.downloadObjects.Count > 0) 
		{
			yield return null;
		}
		loader.gameObject.SetActive (false);
		_touchArea.SetTrigger ("Start");
	}

	void HandleOnDetected (string mainName, string subName, float score) 
	{ 
		_codeInput.Text = mainName;
		InternalHandleCodeEntered (true);
	}

	protected override void  Update() {
		base.Update ();
		for (int i = 0; i < _fullMarkers.Count; i++) 
		{
			// Marker i is shown only when the touch count is greater than Count - 1 + i. With 3
			// markers, 3 touches show marker 0 only and 4 touches show markers 0 and 1.
			int toucheScreenCount = _fullMarkers.Count - 1 + i;
			int touchCount = Input.touchCount;
			_fullMarkers [i].gameObject.SetActive (toucheScreenCount - touchCount < 0);
		}
		loader.transform.Rotate(Vector3.back, 360 * Time.deltaTime);
	}

	public void HandleCodeEntered() 
	{
		InternalHandleCodeEntered (false);
	}

	private void InternalHandleCodeEntered(bool touchCode)
	{
		string code = _codeInput.Text;
		// Analytics records the attempt before the empty check, so empty submissions are tracked
		// as well.
		if (touchCode)
			JalvaNor.Cobra.Core.Util.AnalyticsUtil.TrackEvent ("Unlock", "Touchcode", code);
		else
			JalvaNor.Cobra.Core.Util.AnalyticsUtil.TrackEvent ("Unlock", "Code", code);
		
		if (code == string.Empty) {
			UIAlertView.Singleton.ShowSimple ("extra.code.incorrect");
			return;
		}

		Services services = BulldogAppManager.Singleton.Service.Services;
		ProductService productService = services.Product;

		string code2 = code;
			
		ProductService.GetTokenSuccessHandler okh = new ProductService.GetTokenSuccessHandler ((Services sender1, CobraToken token) => {

			if (token.RewardList.Count > 0) {

				// These static values are read back by Start and cleared by BackClick.
				Reward.CurrentCode = code;
				Reward.CurrentReward = token.RewardList [0];

				MoveOutAndInvoke ("HandleCodeCorrectTweenComplete");
			} else {
				UIAlertView.Singleton.ShowSimple ("extra.code.incorrect");
			}
		});

		// Stored in a static field and created only once, then reused by every instance. It uses
		// only singletons, so it holds no reference to a particular screen.
		if (cachedTokenErrorHandler == null)
			cachedTokenErrorHandler = new ProductService.GetTokenErrorHandler ((Services sender, ServiceException e) => {

				Debug.Log ("error" + e);
				UIAlertView.Singleton.ShowSimple ("extra.code.incorrect");
			});

		productService.GetTokenAsync (code2, okh, cachedTokenErrorHandler);

		_codeInput.CloseKeyboard ();
	}

	private void HandleCodeCorrectTweenComplete() {
		BulldogAppManager.Singleton.LoadScene ("Reward");
	}
		
	public override void BackClick() {
		Reward.CurrentCode = null;
		Reward.CurrentReward = null;
		// Goes to the requested scene once and then clears it, so later back presses fall through
		// to the base behaviour.
		if (ReturnToScene != null)
		{
			BulldogAppManager.Singleton.LoadScene (ReturnToScene, false);
			ReturnToScene = null;
		}
		else 
			base.BackClick ();
	}

	private void Destroy()
	{
		Code = null;
	}

}
