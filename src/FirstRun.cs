/*
 * Provides the first-run choices: register, log in, continue offline or redeem a code. Register,
 * login and code entry go ahead only when CheckConnectivity returns true, while continuing offline
 * skips that check. Each choice plays the move-out transition and then calls a scene-loading
 * method named by string. Code redemption asks the product service for a token and opens the
 * "Reward" scene with its first reward.
 */
using UnityEngine;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Util;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.View;

public class FirstRun : BaseScene 
{
	public SlicedInputField code;


	public void RegisterClick() 
	{
		if (BulldogAppManager.Singleton.CheckConnectivity ()) 
		{
			// The string must match a method name exactly, or nothing is loaded after the
			// transition.
			MoveOutAndInvoke ("RegisterClickTweenComplete");
		}
	}
		
	private void RegisterClickTweenComplete() 
	{
		BulldogAppManager.Singleton.LoadScene ("Register");
	}
	

	public void LoginClick() 
	{
		if (BulldogAppManager.Singleton.CheckConnectivity ()) {
			MoveOutAndInvoke ("LoginClickTweenComplete");
		}
	}
		
	private void LoginClickTweenComplete() 
	{
		BulldogAppManager.Singleton.LoadScene ("Login");
	}
	

	public void ContinueOfflineClick() 
	{
		MoveOutAndInvoke("ContinueOfflineClickTweenComplete");
	}

	private void ContinueOfflineClickTweenComplete() 
	{
		BulldogAppManager.Singleton.LoadScene("Dashboard");
	}
		
	private void EnterCodeOKClick() 
	{
		if (BulldogAppManager.Singleton.CheckConnectivity()) {

			code.CloseKeyboard ();

			string codevalue = code.TextMesh.text;

			// The attempt is tracked before the empty check, so empty submissions are recorded
			// too.
			JalvaNor.Cobra.Core.Util.AnalyticsUtil.TrackEvent ("Unlock", "Code", codevalue);

			if (codevalue == string.Empty) {
				UIAlertView.Singleton.ShowSimple ("extra.code.incorrect");
				return;
			}

			Services services = BulldogAppManager.Singleton.Service.Services;
			services.Product.GetTokenAsync(codevalue, 
				(Services servicesInner, CobraToken token) => 
				{
					// A token without rewards is treated the same as an invalid code.
					if (token.RewardList.Count > 0) 
					{
						Reward.CurrentCode = codevalue;
						Reward.CurrentReward = token.RewardList [0];

						MoveOutAndInvoke("HandleCodeCorrectTweenComplete");
					} 
					else 
					{
						UIAlertView.Singleton.ShowSimple ("extra.code.incorrect");
					}
				},
				(Services servicesInner, ServiceException ex) =>
				{
					Debug.Log("error" + ex);
					UIAlertView.Singleton.ShowSimple ("extra.code.incorrect");
				}
			);
		}
	}


	private void HandleCodeCorrectTweenComplete() 
	{
		BulldogAppManager.Singleton.LoadScene ("Reward");
	}

}
