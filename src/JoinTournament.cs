/*
 * Shows the consent screen for joining the current competition and performs the paid join. Start
 * fills the title, recap, fee, agreement and rules texts. It picks extended texts when the
 * competition's Data has its own privacy-policy or rules URL, and the application-wide URL
 * otherwise. The two link handlers open the same URL choice after FormatURL adds the competition
 * key. JoinClick checks the coin balance, deducts the entrance fee and then joins, refunding the
 * fee if the join fails. isJoining blocks repeated clicks until a failure path clears it.
 */
using UnityEngine;
using Jalvanor.Thylacine.Commons.Managers;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Util;

public class JoinTournament : BaseScene
{
	[Header ("Join tournaments fields")]
	public LocalizedUIText _title;
	public LocalizedUIText _recap;
	public LocalizedUIText _agreeText;
	public LocalizedUIText _priceText;
	public LocalizedUIText _rulesText;
	
	public UnityEngine.UI.Image _policyImage;
	public Sprite _extendedPolicySprite;
	
	JalvaNor.Cobra.Core.Model.CobraCompetition _competition;

	bool isJoining = false;
	
	protected override void Start ()
	{
		base.Start ();

		_competition = GameManager.Singleton.CurrentCompetition;

		// A fee of 0 shows the localised "free" text; any other fee is shown as its number.
		_priceText.Key = _competition.EntranceFee != 0 ? _competition.EntranceFee.ToString () : LanguageManager.Singleton.GetValue ("privacypolicy.price.free");

		if (_competition.Data.ContainsKey ("privacypolicy_url")) {
			//load extended parameters
			string url = _competition.Data ["privacypolicy_url"].ToString ();
			
			_title.Key = "privacypolicy.extended.title";
			// The recap key is built per competition from its Key, so each competition can have
			// its own recap text.
			_recap.Key = _competition.Key + ".privacypolicy.extended.recap";
			// Shows the link only up to the first '?'; a URL without '?' is shown whole.
			_agreeText.SetKey ("privacypolicy.extended.agree", new string[]{url.Split ('?')[0]});
			_policyImage.sprite = _extendedPolicySprite;
			
		} else {
			string url = BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString ("privacypolicy_url");
			//load standard parameters
			_recap.Key = "privacypolicy.standard.recap";
			_agreeText.SetKey ("privacypolicy.standard.agree", new string[]{url.Split ('?')[0]});
		}

		if (_competition.Data.ContainsKey ("competition_rules_url")) {
			//load extended parameters
			string url = _competition.Data ["competition_rules_url"].ToString ();
			_rulesText.SetKey ("competition.rules.extended.agree", new string[]{url.Split ('?')[0]});
		} else {

			string url = BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString ("competition_rules_url");
			//load standard parameters
			_rulesText.SetKey ("competition.rules.standard.agree", new string[]{url.Split ('?')[0]});
		}
	}
	
	protected override void AnalyticsTrackView ()
	{
		base.AnalyticsTrackView ();
		if (GameManager.Singleton.CurrentGame != null) {
			if (GameManager.Singleton.CurrentCompetition != null) {
				// The competition key is added to the event only when both a game and a
				// competition are set.
				AnalyticsUtil.TrackEvent (Application.loadedLevelName, GameManager.Singleton.CurrentGame.GameScene, GameManager.Singleton.CurrentCompetition.Key);
			} else {
				AnalyticsUtil.TrackEvent (Application.loadedLevelName, GameManager.Singleton.CurrentGame.GameScene);
			}
		} else {
			AnalyticsUtil.TrackEvent (Application.loadedLevelName, Application.loadedLevelName);
		}
	}
	
	public void URLClick ()
	{
		string url = BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString ("privacypolicy_url");
		if (_competition.Data.ContainsKey ("privacypolicy_url")) {
			url = _competition.Data ["privacypolicy_url"] + "";	
		}
		
		// Passes the competition key under the name "competition" along with the chosen URL.
		url = BulldogAppManager.Singleton.Service.Services.FormatURL (url, new string[]{"competition", _competition.Key});
		
		DebugConsole.Log (url);
		
		Application.OpenURL (url);
	}
	
