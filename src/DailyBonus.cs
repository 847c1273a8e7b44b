/*
 * Shows five daily-bonus tiles whose states follow the current bonus counter from
 * DailyBonusManager, plus a text with that day's coin amount, and leaves the scene when the bonus
 * is collected.
 */
using UnityEngine;

using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;

public class DailyBonus : BaseScene
{
    [Header("DailyBonus fields")]
    public LocalizedUIText text;

    public DailyBonusTile day1;

    public DailyBonusTile day2;

    public DailyBonusTile day3;

    public DailyBonusTile day4;

    public DailyBonusTile day5;

	/// <summary>
	/// Adds nothing to the base behaviour.
	/// </summary>
	protected override void Awake()
    {
        base.Awake();
    }

	protected override void Start()
    {
        base.Start();

        // Counter is the zero-based current day: tiles below it show Complete, the matching tile
        // Today, later tiles Incomplete. Counter 2 gives days 1-2 Complete, day 3 Today, days 4-5
        // Incomplete.
        int counter = MonoSingleton<DailyBonusManager>.Instance.CurrentDailyBonus.Counter;
        Debug.Log("counter: " + counter);

        // A counter of 5 or more makes all five tiles Complete; a negative counter leaves all of
        // them Incomplete.
        day1.SetState(counter == 0 ? DailyBonusTile.State.Today : (counter > 0 ? DailyBonusTile.State.Complete : DailyBonusTile.State.Incomplete));
        day2.SetState(counter == 1 ? DailyBonusTile.State.Today : (counter > 1 ? DailyBonusTile.State.Complete : DailyBonusTile.State.Incomplete));
        day3.SetState(counter == 2 ? DailyBonusTile.State.Today : (counter > 2 ? DailyBonusTile.State.Complete : DailyBonusTile.State.Incomplete));
        day4.SetState(counter == 3 ? DailyBonusTile.State.Today : (counter > 3 ? DailyBonusTile.State.Complete : DailyBonusTile.State.Incomplete));
        day5.SetState(counter == 4 ? DailyBonusTile.State.Today : (counter > 4 ? DailyBonusTile.State.Complete : DailyBonusTile.State.Incomplete));

        // The language key is built by appending the counter, so counter 2 reads
        // "dailybonus.coins.counter2"; each possible counter needs its own key.
        text.Args = new[] { LanguageManager.Singleton.GetValue("dailybonus.coins.counter" + counter) };
    }

	public void CollectDailyBonus ()
    {
        Debug.Log("Collecting daily bonus.");

        // Nothing here awards the bonus; this method only leaves the scene, loading the Dashboard
        // when the Preloader came before it rather than returning there.
        if (BulldogAppManager.Singleton.PreviousScene == "Preloader")
        {
            BulldogAppManager.Singleton.LoadScene("Dashboard");
        }
        else
        {
            BulldogAppManager.Singleton.LoadPreviousScene();
        }
    }
}
