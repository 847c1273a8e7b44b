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

	protected override void Awake()
    {
        base.Awake();
    }

	protected override void Start()
    {
        base.Start();

        // Counter is the zero-based current day: tiles below it show Played, the matching tile
        // Active, later tiles Inactive. Counter 2 gives days 1-2 Played, day 3 Active, days 4-5
        // Inactive.
        int counter = MonoSingleton<DailyBonusManager>.Instance.CurrentDailyBonus.Counter;
        Debug.Log("counter: " + counter);

        day1.SetState(counter == 0 ? DailyBonusTile.State.Active : (counter > 0 ? DailyBonusTile.State.Played : DailyBonusTile.State.Inactive));
        day2.SetState(counter == 1 ? DailyBonusTile.State.Active : (counter > 1 ? DailyBonusTile.State.Played : DailyBonusTile.State.Inactive));
        day3.SetState(counter == 2 ? DailyBonusTile.State.Active : (counter > 2 ? DailyBonusTile.State.Played : DailyBonusTile.State.Inactive));
        day4.SetState(counter == 3 ? DailyBonusTile.State.Active : (counter > 3 ? DailyBonusTile.State.Played : DailyBonusTile.State.Inactive));
        day5.SetState(counter == 4 ? DailyBonusTile.State.Active : (counter > 4 ? DailyBonusTile.State.Played : DailyBonusTile.State.Inactive));

        // The coin text key is built from the counter, so counter 2 reads
        // "dailybonus.coins.counter2".
        text.Args = new[] { LanguageManager.Singleton.GetValue("dailybonus.coins.counter" + counter) };
    }

	public void CollectDailyBonus ()
    {
        Debug.Log("Collecting daily bonus.");

        // Coming straight from the preloader there is no useful scene to return to, so the
        // dashboard is opened instead.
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
