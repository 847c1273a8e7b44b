/*
 * Animates coins flying to a total counter. Each request waits its delay in a coroutine, spawns a
 * copy of coinInstance, and moves it along a straight or three-point path while it briefly grows
 * and then shrinks. iTween calls back into this object by method name, first to shrink the coin
 * and then to destroy it. The coin flagged as last makes the total indicator pulse.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Service;

public class CoinAnimator : MonoBehaviour
{
	public GameObject coinInstance;
	public CoinIndicator totalCoinIndicator;

	void Start ()
	{
		
	}
	
	/// <summary>
	/// Spawns a coin which then moves from 'start' to 'end',
	/// player will see the coin wok just like it is 'thrown'.
	/// </summary>
	public void SpawnAndMoveCoinToTotal(Vector3 start, Vector3 middle, Vector3 end, float delay)
	{
		SpawnAndMoveCoinToTotal(start, middle, end, delay, false, false);
	}		
	
	public void SpawnAndMoveCoinToTotal(Vector3 start, Vector3 middle, Vector3 end, float delay, bool firstone, bool lastone)
	{
		StartCoroutine(SpawnAndMoveCoinToTotal_part2(start, middle,  end, delay, firstone, lastone));
	}		

	private IEnumerator SpawnAndMoveCoinToTotal_part2(Vector3 start, Vector3 middle, Vector3 end, float delay, bool firstone, bool lastone)
	{
		yield return new WaitForSeconds(delay);
		
		GameObject coin = Instantiate(coinInstance);
		coin.transform.position = start;
		// The int overload of Random.Range excludes its maximum, so the tilt is between -30 and -1
		// degrees.
		coin.transform.localEulerAngles = new Vector3(0,0,Random.Range(-30, 0));
		coin.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
		Vector3[] path = new Vector3[] { start, end };
		// A zero middle point is treated as no middle point, so the coin goes straight to the end.
		if (middle != Vector3.zero)
		{
			path = new Vector3[] { start, middle, end };
		}
		
		Hashtable args = new Hashtable();
		args.Add("coin", coin);
		args.Add("lastone", lastone);
		
		// The 0.5-second move matches the 0.2-second grow plus the 0.3-second shrink that
		// OnCoinScaled starts.
		iTween.MoveTo(coin, iTween.Hash("easeType", "linear", "time", 0.5,
			"path", path, "islocal", false, "oncomplete", "OnCoinOnTotal", "oncompletetarget", this.gameObject,
			"oncompleteparams", args, "delay", 0));
		
		iTween.ScaleTo(coin, iTween.Hash("easeType", "linear", "time", 0.2f,
			"scale", new Vector3(2.5f, 2.5f, 1f), "islocal", false, "oncomplete", "OnCoinScaled", "oncompletetarget", this.gameObject,
			"oncompleteparams", args, "delay", 0));
		
	}

	void OnCoinScaled(Hashtable args)
	{
		GameObject coin = (GameObject)args["coin"];
		
		iTween.ScaleTo(coin, iTween.Hash("easeType", "linear", "time", 0.3f,
			"scale", new Vector3(1,1,1), "islocal", false, "delay", 0));
	}

	/// <summary>
	/// Named in the move's oncomplete, so it must keep this name; only the last coin triggers the
	/// punch on the total.
	/// </summary>
	void OnCoinOnTotal(Hashtable args)
	{
		GameObject coin = (GameObject)args["coin"];
		bool lastone = (bool)args["lastone"];
		
		Destroy(coin);
		
		if (lastone)
		{
			iTween.PunchScale(totalCoinIndicator.gameObject, iTween.Hash("x", 0.5f, "y", 0.5f, "time", 0.8f));
		}
	}
}
