/*
 * Shows a reward unlocked by a code as a scene: it lays the reward's visible items out in a paged
 * grid, lets the player collect them, and then routes to the next scene. Other code sets the
 * static CurrentReward, CurrentCode, IsCheckingExternally and UnlockCompetitionKey before the
 * scene starts. Start overrides the theme with one built from the reward, and OnDestroy removes it
 * again. Collecting either runs the external check or activates the token through the service. The
 * outcome is then handled by ActivateTokenComplete or ActivateTokenFailedComplete, which
 * MoveOutAndInvoke calls by name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalvanor.Thylacine.Commons;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.View;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Model;

public class Reward : BaseScene
{
	[Header("Reward fields")]
	public LocalizedUIText NoRewardsAvailableText;
	public UIGridView RewardsGridView;
	public LocalizedUIText Description;
	public RawImage Image;
	public PagingIndicator PagingIndicator;
	public LocalizedUIButton VisitWebsiteButton;
	public LocalizedUIButton CollectButton;

	public static string UnlockCompetitionKey;
	public static string CurrentCode;
	public static CobraReward CurrentReward;
	public static bool IsCheckingExternally = false;
	private BulldogTheme previousTheme;
	private int invisibleItemIndexOffset;
	private BulldogTheme _rewardTheme;

	protected override void Start()
	{
		previousTheme = ThemeManager.Singleton.ActiveTheme;
		// The reward theme is derived from the theme active at entry. It is loaded before
		// base.Start so the base setup already sees it.
		_rewardTheme = ThemeManager.Singleton.CreateFromCobraReward(CurrentReward, previousTheme);
		ThemeManager.Singleton.LoadOverrideTheme(_rewardTheme, true);
		base.Start ();

		RewardsGridView.OnNumberOfRectTransforms += delegate(UIGridView uiGridView) {
			// Visible items are rounded up to whole screens of four cells. For example, 5 visible
			// items give 8 cells.
			return CurrentReward == null ? 0 : GetCellCount(GetNumVisibleRewards(), 4);
		};

		// Cells past the visible count are padding and get a null reward. For the rest,
		// invisibleItemIndexOffset skips "campaign" and "theme" items. The offset is kept across
		// calls and only grows, so each index is shifted by every hidden item skipped so far.
		RewardsGridView.OnRectTransformAtIndex += delegate (UIGridView uiGridView, RectTransform rt, int index) {
			RewardGridCell rewardGridCell = rt.GetComponent<RewardGridCell>();
			if (index > GetNumVisibleRewards()-1) {
				rewardGridCell.SetReward(null);
			} else {
				CobraRewardItem cobraReward = CurrentReward.Items[index + invisibleItemIndexOffset];

				while (cobraReward.Type == "campaign" || cobraReward.Type == "theme")
			    {
					invisibleItemIndexOffset++;
					cobraReward = CurrentReward.Items[index + invisibleItemIndexOffset];
				}

				rewardGridCell.SetReward(cobraReward);
			}
			// The snapper counts one item per column of four cells. The paging indicator mirrors
			// that and is hidden when there is only one page.
			RewardsGridView.ScrollRect.GetComponent<DragSnapper>().itemCount = GetColumnCount(GetNumVisibleRewards(), 4);

			PagingIndicator.NumPages = RewardsGridView.ScrollRect.GetComponent<DragSnapper>().itemCount;
			PagingIndicator.CurrentPage = 1;
			PagingIndicator.gameObject.SetActive(PagingIndicator.NumPages > 1);
		};

		RewardsGridView.ScrollRect.GetComponent<DragSnapper>().OnSnapped += delegate(int column) {
			// The snapper reports zero-based columns, while the indicator's pages start at one.
			PagingIndicator.CurrentPage = column + 1;
		};

		Description.Key = CurrentReward.Description;

		// The image stays hidden until the header image download in MoveInComplete delivers a
		// texture.
		Image.gameObject.SetActive(false);

		if (CurrentReward.VisitUrl == null) {
			VisitWebsiteButton.Interactable = false;
		}

		// In external-check mode the collect button only acknowledges, so it shows the OK label.
		if (IsCheckingExternally) {
			CollectButton.Key = "general.popup.ok";
		}
	}

	protected override void MoveInComplete()
	{
		base.MoveInComplete ();
		RewardsGridView.Init();

		if (Image != null && CurrentReward.HeaderImage != null) {
			string path = _rewardTheme.GetPathForFile(CurrentReward.HeaderImage);
			// The header image is resolved through the reward theme, then loaded from cache or
			// downloaded as a texture. Only the last subscriber callback is used, and it shows the
			// image once the texture arrives.
			DownloadObject downloadObject = SharedCachingManager.Singleton.LoadFromCacheOrDownload(path, 1, SharedCachingType.TEXTURE);
			downloadObject.Subscribe(
				null,
				null,
				null,
				delegate(WWW www) {
				Image.texture = www.texture;
				Image.gameObject.SetActive(true);
			});
		}
	}

	private int GetNumVisibleRewards() {
		if (CurrentReward != null) {
			int num = 0;
			foreach(CobraRewardItem item in CurrentReward.Items) {
				if (item.Type != "campaign" && item.Type != "theme") {
					num++;
				}
			}
			return num;
		}
		return 0;
	}
	
	/// <summary>
	/// Returns the count rounded up to a multiple of cellsPerScreen, with at least one full screen.
	/// With 4 per screen: 0 gives 4, 5 gives 8, and 8 stays 8.
	/// </summary>
	private int GetCellCount(int numRewards, int cellsPerScreen) {
		if (numRewards == 0) {
			numRewards = cellsPerScreen;
		}
		for (; numRewards%cellsPerScreen != 0; numRewards++) {}
		return numRewards;
	}

	private int GetColumnCount(int numRewards, int cellsPerScreen) {
		numRewards = GetCellCount(numRewards, cellsPerScreen);
		// The cell count is already a multiple of cellsPerScreen, so the division is exact. For
		// example, 8 cells give 2 columns.
		return (int)Mathf.Max((float)numRewards/(float)cellsPerScreen);
	}

	public void CollectClickHandler()
	{
		// Nothing happens unless CheckCurrentUser returns true.
		if (BulldogAppManager.Singleton.CheckCurrentUser()) {
			if (IsCheckingExternally) {
				BulldogAppManager.Singleton.CheckExternallyUnlockedContent(false);
			} else {
				BulldogAppManager.Singleton.Service.Services.Product.ActivateTokenAsync(CurrentCode, BulldogAppManager.Singleton.Service.Services.CurrentUser, delegate(Services services) {
					MoveOutAndInvoke("ActivateTokenComplete");
					MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/unlock_success", null);
				}, delegate(Services services, ServiceException e) {
					// Two known token errors show an alert whose back button leaves through
					// ActivateTokenFailedComplete. Any other error is only logged and sounded, and
					// the scene stays open.
					if (e.Error == ServiceError.TOKEN_ALREADY_ACTIVATED) {
						UIAlertView.Singleton.Clear();
						UIAlertView.Singleton.SetText(LanguageManager.Singleton.GetValue("reward.errors.tokenalreadyactivated"));
						UIAlertView.Singleton.ShowLoader = false;
						UIAlertView.Singleton.SetPrimaryButton(LanguageManager.Singleton.GetValue("general.popup.back"), delegate() {
							MoveOutAndInvoke("ActivateTokenFailedComplete");
						});
						UIAlertView.Singleton.Show();
						MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/unlock_failure", null);
					} else if (e.Error == ServiceError.TOKEN_CONSTRAINT_VIOLATED_MAX_USERS) {
						UIAlertView.Singleton.Clear();
						UIAlertView.Singleton.SetText(LanguageManager.Singleton.GetValue("reward.errors.tokenmaxusersconstraintviolated"));
						UIAlertView.Singleton.ShowLoader = false;
						UIAlertView.Singleton.SetPrimaryButton(LanguageManager.Singleton.GetValue("general.popup.back"), delegate() {
							MoveOutAndInvoke("ActivateTokenFailedComplete");
						});
						UIAlertView.Singleton.Show();
						MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/unlock_failure", null);
					} else {
						Debug.LogException(e);
						MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/unlock_failure", null);
					}
				});
			}
		}
	}

	public void VisitWebsiteClickHandler() {
		if (VisitWebsiteButton.Interactable) {
			string url = BulldogAppManager.Singleton.Service.Services.FormatURL(CurrentReward.VisitUrl, "reward", CurrentCode);
			Debug.Log(url);
			Application.OpenURL(url);
		}
	}

	private void ActivateTokenFailedComplete() {
		BulldogAppManager.Singleton.LoadPreviousScene();
		Reward.CurrentCode = null;
		Reward.CurrentReward = null;
	}

	private void ActivateTokenComplete() {
		bool hasThemeOrCampaign = false;
		bool hasCompetition = false;

		// The loop stops at the first theme or campaign item. A competition item counts only when
		// the second '|' field of its value equals UnlockCompetitionKey, as with "x|abc" and key
		// "abc".
		foreach(CobraRewardItem rewardItem in CurrentReward.Items) {
			if (rewardItem.Type == "theme" || rewardItem.Type == "campaign") {
				hasThemeOrCampaign = true;
				Debug.Log("rewarditem.value: " + rewardItem.Value);
				break;
			} else if (rewardItem.Type == "competition") {
				string[] info = rewardItem.Value.Split('|');
                if (info.Length > 1 && Reward.UnlockCompetitionKey == info[1])
				{
					hasCompetition = true;
				}
			}
		}

		if (hasThemeOrCampaign) {
			Debug.Log("Reload theme or campaign?");
		}

		// The JoinTournament scene is chosen only for a matching competition with no theme or
		// campaign item. Otherwise the player goes to the Dashboard.
		if (hasCompetition && !hasThemeOrCampaign) {
			BulldogAppManager.Singleton.LoadScene("JoinTournament", false);
		} else {
			BulldogAppManager.Singleton.LoadScene("Dashboard");
		}

		Reward.CurrentCode = null;
		Reward.CurrentReward = null;
	}

	private void HandleOnUserChangeHandled()
	{
		// The handler unsubscribes itself, so it runs once per subscription.
		BulldogAppManager.Singleton.OnUserChangeHandled -= HandleOnUserChangeHandled;
		UIAlertView.Singleton.Close();
		BulldogAppManager.Singleton.LoadScene("Dashboard");
	}

	protected override void OnDestroy() {
		base.OnDestroy();

		// Removes the override theme that Start loaded.
		ThemeManager.Singleton.UnloadAllOverrideThemes();
	}

	public override void BackClick() {
		// The static reward state is cleared only in external-check mode. Otherwise it is left for
		// other code to clear.
		if (IsCheckingExternally) {
			IsCheckingExternally = false;
			Reward.CurrentCode = null;
			Reward.CurrentReward = null;
		}
		base.BackClick();
	}
}
