using UnityEngine;
using System;
using System.Collections.Generic;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Util;
#if !UNITY_DESKTOP
#endif

public class Themes : BaseScene
{

	#region themes
	[Header("Theme fields")]
	public UIGridView ThemeGridView;
	public LocalizedUIText NoThemesAvailableText;
	private List<ThemeGridCellData> themeList = new List<ThemeGridCellData>();
	#endregion

    private List<CobraCampaign> campaignList;
    private int numLoaded = 0;

	// Use this for initialization
	protected override void Start () {
		base.Start ();
        NoThemesAvailableText.gameObject.SetActive(false);
		this.ThemeGridView.OnNumberOfRectTransforms	+= delegate( UIGridView uiGridView) {
            return this.themeList == null ? 0 : this.GetCellCount(this.themeList.Count, 8);
		};

		this.ThemeGridView.OnRectTransformAtIndex += delegate( UIGridView uiGridView, RectTransform rt, int index) {
			ThemeGridCell cell = rt.GetComponent<ThemeGridCell>();
			cell.OnClick -= HandleOnClick;
			cell.OnClick += HandleOnClick;
		    if (index < this.themeList.Count) {
		        cell.SetTheme(this.themeList[index]);
		    } else {
                cell.SetTheme(new ThemeGridCellData(null, null));
		    }
		};
	}
	
	protected override void MoveInComplete()
	{
		base.MoveInComplete();

		var services = BulldogAppManager.Singleton.Service.Services;

		services.Product.GetCampaignsAsync(services.CurrentUser, services.CurrentUser.Locale, LanguageManager.Singleton.GetLanguageFromLocale(services.CurrentUser.Locale), BulldogAppManager.Singleton.Extra,
			this.GetCampaignsSuccessHandler, this.GetCampaignsErrorHandler);
	}

    public struct ThemeGridCellData {
        public CobraCampaign campaign;
        public CobraTheme theme;
        public ThemeGridCellData(CobraCampaign campaign, CobraTheme theme) {
            this.campaign = campaign;
            this.theme = theme;
        }
    }


    private void GetCampaignsSuccessHandler(Services s, List<CobraCampaign> campaignList) {
        this.campaignList = campaignList;
        if (campaignList.Count == 0) {
            this.NoThemesAvailableText.gameObject.SetActive(true);
            this.ThemeGridView.gameObject.SetActive(false);
        }
        for (int i = 0; i < campaignList.Count; i++) {
            CobraCampaign campaign = campaignList[i];
            s.Product.GetThemesAsync(s.CurrentUser.Key, s.CurrentUser.Locale, LanguageManager.Singleton.GetLanguageFromLocale(s.CurrentUser.Locale), BulldogAppManager.Singleton.Extra, campaign.Key,
                delegate (Services srvs, List<CobraTheme> list) {
                    foreach (CobraTheme theme in list) {
                        this.themeList.Add(new ThemeGridCellData(campaign, theme));
                    }
                    this.OnThemesLoaded();
                },
            delegate (Services srvs, ServiceException e) {
                DebugConsole.Log("error " + e.DefaultErrorMessage);
                this.OnThemesLoaded();
            });
        }
    }

    private void GetCampaignsErrorHandler(Services s, ServiceException e) {
        DebugConsole.Log("error " + e.DefaultErrorMessage);
        this.NoThemesAvailableText.gameObject.SetActive(true);
        this.ThemeGridView.gameObject.SetActive(false);
    }

    private void OnThemesLoaded() {
        this.numLoaded++;
		if (this.numLoaded == this.campaignList.Count) {
            if (this.themeList.Count == 0) {
		        this.NoThemesAvailableText.gameObject.SetActive(true);
		        this.ThemeGridView.gameObject.SetActive(false);
		    } else {
		        this.NoThemesAvailableText.gameObject.SetActive(false);

                // Sort by campaign priorty and then theme priority;
                this.themeList.Sort(delegate (ThemeGridCellData x, ThemeGridCellData y) {
                    if (x.campaign.Priority > y.campaign.Priority) {
                        return 1;
                    }

                    if (x.campaign.Priority < y.campaign.Priority) {
                        return -1;
                    }

                    if (x.theme.Priority > y.theme.Priority) {
                        return 1;
                    }

                    if (x.theme.Priority < y.theme.Priority) {
                        return -1;
                    }

                    return 0;
                });

		        this.ThemeGridView.Init();
		    }
		}
    }