	public void URL2Click ()
	{
		string url = BulldogAppManager.Singleton.Service.Services.ApplicationInfo.GetString ("competition_rules_url");
		if (_competition.Data.ContainsKey ("competition_rules_url")) {
			url = _competition.Data ["competition_rules_url"] + "";	
		}
		
		url = BulldogAppManager.Singleton.Service.Services.FormatURL (url, new string[]{"competition", _competition.Key});
		
		DebugConsole.Log (url);
		
		Application.OpenURL (url);
	}
	
	public void JoinClick ()
	{
		if (isJoining) {
			// Ignores clicks while a join is in progress; a successful join leaves the flag set
			// while the scene moves out.
			return;
		}

		isJoining = true;

		// Captured once, so the fee check, deduction and refund all use the competition seen at
		// click time.
		JalvaNor.Cobra.Core.Model.CobraCompetition comp = GameManager.Singleton.CurrentCompetition;
		
		BulldogAppManager.Singleton.GetCoins (delegate (Services services, int value) {
			if (value < comp.EntranceFee){
				UIAlertView.Singleton.Clear ();
				UIAlertView.Singleton.SetText ("joincompetition.notenoughcoins");
				UIAlertView.Singleton.SetPrimaryButton ("general.popup.yes", delegate() {
					// Saving the current scene lets the store come back here after a purchase.
					StoreView.ReturnToSceneAfterPurchase = Application.loadedLevelName;
					MoveOutAndInvoke ("StoreClickTweenComplete");
				});
				UIAlertView.Singleton.SetSecondaryButton ("general.popup.no");
				UIAlertView.Singleton.Show ();
				// No coins were taken on this path, so the flag is simply cleared.
				isJoining = false;
			} else {
				// Coins are taken first, and the competition is joined only after the deduction
				// succeeds; a failed join gives them back.
				BulldogAppManager.Singleton.DecrementCoinsAsync (
					comp.EntranceFee, 
					"join competition: " + comp.Key,
					delegate(Services s1) {
					// An exception thrown while starting the join also refunds the fee, but with a
					// different alert key from a failed join.
					try {
							BulldogAppManager.Singleton.Service.Services.Gamification.JoinCompetitionAsync (
						comp, 
						null,
						delegate(Services s2, JalvaNor.Cobra.Core.Model.CobraCompetition competition) {
							// The competition returned by the service replaces the current one
							// before leaving through BackClick.
							GameManager.Singleton.CurrentCompetition = competition;
							BackClick ();
						}, 
						delegate(Services s2, ServiceException e) {
							isJoining = false;
							BulldogAppManager.Singleton.IncrementCoins (comp.EntranceFee, "refund join competition: " + comp.Key);
							UIAlertView.Singleton.ShowSimple ("privacypolicy.failed");
						}
						);
					} catch (System.Exception ex) {
							isJoining = false;
							BulldogAppManager.Singleton.IncrementCoins (comp.EntranceFee, "refund join competition: " + comp.Key);
							UIAlertView.Singleton.ShowSimple ("privacypolicy.extrauserinfomissing");
							UnityEngine.Debug.LogException (ex);
						}
				},
				delegate(Services s1, ServiceException e) {
					// The deduction failed, so nothing is refunded and the flag is cleared.
					isJoining = false;
					UIAlertView.Singleton.ShowSimple (e.Message);
					UnityEngine.Debug.LogException (e);
				}
				);
			}
		}, delegate (Services services, ServiceException e) {
			isJoining = false;
			UIAlertView.Singleton.ShowSimple (e.Message);
			UnityEngine.Debug.LogException (e);
		});
	}
	
	void StoreClickTweenComplete ()
	{
		BulldogAppManager.Singleton.LoadScene ("Store");
	}
	
	public override void BackClick ()
	{
		// Check to see if they got sent here from the Competition Reward 
		if (Reward.UnlockCompetitionKey != null) {
			// When a reward competition key is set, going back leads to the Tournaments scene
			// instead of the base back behaviour.
			MoveOutAndInvoke ("GoToTournaments");
		} else {
			base.BackClick ();
		}
	}
	
	void GoToTournaments ()
	{
		BulldogAppManager.Singleton.LoadScene ("Tournaments");
	}
}
