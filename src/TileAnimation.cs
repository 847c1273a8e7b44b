/*
 * Shows localized key/value pairs in two texts, swapping pairs on each animation callback, or
 * shows one pair or a fallback key without animating. Callers Reset, Add pairs, then
 * StartAnimation, while callbacks advance the shared index.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalvanor.Thylacine.Commons.Managers;


public class TileAnimation : MonoBehaviour {

	public Animator Animator;
	public AnimationCallback AnimationCallback;

	public LocalizedUIText Text1;
	public LocalizedUIText Text2;

	private List<string> keys;
	private List<object> values;
    /// <summary>
    /// Index of the next pair to show, wrapped to 0 at Count.
    /// </summary>
    private int current;

	public void StopAnimation()
	{
		Animator.speed = 0f;
		Animator.Play("StatsSwap", -1, 0f);
	}

    /// <summary>
    /// Freezes the animator at the start of StatsSwap and replaces the lists, dropping earlier
    /// pairs.
    /// </summary>
    public void Reset()
	{
 		Text1.SetKey (string.Empty);
		Text2.SetKey (string.Empty);
        current = 0;

		StopAnimation ();
		
		this.keys = new List<string>();
		this.values = new List<object>();
	}

    public void Add(string key, object value)
    {
        // Lazily creates the lists on first use.
        if (keys == null)
        {
            Reset();
        }

        this.keys.Add(key);
        this.values.Add(value);
    }

    public int Count
    {
        get { return keys.Count; }
    }


    void OnEnable()
	{
        AnimationCallback.OnExecute += HandleStatsAnimationExecute;
	}

	void OnDisable()
	{
        AnimationCallback.OnExecute -= HandleStatsAnimationExecute;
	}

	public void StartAnimation(string notAvailableKey)
	{
        // With no pairs, the fallback key is shown top-left.
        if (keys == null || keys.Count == 0)
        {
            Text1.GetComponent<TMPro.TextMeshProUGUI>().alignment = TMPro.TextAlignmentOptions.TopLeft;
            Text1.Key = notAvailableKey;
            StopAnimation();
        }
        else if (keys.Count>1)
        {
            // Two or more pairs run the animator and fill both texts now.
            Text1.GetComponent<TMPro.TextMeshProUGUI>().alignment = TMPro.TextAlignmentOptions.Center;
            Animator.speed = 1f;
            HandleStatsAnimationExecute();
        }  else
        {
            Text1.GetComponent<TMPro.TextMeshProUGUI>().alignment = TMPro.TextAlignmentOptions.Center;
            Text1.Key = LanguageManager.Singleton.GetValue(keys[0], FormatValue(values[0]));
            StopAnimation();
        }
       
	}


    /// <summary>
    /// Fills both texts with consecutive pairs, wrapping; with 3 pairs, calls show (0,1), then
    /// (2,0), then (1,2).
    /// </summary>
    private void HandleStatsAnimationExecute()
	{
		if (keys != null)
		{
			Text1.SetKey(keys[current], FormatValue(values[current]));

			current++;
			if (current == keys.Count)
			{
				current = 0;
			}

			Text2.SetKey(keys[current], FormatValue(values[current]));

			current++;
			if (current == keys.Count)
			{
				current = 0;
			}
		}
	}

	string FormatValue(object value)
	{
		// Floats use the localized percentage format; a null value throws on ToString.
		if (value is float)
		{
			string formatString = LanguageManager.Singleton.GetValue("gamedashboard.stats.percentageformat");
			return string.Format (formatString, value);
		}
		return value.ToString();
	}

	
}
