/*
 * Kiosk start screen offering two catalog games, a language choice and how-to-play pages. Start
 * clears the scene history and the current game. After move-in the catalog is loaded, and its
 * first two entries fill the two game views and hide their spinners. Choosing a game sets it as
 * current by key and starts a practice game once the exit tween finishes.
 */
using UnityEngine;
using UnityEngine.UI;

using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Model;

using Jalvanor.Thylacine.Commons.Managers;

public class KioskDashboard : BaseScene
{
	[Header ("Kiosk fields")]
	public CatalogItemView _gameOneView;
	public CatalogItemView _gameTwoView;

	public SimpleSpinner _gameOneSpinner;
	public SimpleSpinner _gameTwoSpinner;
	
	protected override void Start ()
	{
		// Remove History on Load
		BulldogAppManager.Singleton.ResetSceneHistory (Application.loadedLevelName);
		base.Start ();
		GameManager.Singleton.ClearCurrentGame ();
		
	}
	
	public void CatalogGameItemClick (CatalogItemView view)
	{
		GameManager.Singleton.SetCurrentGameByKey (view.GetGameKey ());
		MoveOutAndInvoke ("GameDashboardClickTweenComplete");
	}
	
	void GameDashboardClickTweenComplete ()
	{

		GameManager.Singleton.StartPracticeGame ();
	}
	
	protected override void MoveInComplete ()
	{
		base.MoveInComplete ();
		GameManager.Singleton.LoadCatalog ();
		// With fewer catalog entries, the matching spinner stays visible and that view gets no
		// click handler.
		if (GameManager.Singleton.Catalog.Count >= 1) {
			BulldogCatalogGame catalogGame1 = GameManager.Singleton.Catalog [0];
			_gameOneView.SetData (catalogGame1);
			// Added on each MoveInComplete, so the handler is attached once per move-in.
			_gameOneView.OnClick += CatalogGameItemClick;
			_gameOneSpinner.gameObject.SetActive (false);
		}
		if (GameManager.Singleton.Catalog.Count >= 2) {
			BulldogCatalogGame catalogGame2 = GameManager.Singleton.Catalog [1];
			_gameTwoView.SetData (catalogGame2);
			_gameTwoView.OnClick += CatalogGameItemClick;
			_gameTwoSpinner.gameObject.SetActive (false);
		}
	}

	#region Change Language
	void DutchClick()
	{
		LanguageManager.Singleton.DefaultLocale = "nl_be";
	}

	public void FrenchClick()
	{
		LanguageManager.Singleton.DefaultLocale = "fr_be";
	}

	public void EnglishClick()
	{
		LanguageManager.Singleton.DefaultLocale = "en_uk";
	}
	#endregion
		
	public void Howtoplay1Click ()
	{
		// The game key comes from catalog order, so each how-to-play button matches the view at
		// the same position.
		GameManager.Singleton.SetCurrentGameByKey (GameManager.Singleton.Catalog [0].Theme.Key);
		MoveOutAndInvoke ("HowtoplayClickTweenComplete");
	}
	
	public void Howtoplay2Click ()
	{
		GameManager.Singleton.SetCurrentGameByKey (GameManager.Singleton.Catalog [1].Theme.Key);
		MoveOutAndInvoke ("HowtoplayClickTweenComplete");
	}
	
	void HowtoplayClickTweenComplete ()
	{
		BulldogAppManager.Singleton.LoadScene ("How_To_Play");
	}
	
}
