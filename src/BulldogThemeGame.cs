/*
 * Describes a playable game for a catalog. BulldogThemeGame holds a game's fixed metadata, price
 * table and asset locations. BulldogCatalogGame pairs one of them with a scene name, an optional
 * script type and a player-count setting. Textures and the deck layout are fetched through
 * SharedCachingManager.Singleton.LoadFromCacheOrDownload and handed back through callbacks
 * subscribed on the returned DownloadObject; failures are logged and passed to the error callback
 * when one is given. The parsed deck layout is kept on the theme game, so later requests reuse it
 * instead of downloading again.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;

using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.Managers;

public class BulldogCatalogGame
{
	/// <summary>
	/// Scene-only form; ScriptType ends up null.
	/// </summary>
	public BulldogCatalogGame (BulldogThemeGame theme, string gameScene)
		:this(theme, gameScene, null)
	{}

	/// <summary>
	/// Script-only form; the scene name is fixed to "StateGame".
	/// </summary>
	public BulldogCatalogGame (BulldogThemeGame theme, Type scriptType)
		:this(theme, "StateGame", scriptType)
	{}

	public BulldogCatalogGame (BulldogThemeGame theme, string gameScene, Type scriptType)
	{
		Theme = theme;
		GameScene = gameScene;
		ScriptType = scriptType;
		// The player-count setting starts at the theme's minimum, and theme is dereferenced here,
		// so it must not be null. The public setter later does no range check against MinPlayers
		// or MaxPlayers.
		SettingsNumPlayers = theme.MinPlayers;
	}

	public BulldogThemeGame Theme {
		get;
		private set;
	}

	public string GameScene {
		get;
		private set;
	}

	public Type ScriptType {
		get;
		private set;
	}

	public int SettingsNumPlayers {
		get;
		set;
	}

	public override string ToString ()
	{
		// Reading QuickplayCost and InviteplayCost indexes the price dictionary, so printing
		// throws KeyNotFoundException if either key is absent.
		return "[BulldogCatalogGame{quickplayCost=" + Theme.QuickplayCost + ", inviteplayCost=" + Theme.InviteplayCost + ", gameScene=" + GameScene + ", theme=" + Theme + "}]";
	}
}

public class BulldogThemeGame
{
	public delegate void TextureLoaded (Texture2D tex);
	public delegate void LoadingError (string error);
	public delegate void DeckLayoutLoaded (XmlDocument doc);
	
	private string key;
	private string gameBackground;
	private string catalogGameImage;
	private string gameEngineDeckLayout;
	private string name;
	private int playtime;
	private int minPlayers;
	private int maxPlayers;
	/// <summary>
	/// Price table kept by reference as passed in; the cost and gain properties read fixed keys
	/// from it.
	/// </summary>
	private Dictionary<string, int> prices;
	private string instructions;
	private string videoInstructions;
	private bool beta;
	private bool earlyAccess;

	/// <summary>
	/// Deck layout parsed on the first successful GetDeckLayout and returned directly by later
	/// calls.
	/// </summary>
	private XmlDocument deckXmlDoc;
	
	public BulldogThemeGame (string key, string gameBackground, string catalogGameImage, string gameEngineDeckLayout, string name, int playtime, int minPlayers, int maxPlayers, Dictionary<string, int> prices, string instructions, string videoInstructions, bool beta, bool earlyAccess)
	{
		this.key = key;
		this.gameBackground = gameBackground;
		this.catalogGameImage = catalogGameImage;
		this.gameEngineDeckLayout = gameEngineDeckLayout;
		this.name = name;
		this.playtime = playtime;
		this.minPlayers = minPlayers;
		this.maxPlayers = maxPlayers;
		this.prices = prices;
		this.instructions = instructions;
		this.videoInstructions = videoInstructions;
		this.beta = beta;
		this.earlyAccess = earlyAccess;
	}
	
	public string Key {
		get{return this.key;}
	}
	
	public string GameBackground {
		get{return gameBackground;}
	}
	
	public string CatalogGameImage {
		get{return catalogGameImage;}
	}
	
	public string Name {
		get{return this.name;}
	}
	
	public int Playtime {
		get{return this.playtime;}
	}
	
	/// <summary>
	/// Integer division truncates: a playtime of 150 gives 2.
	/// </summary>
	public int PlaytimeInMinutes {
		get { return this.playtime / 60; }
	}
	
	public int MinPlayers {
		get{return this.minPlayers;}
	}
	
	public int MaxPlayers {
		get{return this.maxPlayers;}
	}
	
	public int QuickplayCost {
		// Dictionary indexer: a missing key throws KeyNotFoundException rather than giving 0, and
		// the same holds for the other price properties and GetPrice.
		get { return prices["quickplay.cost"]; }
	}

	public int InviteplayCost {
		get { return this.prices["inviteplay.cost"]; }
	}
	
	public int QuickplayGain {
		get{return this.prices["quickplay.gain"];}
	}
	
	public int InviteplayGain {
		get{return this.prices["inviteplay.gain"];}
	}

	public int GetPrice (string key)
	{
		return this.prices[key];
	}

	public string Instructions {
		get{return this.instructions;
		}
	}
	
	public string VideoInstructions {
		get{return this.videoInstructions;
		}
	}
	
	public bool Beta {
		get{return this.beta;
		}
	}

	public bool EarlyAccess {
		get{return this.earlyAccess; }
	}
	
	
	public void GetCatalogGameImage (TextureLoaded complete, LoadingError error = null)
	{
		this.LoadTexture(complete, error, this.catalogGameImage);
	}

	public void GetGameBackground (TextureLoaded complete, LoadingError error)
	{
		this.LoadTexture(complete, error, this.gameBackground);
	}

	public void GetThemeImage (TextureLoaded complete, LoadingError error, string url)
	{
		this.LoadTexture(complete, error, url);
	}
	
	private void LoadTexture (TextureLoaded complete, LoadingError error, string texture)
	{		
		DownloadObject wwwCatalog = SharedCachingManager.Singleton.LoadFromCacheOrDownload(texture, 1, SharedCachingType.TEXTURE);
			
		wwwCatalog.Subscribe(null, null, delegate(string err) {
			DebugConsole.LogError(err);
			if (error != null) { error(err); }
		}, delegate(WWW www) {
			if (complete != null) { complete(www.texture); }
		});
	}
	
	public void GetDeckLayout (DeckLayoutLoaded complete, LoadingError error)
	{
		// A cached document is passed straight to complete, without the null check that the
		// download path uses.
		if (this.deckXmlDoc != null) {
			complete(this.deckXmlDoc);
		} else {
			DownloadObject wwwCatalog = SharedCachingManager.Singleton.LoadFromCacheOrDownload(this.gameEngineDeckLayout, 1, SharedCachingType.TEXTASSET);
			
			wwwCatalog.Subscribe(null, null, delegate(string err) {
				DebugConsole.LogError(err);
				if (error != null) { error(err); }
			}, delegate (WWW www) {
				// When complete is null the downloaded text is never parsed, so nothing is cached
				// and the next call downloads again.
				if (complete != null) { 
					this.deckXmlDoc = new XmlDocument(); 
					this.deckXmlDoc.LoadXml(www.text); 
					complete(this.deckXmlDoc); 
				}
			});
		}
	}

	public override string ToString() {
		return "[BulldogThemeGame{key=" + this.Key + ", name=" + this.name + ", minPlayers=" + this.minPlayers + ", maxPlayers=" + this.maxPlayers + "}]";
	}
}
