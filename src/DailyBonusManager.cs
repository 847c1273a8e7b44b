/*
 * Fetches the current user's daily bonus, keeps it in CurrentDailyBonus and loads the DailyBonus
 * scene. The object survives scene loads, no request is made without a current user, and errors
 * other than DAILY_BONUS_NOT_APPLICABLE are logged.
 */
using UnityEngine;

using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Model;

public class DailyBonusManager : MonoSingleton<DailyBonusManager> {

	private CobraDailyBonus _currentDailyBonus;

	public CobraDailyBonus CurrentDailyBonus {
		get{ return _currentDailyBonus; }
	}

	protected override void Init()
	{
		if( !Initialized )
		{
			base.Init();
			DontDestroyOnLoad (gameObject);
		}
	}

	public void GetDailyBonus(){

		DebugConsole.Log ("GetDailyBonus");
		
		if (BulldogAppManager.Singleton.Service.Services.CurrentUser != null) {
			BulldogAppManager.Singleton.Service.Services.Gamification.GetDailyBonusAsync (GetDailyBonusSuccessHandler, GetDailyBonusErrorHandler);
		}
	}

	public void GetDailyBonusSuccessHandler(Services services, CobraDailyBonus bonus){
	
		// Stored before the scene load so the DailyBonus scene can read it through
		// CurrentDailyBonus.
		_currentDailyBonus = bonus;

		BulldogAppManager.Singleton.LoadScene ("DailyBonus");
	}

	public void GetDailyBonusErrorHandler(Services services, ServiceException e){

		// already got a daily bonus today
		if (ServiceError.ByCode (e.Error.Code) != ServiceError.DAILY_BONUS_NOT_APPLICABLE) {
			DebugConsole.LogError ("GetDailyBonusErrorHandler:\n" + e.Error.Code);
		}
	}




}
