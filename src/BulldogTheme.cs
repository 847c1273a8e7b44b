/*
 * Builds a theme from JSON and then preloads every image and text file it references, reporting
 * the result through two events. ParseFromJSON fills in colors, URLs, purchases, games and
 * avatars, and resolves most asset paths against the theme URL prefix. LoadResources starts a
 * two-pass load. CountNeededResources adds up the expected files, waiting for each game's deck
 * layout to learn its card count, and DownloadNeededResources then requests those files through
 * the shared cache. Each finished file raises numLoadedResources, and the success event fires when
 * that count equals numTotalResources, so the counting pass and the loading pass must cover the
 * same set of files.
 */
using System;
using System.Xml;
using UnityEngine;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.Managers;

public class BulldogTheme
{		
	/// <summary>
	/// Raised when the loaded count reaches the expected total; carries the flag that was given to
	/// LoadResources.
	/// </summary>
	public delegate void OnResourcesLoadedSuccessHandler (BulldogTheme theme, bool activateOnLoaded);
	public event OnResourcesLoadedSuccessHandler OnResourcesLoadedSuccess;
	
	/// <summary>
	/// Raised for each failed download; a failure does not add to the loaded count.
	/// </summary>
	public delegate void OnResourcesLoadedErrorHandler (BulldogTheme theme);
	public event OnResourcesLoadedErrorHandler OnResourcesLoadedError;
	
	// Theme version
	public float Version;
	
	// Theme details
	public string Name = string.Empty;
	public string URLPrefix = string.Empty;
	public Color PrimaryThemeColor = Color.white;
	public Color SecondaryThemeColor = Color.white;
	public Color TertiaryThemeColor = Color.white;
	public Color DisabledThemeColor = new Color(0,0,0,0.7f);
	/// <summary>
	/// Default that is kept when the JSON has no background_rotation field.
	/// </summary>
	public int BackgroundRotation = 60;

	// Theme images
	public string Logo = string.Empty;
	public int FriendInviteReward = 0;
	/// <summary>
	/// Holds full URLs, already prefixed during parsing; only the first entry is preloaded.
	/// </summary>
	private List<string> _backgrounds = new List<string>();

	// Games
	private List<BulldogThemeGame> _games = new List<BulldogThemeGame>();

	private List<CobraAvatar> _avatars = new List<CobraAvatar>();

	/// <summary>
	/// Keyed by platform name, which is "android" or "apple" from ParseFromJSON; each list is
	/// stored as parsed and handed out without copying.
	/// </summary>
	private Dictionary<string, List<BulldogPurchase>> _purchases = new Dictionary<string, List<BulldogPurchase>>();
	
	private void AddBackground(string background)
	{
		_backgrounds.Add(background);
	}

	private void AddAvatar(CobraAvatar avatar)
	{
		_avatars.Add(avatar);
	}

	private void AddGame(BulldogThemeGame game)
	{
		_games.Add(game);
	}
	
    /// <summary>
    /// The getter returns a copy, so callers cannot change the stored list through it, while the
    /// setter keeps the caller's own list.
    /// </summary>
    public List<string> Backgrounds
	{
		get
		{
			return new List<string>(_backgrounds);
		}
		
		set
		{
			_backgrounds = value;
		}
	}

	public List<CobraAvatar> Avatars
	{
		get { return new List<CobraAvatar>(_avatars); }
		set { _avatars = value; }
	}

	public List<BulldogPurchase> AndroidPurchases
	{
		get { return GetPurchases("android"); }
	}

	public List<BulldogPurchase> ApplePurchases
	{
		get { return GetPurchases("apple"); }
	}

	/// <summary>
	/// Returns null, not an empty list, when the JSON had no entry for this platform or when
	/// parsing it threw.
	/// </summary>
	public List<BulldogPurchase> GetPurchases(string type)
	{
		if (_purchases.ContainsKey(type))
		{
			return _purchases[type];
		}
		return null;
	}
	
	/// <summary>
	/// Unlike Backgrounds and Avatars, this getter returns the stored list itself.
	/// </summary>
	public List<BulldogThemeGame> Games
	{
		get
		{
			return _games;
		}
		
		set
		{
			_games = value;
		}
	}

