/*
 * Shows the player's coin count, fetching it on Start or on ForceUpdate and counting the label up
 * or down to the new value over one second.
 */
using UnityEngine;
using JalvaNor.Cobra.Core.Service;
using System.Globalization;

public class CoinIndicator : MonoBehaviour {
	private int _coins;
	private LocalizedUIText _text;
	private bool _active = true;
	
	void Awake()
	{
		_text = gameObject.GetComponent<LocalizedUIText>();
	}
	
	// Use this for initialization
	void Start () {
		ForceUpdate();
	}
	
	/// <summary>
	/// Forces the coin indicator to update its contents
	/// </summary>
	public void ForceUpdate()
	{
		// While Active is false, no request is made.
		if (_active == false) return;
		BulldogAppManager.Singleton.GetCoins(GetCoinsSuccessHandler, GetCoinsErrorHandler);
	}

	private void GetCoinsSuccessHandler(Services services, int value)
	{
		try
		{
			// Stopping first keeps an earlier count tween from running against the new one; a
			// MissingReferenceException from a destroyed object is swallowed.
			iTween.Stop (gameObject);
			iTween.ValueTo (gameObject, iTween.Hash ("from", _coins, "to", value, "time", 1.0f, "onupdate", "ChangeCoins"));
		}
		catch (MissingReferenceException) { /* ignore */ }
	}
	
	private void GetCoinsErrorHandler(Services services, ServiceException e)
	{
		DebugConsole.LogException(e);
	}
	
	private void ChangeCoins(float newValue)
	{
		if (_text != null)
		{
			// Shows whole numbers with space-separated thousands, so 12345 appears as 12 345.
			// _coins is kept equal to the shown value, so the next tween starts from it.
			NumberFormatInfo nfo = new NumberFormatInfo();
			nfo.NumberDecimalDigits = 0;
			nfo.NumberGroupSeparator = " ";
			_coins = (int)newValue;
			_text.Args = new string[] { _coins.ToString("N", nfo) };
		}
	}

	public bool Active
	{
		get { return _active; }
		set { _active = value; }
	}

}
