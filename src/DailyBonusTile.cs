/*
 * Shows one daily bonus tile's state by switching three child objects on or off.
 */
using UnityEngine;

public class DailyBonusTile:MonoBehaviour
{

	public enum State
	{
		Incomplete, Today, Complete
	}

	public GameObject today;
	public GameObject complete;
	public GameObject incomplete;

	public void SetState (State state)
	{
		Debug.Log (state);
	
		switch (state)
		{
			case State.Incomplete:
				this.today.SetActive (false);
				this.complete.SetActive (false);
				this.incomplete.SetActive (true);
				break;
			
			// Today keeps the incomplete object on and turns the today object on as well, while
			// Complete shows only the complete object.
			case State.Today:
				this.today.SetActive (true);
				this.complete.SetActive (false);
				this.incomplete.SetActive (true);
				break;
			
			case State.Complete:
				this.today.SetActive (false);
				this.complete.SetActive (true);
				this.incomplete.SetActive (false);
				break;
		}
	}
}