	/// <summary>
	/// Required fields are read with GetField directly. Optional ones are checked with HasField
	/// first and otherwise keep the field defaults: the disabled color, a rotation of 60 and a
	/// reward of 0.
	/// </summary>
	public static BulldogTheme ParseFromJSON(string json)
	{
		BulldogTheme skin = new BulldogTheme();

		JSONObject childData = new JSONObject (json, -2, false, false);

		skin.Name					   	= childData.GetField("name").str;
		skin.Version					= childData.GetField("version").f;
		// Must be set before any GetUrlPrefix call below, since the prefix combines BaseURL with
		// this value.
		skin.URLPrefix					= childData.GetField("url_prefix").str;
		skin.PrimaryThemeColor			= GeneralUtil.HexToColor(childData.GetField("primary_color").str);
		skin.SecondaryThemeColor		= GeneralUtil.HexToColor(childData.GetField("secondary_color").str);
		skin.TertiaryThemeColor			= GeneralUtil.HexToColor(childData.GetField("tertiary_color").str);
		// Prefix and file name are joined by plain concatenation, not CombineUrl, so no slash is
		// added or removed between them.
		skin.Logo						= skin.GetUrlPrefix () + childData.GetField("logo").str;
		
		if(childData.HasField("disabled_color")) skin.DisabledThemeColor = GeneralUtil.HexToColor(childData.GetField("disabled_color").str);
		if(childData.HasField("background_rotation")) skin.BackgroundRotation = (int)childData.GetField("background_rotation").f;

		if (childData.HasField("purchases"))
		{
			JSONObject jsonPurchases = childData.GetField("purchases");

			if (jsonPurchases != null)
			{
				AddPurchases(skin, "android", jsonPurchases);
				AddPurchases(skin, "apple", jsonPurchases);
			}
		}
		if(childData.HasField("friend_invite_reward")) skin.FriendInviteReward = (int)childData.GetField("friend_invite_reward").f;

		foreach (JSONObject background in childData.GetField("backgrounds").list) {		
			skin.AddBackground(skin.GetUrlPrefix() + background.str);			
		}
		
		if(childData.HasField("games"))
		{
			foreach (JSONObject game in childData.GetField("games").list) {
				
				Dictionary<string, int> prices = new Dictionary<string, int>();
				JSONObject pr = game.GetField ("prices");
				foreach (string priceKey in pr.keys)
				{
					prices.Add(priceKey, (int)pr.GetField(priceKey).f);
				}
				
				
				// Empty instructions stay empty, so they are neither formatted nor counted later;
				// otherwise the path is prefixed. Video instructions also stay empty when the
				// field is absent.
				string instr = !game.GetField ("instructions").str.IsNotNullOrEmpty() ? string.Empty : (skin.GetUrlPrefix () + game.GetField ("instructions").str);
                string videoInstr = !game.HasField ("video_instructions") || !game.GetField ("video_instructions").str.IsNotNullOrEmpty() ? string.Empty : (skin.GetUrlPrefix () + game.GetField ("video_instructions").str);
				bool isBeta = (game.HasField("beta") ? game.GetField ("beta").b : false);
				bool isEarlyAccess = (game.HasField("early-access") ? game.GetField ("early-access").b : false);

				// Only non-empty URLs are passed to FormatURL.
				if (instr.IsNotNullOrEmpty())
				{
					instr = BulldogAppManager.Singleton.Service.Services.FormatURL(instr);
				}
				
				if (videoInstr.IsNotNullOrEmpty())
				{
					videoInstr = BulldogAppManager.Singleton.Service.Services.FormatURL(videoInstr);
				}
				
				// The three image paths are prefixed even when their JSON value is empty.
				BulldogThemeGame bGame = new BulldogThemeGame(
					game.GetField ("key").str, 
					skin.GetUrlPrefix () + game.GetField ("game-background").str, 
					skin.GetUrlPrefix () + game.GetField ("catalog-game-image").str, 
					skin.GetUrlPrefix () + game.GetField ("deck-layout").str, 
					game.GetField ("name").str, 
					(int)game.GetField ("playtime").f,
					(int)game.GetField ("minplayers").f,
					(int)game.GetField ("maxplayers").f,
					prices,
					instr,
					videoInstr,
					isBeta,
					isEarlyAccess
					);
					
				skin.AddGame(bGame);
			}
		}
		
		foreach (JSONObject avatar in childData.GetField("avatar-list").list) 
		{
			// A missing key or content falls back to an empty string. Content is resolved against
			// BaseURL, not the theme prefix, and is joined with CombineUrl.
			string key = (!avatar.HasField("key")) ? string.Empty : avatar.GetField("key").str;
			bool isCurrent = (avatar.HasField("current") && avatar.GetField("current").b);
			string content = (!avatar.HasField("content")) ? string.Empty : skin.CombineUrl(BulldogAppManager.Singleton.BaseURL, avatar.GetField("content").str);
			skin.AddAvatar(new CobraAvatar(key, isCurrent, content));
		}

		return skin;
	}

