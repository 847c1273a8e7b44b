// Stand-in for the app's backend: the state it keeps in memory (accounts, buddies, messages, game
// entries, campaigns and themes, competitions, leaderboards, codes) and what it starts with.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

public sealed partial class BackendServer
{
    sealed class User
    {
        public string Key, Type, Username, Password, External, Token, Locale;
        public bool Verified;
        public Dictionary<string, string> Profile = new Dictionary<string, string>();
        public Dictionary<string, int> Values = new Dictionary<string, int>();
        public DateTime OnlineUntil;
        public string VerifyCode, Ticket;
        public bool TicketUsed;
        public DateTime? BonusDay;
        public int BonusCounter, BestBonusCounter;
        public HashSet<string> DeviceTokens = new HashSet<string>();
        public List<string> Mails = new List<string>();
        public Dictionary<string, Storage> Storage = new Dictionary<string, Storage>();
        public string Email => Profile.TryGetValue("data-email-email", out string e) ? e : string.Empty;
        public bool Online => OnlineUntil > DateTime.UtcNow;
    }

    sealed class Storage { public string Type, Content; public DateTime Inserted, Updated; }

    sealed class Message
    {
        public string Key, Sender, Receiver, Type, Status, Text, Data;
        public DateTime Inserted, Updated;
    }

    sealed class Entry
    {
        public string Key, Context, Game, Competition, State;
        public int NumPlayers, Playmode, Playtime;
        public List<EntryUser> Users = new List<EntryUser>();
    }

    sealed class EntryUser { public string User, Competition; public int Status, Value1, Value2; }

    const int EntryFinished = 1;

    sealed class Campaign
    {
        public string Key, Name, Catalog;
        public int Priority, Components, Cost;
        public bool Purchasable;
        public DateTime Start, End;
        public List<Theme> Themes = new List<Theme>();
    }

    sealed class Theme { public string Key, Package; public int Priority, Cost; public bool Purchasable; }

    sealed class Competition
    {
        public string Key, Name, Game, Campaign;
        public bool Public;
        public int EntranceFee, Priority;
        public DateTime Start, End;
        public Dictionary<string, int> UserStatus = new Dictionary<string, int>();
        public HashSet<string> UnlockedFor = new HashSet<string>();
    }

    sealed class Leaderboard { public string Key, Game, Competition, Name; }

    sealed class Token
    {
        public string Code, Description;
        public int MaxUsers;
        public List<RewardItem> Items = new List<RewardItem>();
        public HashSet<string> ActivatedBy = new HashSet<string>();
    }

    sealed class RewardItem { public string Type, Name, Value; }

    sealed class DataToken { public string Value; public DateTime Expires; }

    sealed class CatalogGame { public string Key, Name; public int Playtime, MinPlayers, MaxPlayers; }

    readonly Dictionary<string, User> users = new Dictionary<string, User>();
    /// <summary>Buddy status as seen by the first user of the pair.</summary>
    readonly Dictionary<(string, string), string> buddies = new Dictionary<(string, string), string>();
    readonly List<Message> messages = new List<Message>();
    readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
    readonly List<Campaign> campaigns = new List<Campaign>();
    /// <summary>Unlock status of a theme for a user (1 by code, 3 bought).</summary>
    readonly Dictionary<(string, string), int> themeUnlocks = new Dictionary<(string, string), int>();
    readonly Dictionary<(string, string), int> campaignUnlocks = new Dictionary<(string, string), int>();
    readonly List<Competition> competitions = new List<Competition>();
    readonly Dictionary<string, Leaderboard> leaderboards = new Dictionary<string, Leaderboard>();
    readonly Dictionary<string, Token> tokens = new Dictionary<string, Token>();
    readonly Dictionary<string, DataToken> dataTokens = new Dictionary<string, DataToken>();
    readonly Dictionary<string, string> appInfo = new Dictionary<string, string>();
    readonly List<string> feedback = new List<string>();
    readonly List<(string, Dictionary<string, string>)> pendingPushes = new List<(string, Dictionary<string, string>)>();
    /// <summary>The pushes waiting for each device ("type:token") until it asks for them.</summary>
    readonly Dictionary<string, List<string>> outbox = new Dictionary<string, List<string>>();
    readonly HashSet<string> receipts = new HashSet<string>();
    /// <summary>Coins per store product id, from the theme package's purchase lists.</summary>
    readonly Dictionary<string, int> products = new Dictionary<string, int>();
    readonly List<CatalogGame> catalog = new List<CatalogGame>();
    /// <summary>The Facebook friends (id, name) of a Facebook sign-in who do not use the app.</summary>
    readonly Dictionary<string, string> facebookFriends = new Dictionary<string, string>();

