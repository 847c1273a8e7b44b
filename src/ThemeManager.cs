/*
 * Holds the app's visual themes in one lazily created singleton: a list of base themes, a list of
 * override themes, and the active one of each. Activating either rebuilds the BackgroundManager
 * background set and raises the static OnChange event, and ActiveTheme merges the active override
 * over the active base. Themes given as JSON to LoadTheme have their resources loaded first and
 * are stored only when that succeeds, with OnThemeLoaded reporting each result. Themes loaded by
 * URL are also cached per URL in _loadedThemes, which exists only after Init.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.Managers;

using JalvaNor.Cobra.Core.Model;

public class ThemeManager
{
	public delegate void ThemeChangeAction ();
	public static event ThemeChangeAction OnChange;

    public delegate void ThemeLoadedHandler(bool success, BulldogTheme theme);
    public event ThemeLoadedHandler OnThemeLoaded;

    BulldogTheme _activeTheme;
	BulldogTheme _activeOverrideTheme;

	List<BulldogTheme> _themes = new List<BulldogTheme>();
	List<BulldogTheme> _overrideThemes = new List<BulldogTheme>();

    /// <summary>
    /// Null until Init; GetThemeByUrl and the URL overload of LoadTheme depend on it.
    /// </summary>
    Dictionary<string, BulldogTheme> _loadedThemes;

	static ThemeManager _singleton;

	/// <summary>
	/// One-shot: ManageBackgrounds honours it on the next activation and then clears it.
	/// </summary>
	public bool ForceFirstBackground = false;

	ThemeManager () {}

	public static ThemeManager Singleton {
		get {
			// First access creates the instance and activates a default theme, setting only its
			// primary color, which already rebuilds the backgrounds through BackgroundManager.
			if (_singleton == null) {
				_singleton = new ThemeManager();
				BulldogTheme defaultTheme = new BulldogTheme();
				defaultTheme.PrimaryThemeColor = GeneralUtil.HexToColor("#de0024B3");
				_singleton.ActivateTheme(defaultTheme);
			}
			return _singleton;
		}
	}

    public void Init()
    {
        _loadedThemes = new Dictionary<string, BulldogTheme>();
    }

    public void LoadTheme (string theme, bool activate = false)
    {
        BulldogTheme bulldogTheme = BulldogTheme.ParseFromJSON(theme);
        bulldogTheme.OnResourcesLoadedSuccess += new BulldogTheme.OnResourcesLoadedSuccessHandler(OnResourcesLoadedSuccess);
        bulldogTheme.OnResourcesLoadedError += new BulldogTheme.OnResourcesLoadedErrorHandler(OnResourcesLoadedError);
        // The theme is added to _themes only from OnResourcesLoadedSuccess, so a failed load
        // leaves it out; activate is carried through to that handler.
        bulldogTheme.LoadResources(activate);
    }

    private void OnResourcesLoadedSuccess(BulldogTheme theme, bool activate)
    {
        // Both handlers are removed first, so each theme reports only once, whichever outcome
        // arrives.
        theme.OnResourcesLoadedSuccess -= OnResourcesLoadedSuccess;
        theme.OnResourcesLoadedError -= OnResourcesLoadedError;
        LoadTheme(theme, activate);
        if (OnThemeLoaded != null)
        {
            OnThemeLoaded(true, theme);
        }
    }

    private void OnResourcesLoadedError(BulldogTheme theme)
    {
        theme.OnResourcesLoadedSuccess -= OnResourcesLoadedSuccess;
        theme.OnResourcesLoadedError -= OnResourcesLoadedError;
        if (OnThemeLoaded != null)
        {
            OnThemeLoaded(false, theme);
        }
    }

    public void LoadTheme (BulldogTheme theme, bool activate = false)
	{
		// No check for duplicates or names; ActivateTheme(string) picks the first theme whose Name
		// matches.
		_themes.Add(theme);
		if (activate)
        {
			InternalActivateTheme(theme);
		}
	}

	public void ActivateTheme (BulldogTheme theme) {
		InternalActivateTheme(theme);
	}

	public void ActivateTheme (string name)
	{
		BulldogTheme theme = _themes.Find(x => x.Name.Equals(name));
		if (theme != null) {
			InternalActivateTheme(theme);
		} else {
			DebugConsole.LogError("Trying to activate unknown theme '" + name + "'.");
		}
	}

	public void LoadOverrideTheme (string theme, bool activate = false) {
		// Unlike the base-theme string overload, this stores the parsed theme at once without
		// loading its resources.
		LoadOverrideTheme(BulldogTheme.ParseFromJSON(theme), activate);
	}

	public void LoadOverrideTheme (BulldogTheme theme, bool activate = false)
	{
		_overrideThemes.Add(theme);
		if (activate) {
			InternalActivateOverrideTheme(theme);
		}
	}

	public void UnloadAllOverrideThemes ()
	{
		_overrideThemes.Clear();
		_activeOverrideTheme = null;
		// Re-activating the base theme rebuilds the backgrounds without the override's ones and
		// raises OnChange.
		InternalActivateTheme(_activeTheme);
	}

	public void ActivateOverrideTheme (string name)
	{
		BulldogTheme theme = _overrideThemes.Find(x => x.Name.Equals(name));
		if (theme != null) {
			InternalActivateOverrideTheme(theme);
		} else {
			DebugConsole.LogError("Trying to activate unknown override theme '" + name + "'.");
		}
	}

	private void InternalActivateTheme (BulldogTheme theme)
	{
		_activeTheme = theme;
		ManageBackgrounds();
		if (OnChange != null) {
			OnChange();
		}
	}

	private void InternalActivateOverrideTheme (BulldogTheme theme)
	{
		_activeOverrideTheme = theme;
		ManageBackgrounds();
		if (OnChange != null) {
			OnChange();
		}
	}

	/// <summary>
	/// Clears all textures, then takes backgrounds and rotation time from the override when one is
	/// active and from the base theme otherwise; with neither, nothing is added. Selecting the
	/// first background needs ActiveTheme to have at least one; otherwise a random one is picked.
	/// </summary>
	private void ManageBackgrounds ()
	{
		BackgroundManager.Instance.ClearBackgroundTextures();
		
		if (_activeTheme != null && _activeOverrideTheme == null) {
			BackgroundManager.Instance.DefaultNextBackgroundTime = _activeTheme.BackgroundRotation;
			BackgroundManager.Instance.AddBackgroundTextures(_activeTheme.Backgrounds);
		}
		
		if (_activeOverrideTheme != null) {
			BackgroundManager.Instance.DefaultNextBackgroundTime = _activeOverrideTheme.BackgroundRotation;
			BackgroundManager.Instance.AddBackgroundTextures(_activeOverrideTheme.Backgrounds);
		}

		if (ForceFirstBackground) {
			DebugConsole.Log("Forcing to select first background because of theme change!");
			ForceFirstBackground = false;
			BackgroundManager.Instance.SelectBackground(ActiveTheme.Backgrounds[0]);
		} else {
			BackgroundManager.Instance.SelectRandomBackground();
		}
	}

	public BulldogTheme ActiveTheme {
		get {
			// With both active, a new merged theme is built on every read, so changes to the
			// result are not kept. Logo and URLPrefix come from the override only when non-empty,
			// the three colors always come from the override in this branch, the list fields come
			// from it only when non-empty, and Name and Version always come from the base.
			if (_activeTheme != null && _activeOverrideTheme != null) {
				BulldogTheme actTheme = new BulldogTheme ();
				actTheme.Logo = !GeneralUtil.IsNotNullOrEmpty(_activeOverrideTheme.Logo) ? _activeTheme.Logo : _activeOverrideTheme.Logo;
				actTheme.Name = _activeTheme.Name;
				actTheme.PrimaryThemeColor = _activeOverrideTheme == null ? _activeTheme.PrimaryThemeColor : _activeOverrideTheme.PrimaryThemeColor;
				actTheme.SecondaryThemeColor = _activeOverrideTheme == null ? _activeTheme.SecondaryThemeColor : _activeOverrideTheme.SecondaryThemeColor;
				actTheme.TertiaryThemeColor = _activeOverrideTheme == null ? _activeTheme.TertiaryThemeColor : _activeOverrideTheme.TertiaryThemeColor;
				actTheme.URLPrefix = !GeneralUtil.IsNotNullOrEmpty(_activeOverrideTheme.URLPrefix) ? _activeTheme.URLPrefix : _activeOverrideTheme.URLPrefix;
				actTheme.Version = _activeTheme.Version;
				actTheme.Avatars = _activeOverrideTheme == null || _activeOverrideTheme.Avatars == null || _activeOverrideTheme.Avatars.Count <= 0	? _activeTheme.Avatars : _activeOverrideTheme.Avatars;
				actTheme.Games = _activeOverrideTheme == null || _activeOverrideTheme.Games == null || _activeOverrideTheme.Games.Count <= 0 ? _activeTheme.Games : _activeOverrideTheme.Games;
				actTheme.Backgrounds = _activeOverrideTheme == null || _activeOverrideTheme.Backgrounds == null || _activeOverrideTheme.Backgrounds.Count <= 0 ? _activeTheme.Backgrounds : _activeOverrideTheme.Backgrounds;
				return actTheme;
			}
			if (_activeTheme != null)
				return _activeTheme;
			// With only an override active the result is null, the same as with neither.
			if (_activeOverrideTheme != null)
				return null;
			return null;
		}
	}
	
	/// <summary>
	/// Starts from basedOnTheme's logo, URL prefix, colors and background list, sharing the list
	/// rather than copying it, then replaces each value the reward supplies. Name, Version, Avatars
	/// and Games are not set, and the result is neither stored nor activated.
	/// </summary>
	public BulldogTheme CreateFromCobraReward (CobraReward reward, BulldogTheme basedOnTheme)
	{
		BulldogTheme rewardTheme = new BulldogTheme();
		rewardTheme.Logo = basedOnTheme.Logo;
		rewardTheme.URLPrefix = basedOnTheme.URLPrefix;
		rewardTheme.PrimaryThemeColor = basedOnTheme.PrimaryThemeColor;
		rewardTheme.SecondaryThemeColor = basedOnTheme.SecondaryThemeColor;
		rewardTheme.TertiaryThemeColor = basedOnTheme.TertiaryThemeColor;
		rewardTheme.Backgrounds = basedOnTheme.Backgrounds;
		
		if (reward.URLPrefix != null) {
			rewardTheme.URLPrefix = reward.URLPrefix;
		}
		if (reward.PrimaryColor != null) {
			rewardTheme.PrimaryThemeColor = GeneralUtil.HexToColor(reward.PrimaryColor);
		}
		if (reward.SecondaryColor != null) {
			rewardTheme.SecondaryThemeColor = GeneralUtil.HexToColor(reward.SecondaryColor);
		}
		if (reward.TertiaryColor != null) {
			rewardTheme.TertiaryThemeColor = GeneralUtil.HexToColor(reward.TertiaryColor);
		}
		if (reward.BackgroundImage != null) {
			List<String> backgrounds = new List<String>();
			// Resolved through the new theme's GetPathForFile after its URLPrefix has been set;
			// this single path replaces all inherited backgrounds.
			backgrounds.Add(rewardTheme.GetPathForFile(reward.BackgroundImage));
			rewardTheme.Backgrounds = backgrounds;
		}
		return rewardTheme;
	}

    public BulldogTheme GetThemeByUrl(string themeUrl)
    {
        if (_loadedThemes.ContainsKey(themeUrl))
        {
            return _loadedThemes[themeUrl];
        }
        return null;
    }

    /// <summary>
    /// The handler goes on the singleton's event and removes itself after the first result, so it
    /// only sees the load of the theme downloaded from that URL. A successful load for a URL replaces any theme
    /// already cached under it.
    /// </summary>
    public void LoadTheme(string themeUrl, Action success, DownloadObject.DownloadErrorSimple error)
    {
        DownloadObject cobraAssetDownload = SharedCachingManager.Singleton.LoadFromCacheOrDownload(themeUrl, 1, SharedCachingType.TEXTASSET);
        // Assigned only in the download callback; until then the handler is not subscribed and no
        // result can match it.
        BulldogTheme requested = null;
        ThemeLoadedHandler handleOnThemeLoaded = null;
        handleOnThemeLoaded = delegate(bool s, BulldogTheme theme) {
            if (theme != requested)
            {
                return;
            }
            Singleton.OnThemeLoaded -= handleOnThemeLoaded;
            if (s)
            {
                if (_loadedThemes.ContainsKey(themeUrl))
                {
                    _loadedThemes.Remove(themeUrl);
                }
                _loadedThemes.Add(themeUrl, theme);
                success();
            }
            else
            {
                // Resource failures reach the caller's error callback with a null message;
                // download failures are passed to it by Subscribe.
                error(null);
            }
        };
        cobraAssetDownload.Subscribe(null, null, error, delegate(WWW www) {
            // This does what the string overload does with activate false, so the downloaded theme
            // is stored but not made active.
            requested = BulldogTheme.ParseFromJSON(www.text);
            // Subscribed before LoadResources starts, so a result raised during that call is still
            // seen.
            Singleton.OnThemeLoaded += handleOnThemeLoaded;
            // Routing through the singleton's handlers means a successful theme is also added to
            // its _themes list, besides the URL cache.
            requested.OnResourcesLoadedSuccess += new BulldogTheme.OnResourcesLoadedSuccessHandler(Singleton.OnResourcesLoadedSuccess);
            requested.OnResourcesLoadedError += new BulldogTheme.OnResourcesLoadedErrorHandler(Singleton.OnResourcesLoadedError);
            requested.LoadResources(false);
        });

    }
}