	/// <summary>
	/// Any exception while reading one platform is logged and leaves that platform out of
	/// _purchases; entries that parse to null are dropped.
	/// </summary>
	private static void AddPurchases(BulldogTheme skin, string type, JSONObject purchases)
	{
		if (purchases == null || !purchases.HasField(type)) return;
		try
		{
			List<JSONObject> jsonPurchases = purchases.GetField(type).list;
			List<BulldogPurchase> bulldogPurchases = new List<BulldogPurchase>();

			foreach (JSONObject jsonPurchase in jsonPurchases)
			{
				BulldogPurchase bpurchase = BulldogPurchase.ParseFromJSONObject(jsonPurchase);
				if (bpurchase != null)
				{
					bulldogPurchases.Add(bpurchase);
				}
			}
			
			// Dictionary.Add throws if this type is already present, and the catch below logs
			// that.
			skin._purchases.Add(type, bulldogPurchases);
		}
		catch(Exception e)
		{
			DebugConsole.LogException(e);
		}
	}

	/// <summary>
	/// Entry point for preloading; the flag is kept until the success event passes it back.
	/// </summary>
	public void LoadResources(bool activateOnLoaded)
	{
		this.activateOnLoaded = activateOnLoaded;
		ThemeManager.Singleton.ForceFirstBackground = true;
		CountNeededResources();
	}
	
	private int numTotalResources;
	private int numLoadedResources;
	private int numTotalGames;
	private int numLoadedGames;
	private bool activateOnLoaded;

	/// <summary>
	/// Resets the counters and then adds up the expected files. Logo and first background count 2.
	/// Each game counts 2 for its background and catalog image, and 2 per card for front and back
	/// once its deck layout arrives. An instruction file counts 1, plus 2 kiosk locale copies, and
	/// each avatar counts 1. Example: one game with a 10-card deck, instructions under /en/ in
	/// kiosk mode and 3 avatars gives 2 + 2 + 20 + 1 + 2 + 3 = 30.
	/// </summary>
	private void CountNeededResources()
	{
		numTotalResources = 0;
		numLoadedResources = 0;
		
		numTotalResources += 2; // logo and first background
		
		numTotalGames = _games.Count;
		numLoadedGames = 0;
		
		foreach(BulldogThemeGame g in _games)
		{
			numTotalResources += 2; // game background and catalog image
			
			// deck image front and back
			g.GetDeckLayout(delegate(XmlDocument doc) {
				DeckBase dc = new DeckBase();
				dc.ParseFromXml(doc);
				
				foreach (RegionObjectBase r in dc.CardList)
				{
					numTotalResources += 2;
				}
				
				numLoadedGames += 1;
				DownloadNeededResources ();
			
			}, null);

			if (g.Instructions.IsNotNullOrEmpty())
			{
				numTotalResources += 1; // game instructions, text file
			
				// kiosk locales instructions
				if (BulldogAppManager.Singleton.KioskMode && (g.Instructions.Contains ("/nl/") || g.Instructions.Contains ("/en/") || g.Instructions.Contains ("/fr/")))
				{
					// Matches the two extra locale files that DownloadNeededResources requests
					// when the path contains one of the three locale folders.
					numTotalResources += 2;
				}
			}
				
		}		
		
		foreach(CobraAvatar avatar in _avatars)
		{
            numTotalResources += 1; // avatar pictures
		}
		
		// With no games, no layout callback will run, so downloading starts here directly.
		if (numTotalGames == 0)
		{
			DownloadNeededResources ();
		}
	}
	