    const string ThemePackage = "/theme/package.json";

    void Seed()
    {
        appInfo["cobra_status"] = "online";
        appInfo["eula_version"] = "1.0";
        appInfo["privacypolicy_version"] = "1.0";
        appInfo["service_timeout"] = "10000";
        appInfo["ttl"] = "60";

        // The games and store products come from the theme package this server hands out.
        using (var doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(www, ThemePackage.TrimStart('/')))))
        {
            var root = doc.RootElement;
            if (root.TryGetProperty("games", out var games))
                foreach (var g in games.EnumerateArray())
                    catalog.Add(new CatalogGame
                    {
                        Key = g.GetProperty("key").GetString(),
                        Name = g.GetProperty("name").GetString(),
                        Playtime = g.GetProperty("playtime").GetInt32(),
                        MinPlayers = g.GetProperty("minplayers").GetInt32(),
                        MaxPlayers = g.GetProperty("maxplayers").GetInt32()
                    });
            if (root.TryGetProperty("purchases", out var purchases))
                foreach (var platform in purchases.EnumerateObject())
                    foreach (var p in platform.Value.EnumerateArray())
                        products[p.GetProperty("product-id").GetString()] = p.GetProperty("coins").GetInt32();
        }

        var now = DateTime.UtcNow;
        var campaign = new Campaign
        {
            Key = NewKey(), Name = "Classic", Catalog = NewKey(), Priority = 1, Components = 15, Purchasable = false, Cost = 0,
            Start = now.AddYears(-1), End = now.AddYears(10)
        };
        campaign.Themes.Add(new Theme { Key = NewKey(), Package = ThemePackage, Priority = 1 });
        campaign.Themes.Add(new Theme { Key = NewKey(), Package = ThemePackage, Priority = 2, Purchasable = true, Cost = 500 });
        campaigns.Add(campaign);

        competitions.Add(new Competition
        {
            Key = NewKey(), Name = "Hearts tournament", Game = "02d2e075-b124-11e4-960b-123139026e46",
            Campaign = campaign.Key, Public = true, EntranceFee = 100, Priority = 1,
            Start = now.AddDays(-1), End = now.AddDays(30)
        });

        AddToken("WELCOME", 500);
        for (int i = 2; i <= 4; i++)
            facebookFriends["10000000000000" + i] = "Facebook friend " + (i - 1);
    }

    User NewUser(string type, string username, string locale)
    {
        var u = new User
        {
            Key = NewKey(), Type = type, Username = username, Token = NewKey(),
            Locale = string.IsNullOrEmpty(locale) ? "en_GB" : locale
        };
        u.Values["coins"] = StartCoins;
        users[u.Key] = u;
        return u;
    }

    User FindByUsername(string username) =>
        username == null ? null : users.Values.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));

    User UserByKey(string key) => key != null && users.TryGetValue(key, out User u) ? u : null;

    User NeedUser(string key) => UserByKey(key) ?? throw new Fault(Fault.UserNotFound, "User not found: " + key);

    string BuddyStatus(User me, User other) => buddies.TryGetValue((me.Key, other.Key), out string s) ? s : null;

    void Mail(User u, string text)
    {
        u.Mails.Add(text);
        Console.Error.WriteLine("[backend mail to " + u.Username + "] " + text);
    }

    int FinishedGames(string userKey) =>
        entries.Values.Sum(e => e.Users.Count(x => x.User == userKey && x.Status == EntryFinished));

    Campaign NeedCampaign(string key) =>
        campaigns.FirstOrDefault(c => c.Key == key) ?? throw new Fault(Fault.CampaignNotFound, "Campaign not found: " + key);

    Competition NeedCompetition(string key) =>
        competitions.FirstOrDefault(c => c.Key == key) ?? throw new Fault(Fault.CompetitionNotFound, "Competition not found: " + key);

    static string Text(int value) => value.ToString(CultureInfo.InvariantCulture);
}