    private void HandleOnClick(ThemeGridCell cell) {
        if (cell.GetTotalCost() > 0) {
			BulldogAppManager.Singleton.Service.Services.Product.UnlockThemeAsync(cell.Theme.Key, cell.Campaign.Key, BulldogAppManager.Singleton.Service.Services.CurrentUser, cell.Theme.Cost,
				delegate(Services services) {
                    DoChangeThemeOrCampaign(cell);
				},
				delegate(Services services, ServiceException e) {
					DebugConsole.LogException(e);
				}
			);
		} else {
			DoChangeThemeOrCampaign(cell);
		}
    }

    private void DoChangeThemeOrCampaign(ThemeGridCell cell) {
        this.DoChangeThemeOrCampaign(cell.Campaign.Key, cell.Theme.Key);
    }

    private void DoChangeThemeOrCampaign(string campaignKey, string themeKey) {
        String selectedThemeString = "{\"campaign-key\": \"" + campaignKey + "\", \"theme-key\": \"" + themeKey + "\", \"current\": true }";
        String prefString = "[" + selectedThemeString + "]";

        // Load from PrefString
        JSONObject prefJson = null;
        if (PlayerPrefs.HasKey(BulldogAppManager.STORED_CAMPAIGNTHEME_KEY))
        {
            prefJson = new JSONObject(PlayerPrefs.GetString(BulldogAppManager.STORED_CAMPAIGNTHEME_KEY));
        }

        if (prefJson != null)
        {
            bool foundTheme = false;
            for (int i = prefJson.list.Count - 1; i >= 0; i--)
            {
                bool selected = false;
                JSONObject campaignThemeJso = prefJson.list[i];
                if (campaignKey.Equals(campaignThemeJso.GetField("campaign-key").str))
                {
                    if (campaignThemeJso.HasField("theme-key")
                        && themeKey.Equals(campaignThemeJso.GetField("theme-key").str))
                    {
                        selected = true;
                        foundTheme = true;
                    }
                }

                campaignThemeJso.SetField("current", selected);
            }

            if (!foundTheme)
            {
                prefJson.Add(new JSONObject(selectedThemeString));
            }
            
            prefString = prefJson.Print();
        }

		PlayerPrefs.SetString(BulldogAppManager.STORED_CAMPAIGNTHEME_KEY, prefString);
		PlayerPrefs.Save();
		AnalyticsUtil.TrackEvent("Theme", "Change", campaignKey);

		base.MoveOutAndInvoke("LoadNewTheme");
    }

	private void LoadNewTheme()
	{
		UIAlertView.Singleton.LoaderColor = Color.black;
		UIAlertView.Singleton.ShowSimpleLoader();
		BulldogAppManager.Singleton.OnUserChangeHandled += HandleOnUserChangeHandled;
		BulldogAppManager.Singleton.HandleUserChange();
	}

	private void HandleOnUserChangeHandled()
	{
		BulldogAppManager.Singleton.OnUserChangeHandled -= HandleOnUserChangeHandled;
		UIAlertView.Singleton.Close();
		BulldogAppManager.Singleton.LoadScene("Dashboard");
	}

    private int GetCellCount(int numThemes, int cellsPerScreen) {
        if (numThemes == 0) {
            numThemes = cellsPerScreen; // Display as empty page
        } else if (numThemes > cellsPerScreen) {
            return numThemes;
        }

        int n = numThemes;
        while ((n%cellsPerScreen) != 0) {
            n++;
        }
        return n;
    }
}