	/// <summary>
	/// Proceeds only once every game's layout has been counted, so only the last callback gets past
	/// the check. Needs at least one background, since the first one is loaded unconditionally.
	/// </summary>
	private void DownloadNeededResources()
	{
		if (numTotalGames != numLoadedGames) return;

		LoadTexture(Logo);
		LoadTexture(_backgrounds[0]);
		
		foreach(BulldogThemeGame g in _games)
		{
			LoadTexture(g.GameBackground);
			LoadTexture(g.CatalogGameImage);
						
			// The layout is fetched again, and each card's front and back are loaded with the
			// theme prefix, which matches the 2 per card counted earlier.
			g.GetDeckLayout(delegate(XmlDocument doc) {
				DeckBase dc = new DeckBase();
				dc.ParseFromXml(doc);
				
				foreach (RegionObjectBase r in dc.CardList)
				{
					LoadTexture(GetUrlPrefix() + r.Front);
					LoadTexture(GetUrlPrefix() + r.Back);
				}
			}, null);
			
			if (g.Instructions.IsNotNullOrEmpty())
			{
				LoadText(g.Instructions);
				
				// kiosk locales instructions
				if (BulldogAppManager.Singleton.KioskMode)
				{
					// On kiosks the other two locales are fetched by swapping the locale folder; a
					// path containing none of them loads nothing extra and is not counted for
					// them.
					string fileEn = g.Instructions;
					
					if (fileEn.Contains ("/nl/"))
					{
						LoadText (fileEn.Replace ("/nl/", "/fr/"));
						LoadText (fileEn.Replace ("/nl/", "/en/"));
					}
					else 
					if (fileEn.Contains ("/en/"))
					{
						LoadText (fileEn.Replace ("/en/", "/fr/"));
						LoadText (fileEn.Replace ("/en/", "/nl/"));
					}
					else 
					if (fileEn.Contains ("/fr/"))
					{
						LoadText (fileEn.Replace ("/fr/", "/nl/"));
						LoadText (fileEn.Replace ("/fr/", "/en/"));
					}
					
				}
			}

		}
		
		foreach(CobraAvatar avatar in _avatars)
		{
			LoadTexture(avatar.Content);
		}
	}
	
	/// <summary>
	/// A file already in the cache counts as loaded at once through the completion handler.
	/// Otherwise the cache manager downloads it as a texture and reports back to the same handlers.
	/// </summary>
	private void LoadTexture(string url)
	{
		if (SharedCachingManager.DoesFileExistInCache (url, 1))
		{
			DownloadCompleteHandler (null, null);
		}
		else
		{
			DownloadObject download = SharedCachingManager.Singleton.LoadFromCacheOrDownload(url, 1, SharedCachingType.TEXTURE);
			download.Subscribe (null, null, new DownloadObject.DownloadError(DownloadErrorHandler), new DownloadObject.DownloadComplete(DownloadCompleteHandler));
		}
	}	
	
	/// <summary>
	/// Same as LoadTexture, but the file is stored as a text asset.
	/// </summary>
	private void LoadText(string url)
	{
		if (SharedCachingManager.DoesFileExistInCache (url, 1))
		{
			DownloadCompleteHandler (null, null);
		}
		else
		{
			DownloadObject download = SharedCachingManager.Singleton.LoadFromCacheOrDownload(url, 1, SharedCachingType.TEXTASSET);
			download.Subscribe (null, null, new DownloadObject.DownloadError(DownloadErrorHandler), new DownloadObject.DownloadComplete(DownloadCompleteHandler));
		}
	}	
	
	/// <summary>
	/// Each success adds one. The event fires only on the call that makes the two counts equal,
	/// which depends on both passes covering the same files.
	/// </summary>
	private void DownloadCompleteHandler(DownloadObject dl, WWW www)
	{
		numLoadedResources += 1;
		
		if (numLoadedResources == numTotalResources && OnResourcesLoadedSuccess != null)
		{
			OnResourcesLoadedSuccess (this, activateOnLoaded);
		}
	}	
	
	private void DownloadErrorHandler(DownloadObject dl, string error)
	{
		DebugConsole.LogError(error);
		
		if (OnResourcesLoadedError != null)
		{
			OnResourcesLoadedError (this);
		}
	}	
	
	/// <summary>
	/// Returns null for a null or empty key or when no game has a matching key; the first match
	/// wins.
	/// </summary>
	public BulldogThemeGame GetGame(string key)
	{
		if (key.IsNullOrEmpty()) return null;
		
		foreach (BulldogThemeGame game in _games)
		{
			if(key.Equals(game.Key))
			{
				return game;
			}			
		}
		return null;
	}	
	
	/// <summary>
	/// Example: a BaseURL of "base/" and a URLPrefix of "/a/" give "base/a/".
	/// </summary>
	public string GetUrlPrefix()
	{
        return CombineUrl(BulldogAppManager.Singleton.BaseURL, URLPrefix);
	}
	
	public string GetPathForFile(string file)
	{
		return CombineUrl(GetUrlPrefix(), file);
	}

	/// <summary>
	/// Looks only at the two ends being joined. "a" + "b" gives "a/b", "a/" + "/b" gives "a/b", and
	/// a single slash on either side is kept as it is.
	/// </summary>
	private string CombineUrl(string url1, string url2)
	{
		if(!url1.EndsWith("/") && !url2.StartsWith("/"))
			url1 += "/";
		else if(url1.EndsWith("/") && url2.StartsWith("/"))
			url1 = url1.Substring(0, url1.Length-1);

		return url1 + url2;
	}
}
