/*
 * Displays one theme choice within a campaign. SetTheme copies the campaign and theme from the
 * cell data, sets the localized title, and marks the cell selected when both keys match the app's
 * current campaign and theme. A price is shown only for a positive cost. Clicks raise OnClick with
 * the cell itself, and the background alpha encodes the selected, empty and normal states.
 */
using Jalvanor.Thylacine.Commons.Managers;
using JalvaNor.Cobra.Core.Model;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ThemeGridCell : MonoBehaviour
{
    public LocalizedUIText TitleLabel;
    public GameObject Corner;
    public UIPriceView Prize;

    public CobraCampaign Campaign;
    public CobraTheme Theme;

    /// <summary>
    /// True only while this cell matches the app's current campaign and theme; it is recomputed on
    /// each SetTheme.
    /// </summary>
    private bool selected = false;

    public delegate void OnClickHandler(ThemeGridCell cell);
    public event OnClickHandler OnClick;

    public void SetTheme(Themes.ThemeGridCellData data)
    {
        selected = false;

        Campaign = data.campaign;
        Theme = data.theme;

        Prize.gameObject.SetActive(false);

        if (Theme != null && Campaign != null)
        {
            TitleLabel.gameObject.SetActive(true);
            // The title key is built as themes.<campaign key>.<theme key>.
            TitleLabel.SetKey("themes." + Campaign.Key + "." + Theme.Key);
            if (Campaign.Key.Equals(BulldogAppManager.Singleton.CurrentCampaign.Key) && Theme.Key.Equals(BulldogAppManager.Singleton.CurrentTheme.Key))
            {
                selected = true;
            }

			int totalCost = GetTotalCost();
			if (totalCost > 0)
            {
                Prize.gameObject.SetActive(true);
                Prize.Price = totalCost;
            }
        }
        else
        {
            TitleLabel.gameObject.SetActive(false);
        }

        Corner.SetActive(selected);
        UpdateBackgroundAlpha(selected);
    }   

    public void InternalOnClick()
    {
        // A click on the cell that is already selected, or a click with no subscriber, does
        // nothing.
        if(OnClick != null && !selected)
        {
            OnClick(this);
            UpdateBackgroundAlpha(true);
        }
    }

    public void UpdateBackgroundAlpha(bool selected)
    {
        Color c = Color.white;

        // Alpha is 70/255 when selected, 15/255 with no theme and 50/255 otherwise; the parameter
        // is checked before Theme.
        if( selected)
        {
            c.a = 70f / 255f;
        }
        else if (Theme == null)
        {
            c.a = 15f / 255f;
        }
        else
        {
            c.a = 50f / 255f;
        }

        GetComponent<UnityEngine.UI.Image>().color = c;
    }

    public int GetTotalCost()
    {
        int total = 0;

		// Only a purchasable theme that is still locked adds its Cost; otherwise the total stays 0
		// and SetTheme leaves the price hidden. Theme must be non-null here.
		if (Theme.Purchasable && Theme.UnlockStatus == CobraCampaign.LOCKED)
		{
			total += Theme.Cost;
		}

        return total;
    }
}
