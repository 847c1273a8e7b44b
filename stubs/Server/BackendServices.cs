// Stand-in for the app's backend: the service calls, each answered from the request and the
// stored state with the XML the client's model parsers read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;

public sealed partial class BackendServer
{
    object Invoke(string service, Args a)
    {
        switch (service)
        {
            case "application/info": return ApplicationInfo();

            // users
            case "user/register": return Register(a);
            case "user/verify": return Verify(a);
            case "user/notify": return Notify(a);
            case "user/login": return Login(a);
            case "user/get": return Wrap(UserXml(users.Values.FirstOrDefault(u => u.Token == a["token"]) ?? throw new Fault(Fault.UserTokenExpired, "Unknown token")));
            case "user/userdata/modify": return ModifyUserdata(a);
            case "user/status/update": return StatusUpdate(a);
            case "user/devicetoken/set": NeedUser(a["user-key"]).DeviceTokens.Add(a["type"] + ":" + a["device-token"]); return null;
            case "user/devicetoken/clear": NeedUser(a["user-key"]).DeviceTokens.Remove(a["type"] + ":" + a["device-token"]); return null;
            case "user/uservalue/get": return GetUservalue(a);
            case "user/uservalue/modify": return ModifyUservalue(a);
            case "user/feedback/send": feedback.Add(a["type"] + ": " + a["content"]); return null;
            case "user/externalfriends": return ExternalFriends(a);
            case "user/convertexternalfriends": return ConvertExternalFriends(a);
            case "user/group/get": NeedUser(a["user-key"]); return Wrap(El("group-list"));
            case "user/getrandom": return RandomUsers(a);
            case "user/userstorage/update": return UpdateStorage(a);
            case "user/userstorage/get": return GetStorage(a);
            case "password/reset": return ResetPassword(a);
            case "password/change": return ChangePassword(a);

            // buddies and messages
            case "multiplayer/buddy/change": return ChangeBuddy(a);
            case "multiplayer/buddy/list": return ListBuddies(a);
            case "multiplayer/buddy/find": return FindBuddy(a);
            case "multiplayer/message/update": return UpdateMessage(a);
            case "multiplayer/message/updatestatus": return UpdateMessageStatus(a);
            case "multiplayer/message/updatestatusbulk": return UpdateMessageStatusBulk(a);
            case "multiplayer/message/get": return Wrap(El("message-list", MatchMessages(a).OrderByDescending(m => m.Inserted).Select(MessageXml)));

            // data tokens
            case "data/datatoken/insert": return InsertDatatoken(a);
            case "data/datatoken/get": return GetDatatoken(a);

            // gamification
            case "gamification/gameentry/update": return UpdateGameEntry(a);
            case "gamification/user/stats": return UserStats(a);
            case "gamification/user/badges": return Badges(a);
            case "gamification/user/setbadge": return SetBadge(a);
            case "gamification/competition/list": return ListCompetitions(a);
            case "gamification/competition/get": return Wrap(El("competition-list", CompetitionXml(NeedCompetition(a["competition-key"]), UserByKey(a["user-key"]), a["language"])));
            case "gamification/competition/join": return JoinCompetition(a);
            case "gamification/competition/updatestatus": return UpdateCompetitionStatus(a);
            case "gamification/leaderboard/list": return ListLeaderboards(a);
            case "gamification/leaderboard/get": return GetLeaderboard(a);
            case "gamification/leaderboard/stats": return LeaderboardStats(a);
            case "gamification/dailybonus/get": return DailyBonus(a);
            case "gamification/achievementgroup/list": return AchievementGroups(a);
            case "gamification/time/utc": return Iso(DateTime.UtcNow);

            // products
            case "product/catalog/get": return Catalogs(a);
            case "product/purchase/process": return ProcessPurchase(a);
            case "product/token/get": return GetToken(a);
            case "product/token/activate": return ActivateToken(a);
            case "product/campaign/list": return Wrap(El("campaign-list", campaigns.Select(c => CampaignXml(c, UserByKey(a["user-key"])))));
            case "product/campaign/get": return Wrap(El("campaign-list", CampaignXml(NeedCampaign(a["campaign-key"]), UserByKey(a["user-key"]))));
            case "product/campaign/unlock": return UnlockCampaign(a);
            case "product/theme/list": return ListThemes(a);
            case "product/theme/unlock": return UnlockTheme(a);
        }
        throw new Fault(Fault.Unexpected, "Unknown service: " + service);
    }

    static XElement Wrap(params object[] content) => El("response", content);

    XElement ApplicationInfo()
    {
        var info = new Dictionary<string, string>
        {
            ["cobra_protocol"] = "http",
            ["cobra_host"] = Host,
            ["cobra_services"] = "/services",
            ["sfs_host"] = "127.0.0.1",
            ["sfs_port"] = sfs.Port.ToString(CultureInfo.InvariantCulture),
            ["platform_key"] = "desktop",
            ["help_url"] = BaseUrl + "/help",
            ["eula_text"] = BaseUrl + "/legal/eula.txt",
            ["eula_url"] = BaseUrl + "/legal/eula.txt?locale=[%locale]",
            ["privacypolicy_url"] = BaseUrl + "/legal/privacy.txt?locale=[%locale]",
            ["competition_rules_url"] = BaseUrl + "/legal/rules.txt?locale=[%locale]",
            ["localisation"] = "/localisation?locale=[%locale]&version=[%version]"
        };
        foreach (var p in appInfo) info[p.Key] = p.Value;
        return El("application-info", info.Select(p => El("info-property", At("name", p.Key), p.Value)));
    }

    // ---- users -------------------------------------------------------------------------

    XElement UserXml(User u) => El("user",
        El("key", u.Key), El("type", u.Type), El("username", u.Username), El("external", u.External ?? string.Empty),
        El("token", u.Token), El("locale", u.Locale), El("email", u.Email), El("authenticated", "true"),
        El("enabled", "true"), El("verified", u.Verified ? "true" : "false"), El("user-data", ProfileJson(u.Profile)));

    static void MergeProfile(User u, Args a)
    {
        foreach (string key in a.Keys)
            if (key.StartsWith("data-", StringComparison.Ordinal))
                u.Profile[key] = a[key] ?? string.Empty;
    }

    object Register(Args a)
    {
        string username = a["username"], password = a["password"], email = a["data-email-email"];
        if (username == null)
            throw new Fault(Fault.InvalidParameter, "username cannot be empty");
        if (password == null)
            throw new Fault(Fault.PasswordInvalid, "password cannot be empty");
        if (email == null || !email.Contains("@"))
            throw new Fault(Fault.UserEmailInvalid, "email invalid");
        if (FindByUsername(username) != null)
            throw new Fault(Fault.DuplicateUsername, "username taken: " + username);
        if (users.Values.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)))
            throw new Fault(Fault.DuplicateEmail, "email taken: " + email);
        var user = NewUser("proprietary", username, a["data-locale-locale"]);
        user.Password = password;
        MergeProfile(user, a);
        if (!user.Profile.ContainsKey("data-string-display-name"))
            user.Profile["data-string-display-name"] = username;
        user.VerifyCode = NewKey();
        MailVerification(user);
        return null;
    }

    object Verify(Args a)
    {
        var user = users.Values.FirstOrDefault(u => u.VerifyCode != null && u.VerifyCode == a["code"])
                   ?? throw new Fault(Fault.TicketNotFound, "Verification code not found");
        user.Verified = true;
        return null;
    }

    object Notify(Args a)
    {
        if (a["type"] == "push_notification")
        {
            var receiver = NeedUser(a["data-string-user-key"]);
            var push = new Dictionary<string, string>();
            foreach (string key in a.Keys)
                if (key.StartsWith("data-", StringComparison.Ordinal))
                    push[key.Substring(key.IndexOf('-', 5) + 1)] = a[key];
            pendingPushes.Add((receiver.Key, push));
            // What the push service hands each Android device of the receiver: the push's fields
            // and its time, as the JSON the device's push plug-in hands on.
            var fields = push.Where(p => p.Key != "custom-dictionary").ToDictionary(p => p.Key, p => p.Value);
            fields["time"] = DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture);
            string json = JsonSerializer.Serialize(fields, Json);
            if (push.TryGetValue("custom-dictionary", out string custom)) json = json.Substring(0, json.Length - 1) + ",\"custom-dictionary\":" + custom + "}";
            foreach (string token in receiver.DeviceTokens.Where(t => t.StartsWith("android:", StringComparison.Ordinal)))
            {
                if (!outbox.TryGetValue(token, out List<string> waiting)) outbox[token] = waiting = new List<string>();
                waiting.Add("json=" + json);
            }
            return null;
        }
        // Verification mail, asked for again from the not-validated screen; the account is
        // verified when its link is opened.
        User user = a["data-string-username"] != null
            ? FindByUsername(a["data-string-username"])
            : users.Values.FirstOrDefault(u => u.Type == a["data-string-type"] && u.External == a["data-string-external"]);
        if (user == null)
            throw new Fault(Fault.UserNotFound, "User not found");
        user.VerifyCode = user.VerifyCode ?? NewKey();
        MailVerification(user);
        return null;
    }

    void MailVerification(User user) =>
        Mail(user, "Verify your account by opening " + BaseUrl + "/verify?code=" + user.VerifyCode);

    object Login(Args a)
    {
        User user;
        switch (a["type"])
        {
            case "username":
                user = FindByUsername(a["username"]) ?? throw new Fault(Fault.UserNotFound, "User not found: " + a["username"]);
                if (user.Password != a["password"])
                    throw new Fault(Fault.PasswordIncorrect, "Password incorrect");
                if (!user.Verified)
                    throw new Fault(Fault.UserNotVerified, "User not verified");
                break;
            case "token":
                user = users.Values.FirstOrDefault(u => u.Token == a["access"]) ?? throw new Fault(Fault.UserTokenExpired, "Unknown token");
                break;
            case "facebook":
                // A Facebook account is named by its access token, which is also its external id.
                string access = a["access"] ?? throw new Fault(Fault.InvalidParameter, "access cannot be empty");
                user = users.Values.FirstOrDefault(u => u.Type == "facebook" && u.External == access);
                if (user == null)
                {
                    int n = users.Values.Count(u => u.Type == "facebook") + 1;
                    user = NewUser("facebook", "facebook" + n, a["locale"]?.Replace('-', '_'));
                    user.External = access;
                    user.Verified = true;
                    user.Profile["data-string-display-name"] = "Facebook user " + n;
                    // The names and e-mail address that the account's Facebook profile gives.
                    user.Profile["data-string-firstname"] = "Facebook";
                    user.Profile["data-string-lastname"] = "User " + n;
                    user.Profile["data-email-email"] = "facebook" + n + "@example.com";
                }
                break;
            default:
                throw new Fault(Fault.InvalidParameter, "Unknown login type: " + a["type"]);
        }
        return Wrap(UserXml(user));
    }

    object ModifyUserdata(Args a)
    {
        var user = NeedUser(a["user-key"]);
        MergeProfile(user, a);
        if (a["data-locale-locale"] != null)
            user.Locale = a["data-locale-locale"];
        return Wrap(UserXml(user));
    }

    object StatusUpdate(Args a)
    {
        var user = NeedUser(a["user-key"]);
        user.OnlineUntil = a.Int("status") == 1 ? DateTime.UtcNow.AddSeconds(Math.Max(a.Int("lifetime"), 1)) : DateTime.MinValue;
        return null;
    }

    object GetUservalue(Args a)
    {
        var user = NeedUser(a["user-key"]);
        if (!user.Values.TryGetValue(a["value-key"] ?? string.Empty, out int value))
            throw new Fault(Fault.UservalueNotFound, "Uservalue not found: " + a["value-key"]);
        return El("value", value);
    }

    object ModifyUservalue(Args a)
    {
        var user = NeedUser(a["user-key"]);
        string key = a["value-key"] ?? throw new Fault(Fault.UservalueInvalid, "value-key cannot be empty");
        user.Values.TryGetValue(key, out int current);
        int value = a["type"] == "set" ? a.Int("value") : current + a.Int("value");
        // Coins and other counters never go below zero: not enough coins is refused.
        if (value < 0)
            throw new Fault(Fault.UservalueInvalid, "Not enough " + key + ": " + current);
        user.Values[key] = value;
        return El("value", value);
    }

    object ExternalFriends(Args a)
    {
        var me = NeedUser(a["user-key"]);
        return Wrap(El("buddy-list", users.Values
            .Where(u => u.Type == "facebook" && u.Key != me.Key)
            .Select(u => BuddyXml(u, BuddyStatus(me, u) ?? "facebook"))
            .Concat(facebookFriends.Select(f => El("buddy", El("key", f.Key), El("username", string.Empty), El("status", "facebook"), El("user-status", 0),
                El("user-data", ProfileJson(new Dictionary<string, string> { { "data-string-display-name", f.Value } })))))));
    }

    object ConvertExternalFriends(Args a)
    {
        var me = NeedUser(a["user-key"]);
        foreach (var friend in users.Values.Where(u => u.Type == "facebook" && u.Key != me.Key).ToList())
            if (BuddyStatus(me, friend) == null)
            {
                buddies[(me.Key, friend.Key)] = "autoadded";
                buddies[(friend.Key, me.Key)] = "autoadded";
            }
        return null;
    }

    object RandomUsers(Args a)
    {
        var me = NeedUser(a["user-key"]);
        var random = new Random();
        return Wrap(El("user-list", users.Values.Where(u => u.Key != me.Key).OrderBy(u => random.Next()).Take(a.Int("count", 1))
            .Select(u => El("user", El("key", u.Key), El("username", u.Username), El("user-data", ProfileJson(u.Profile))))));
    }

    object UpdateStorage(Args a)
    {
        var user = NeedUser(a["user-key"]);
        string name = a["name"] ?? throw new Fault(Fault.InvalidParameter, "name cannot be empty");
        var now = DateTime.UtcNow;
        if (!user.Storage.TryGetValue(name, out Storage s))
            user.Storage[name] = s = new Storage { Inserted = now };
        s.Type = a["type"] ?? string.Empty;
        s.Content = a["content"] ?? string.Empty;
        s.Updated = now;
        return null;
    }

    object GetStorage(Args a)
    {
        var user = NeedUser(a["user-key"]);
        var names = (a["names"] ?? string.Empty).Split(',');
        return Wrap(El("storage-list", user.Storage.Where(s => names.Contains(s.Key)).Select(s => El("storage",
            El("user", user.Key), El("name", s.Key), El("type", s.Value.Type), El("content", s.Value.Content),
            El("inserted", Iso(s.Value.Inserted)), El("updated", Iso(s.Value.Updated))))));
    }

    object ResetPassword(Args a)
    {
        var user = FindByUsername(a["username"])
                   ?? users.Values.FirstOrDefault(u => a["username"] != null && string.Equals(u.Email, a["username"], StringComparison.OrdinalIgnoreCase))
                   ?? throw new Fault(Fault.UserNotFound, "User not found: " + a["username"]);
        user.Ticket = new Random().Next(100000, 1000000).ToString(CultureInfo.InvariantCulture);
        user.TicketUsed = false;
        Mail(user, "Your password reset code is " + user.Ticket);
        return null;
    }

    object ChangePassword(Args a)
    {
        var user = FindByUsername(a["username"]) ?? throw new Fault(Fault.UserNotFound, "User not found: " + a["username"]);
        if (a["ticket"] != null)
        {
            if (user.Ticket == null || user.Ticket != a["ticket"])
                throw new Fault(Fault.TicketNotFound, "Code not found");
            if (user.TicketUsed)
                throw new Fault(Fault.TicketUsed, "Code already used");
        }
        else if (user.Password != a["password-old"])
        {
            throw new Fault(Fault.PasswordIncorrect, "Password incorrect");
        }
        if (a["password-new"] == null)
            throw new Fault(Fault.PasswordInvalid, "password cannot be empty");
        if (a["ticket"] != null)
            user.TicketUsed = true;
        user.Password = a["password-new"];
        return null;
    }

    // ---- buddies and messages ----------------------------------------------------------------

    XElement BuddyXml(User u, string status) => El("buddy",
        El("key", u.Key), El("username", u.Username), El("status", status),
        El("user-status", u.Online ? 1 : 0), El("user-data", ProfileJson(u.Profile)));

    object ChangeBuddy(Args a)
    {
        var me = NeedUser(a["user-key"]);
        var other = UserByKey(a["buddy-user-key"]) ?? throw new Fault(Fault.BuddyNotFound, "Buddy not found: " + a["buddy-user-key"]);
        if (other.Key == me.Key)
            throw new Fault(Fault.BuddyInvalidOperation, "A user cannot be his own buddy");
        string mine = BuddyStatus(me, other), theirs = BuddyStatus(other, me);
        switch (a["status"])
        {
            case "requested":
                if (theirs == "blocked")
                    throw new Fault(Fault.BuddyBlockedUser, "Blocked by the user");
                if (mine == "confirmed" || mine == "autoadded" || mine == "requested")
                    throw new Fault(Fault.BuddyInvalidOperation, "Already " + mine);
                // A request to someone who asked first makes the two buddies.
                if (mine == "pendingrequest")
                    SetBuddies(me, other, "confirmed", "confirmed");
                else
                    SetBuddies(me, other, "requested", "pendingrequest");
                break;
            case "cancelled":
                if (mine != "requested")
                    throw new Fault(Fault.BuddyInvalidOperation, "No request to cancel");
                SetBuddies(me, other, "cancelled", "cancelled");
                break;
            case "confirmed":
            case "rejected":
                if (mine != "pendingrequest")
                    throw new Fault(Fault.BuddyInvalidOperation, "No request to answer");
                SetBuddies(me, other, a["status"], a["status"]);
                break;
            case "blocked":
                // The blocked user sees the block too, so the app answers his requests itself.
                SetBuddies(me, other, "blocked", theirs == null ? null : "blocked");
                break;
            case "removed":
                if (mine == null)
                    throw new Fault(Fault.BuddyNotFound, "Not a buddy");
                SetBuddies(me, other, "removed", theirs == null || theirs == "blocked" ? theirs : "removed");
                break;
            default:
                throw new Fault(Fault.BuddyStatusUnknown, "Buddy status unknown: " + a["status"]);
        }
        return null;
    }

    void SetBuddies(User me, User other, string mine, string theirs)
    {
        buddies[(me.Key, other.Key)] = mine;
        if (theirs != null)
            buddies[(other.Key, me.Key)] = theirs;
    }

    object ListBuddies(Args a)
    {
        var me = NeedUser(a["user-key"]);
        string filter = a["status"] ?? "all";
        var list = buddies.Where(b => b.Key.Item1 == me.Key)
            .Where(b => filter == "all" || b.Value == filter || (filter == "confirmed" && b.Value == "autoadded"))
            .Select(b => BuddyXml(users[b.Key.Item2], b.Value));
        return Wrap(El("buddy-list", list));
    }

    object FindBuddy(Args a)
    {
        var me = NeedUser(a["user-key"]);
        string q = a["query"];
        var found = users.Values.Where(u => u.Key != me.Key && q != null &&
            (string.Equals(u.Username, q, StringComparison.OrdinalIgnoreCase) || string.Equals(u.Email, q, StringComparison.OrdinalIgnoreCase)
             || (u.Profile.TryGetValue("data-string-display-name", out string d) && string.Equals(d, q, StringComparison.OrdinalIgnoreCase))));
        return Wrap(El("buddy-list", found.Select(u => BuddyXml(u, BuddyStatus(me, u) ?? "unknown"))));
    }

    XElement MessageXml(Message m) => El("message",
        El("key", m.Key), El("sender", m.Sender ?? string.Empty), El("receiver", m.Receiver ?? string.Empty),
        El("type", m.Type ?? string.Empty), El("status", m.Status ?? string.Empty), El("message", m.Text ?? string.Empty),
        El("data", m.Data ?? string.Empty), El("inserted", Iso(m.Inserted)), El("updated", Iso(m.Updated)),
        El("senderdata", ProfileJson(UserByKey(m.Sender)?.Profile ?? new Dictionary<string, string>())),
        El("receiverdata", ProfileJson(UserByKey(m.Receiver)?.Profile ?? new Dictionary<string, string>())));

    object UpdateMessage(Args a)
    {
        var now = DateTime.UtcNow;
        var m = messages.FirstOrDefault(x => x.Key == a["message-key"]);
        if (m == null)
        {
            if (a["message-key"] != null)
                throw new Fault(Fault.InvalidParameter, "Message not found: " + a["message-key"]);
            NeedUser(a["receiver-key"]);
            messages.Add(m = new Message { Key = NewKey(), Inserted = now });
        }
        m.Sender = a["sender-key"] ?? m.Sender;
        m.Receiver = a["receiver-key"] ?? m.Receiver;
        m.Type = a["type"] ?? m.Type;
        m.Status = a["status"] ?? m.Status ?? "created";
        m.Text = a["message"] ?? m.Text;
        m.Data = a["data"] ?? m.Data;
        m.Updated = now;
        return El("message-key", m.Key);
    }

    object UpdateMessageStatus(Args a)
    {
        var m = messages.FirstOrDefault(x => x.Key == a["message-key"]) ?? throw new Fault(Fault.InvalidParameter, "Message not found: " + a["message-key"]);
        m.Status = a["status"] ?? m.Status;
        m.Updated = DateTime.UtcNow;
        return null;
    }

    object UpdateMessageStatusBulk(Args a)
    {
        foreach (var m in MatchMessages(a).ToList())
        {
            m.Status = a["status-new"] ?? m.Status;
            m.Receiver = a["receiver-key-new"] ?? m.Receiver;
            m.Updated = DateTime.UtcNow;
        }
        return null;
    }

    /// <summary>Messages matching the filter fields given (sender, receiver, type, status, text,
    /// key and the inserted/updated bounds); an absent field does not filter.</summary>
    IEnumerable<Message> MatchMessages(Args a)
    {
        DateTime? Time(string name) => DateTime.TryParse(a[name]?.Replace("GMT", string.Empty), CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : (DateTime?)null;
        bool Eq(string name, string value) => a[name] == null || a[name] == value;
        DateTime? insertedAfter = Time("inserted-after"), insertedBefore = Time("inserted-before"),
                  updatedAfter = Time("updated-after"), updatedBefore = Time("updated-before");
        return messages.Where(m => Eq("message-key", m.Key) && Eq("sender-key", m.Sender) && Eq("receiver-key", m.Receiver)
            && Eq("type", m.Type) && Eq("status", m.Status) && Eq("message", m.Text)
            && (insertedAfter == null || m.Inserted > insertedAfter) && (insertedBefore == null || m.Inserted < insertedBefore)
            && (updatedAfter == null || m.Updated > updatedAfter) && (updatedBefore == null || m.Updated < updatedBefore));
    }

    // ---- data tokens -------------------------------------------------------------------------

    object InsertDatatoken(Args a)
    {
        NeedUser(a["user-key"]);
        string key = NewKey();
        dataTokens[key] = new DataToken { Value = a["value"] ?? string.Empty, Expires = DateTime.UtcNow.AddSeconds(Math.Max(a.Int("lifetime"), 1)) };
        return El("datatoken", key);
    }

    object GetDatatoken(Args a)
    {
        if (!dataTokens.TryGetValue(a["datatoken-key"] ?? string.Empty, out DataToken t) || t.Expires <= DateTime.UtcNow)
            throw new Fault(Fault.DatatokenNotFound, "Datatoken not found: " + a["datatoken-key"]);
        return El("datatoken", At("expired", (int)(t.Expires - DateTime.UtcNow).TotalSeconds), t.Value);
    }

    // ---- gamification ---------------------------------------------------------------------------

    object UpdateGameEntry(Args a)
    {
        using var doc = JsonDocument.Parse(a["gameentry-data"] ?? throw new Fault(Fault.InvalidParameter, "gameentry-data cannot be empty"));
        var j = doc.RootElement;
        string S(JsonElement e, string name) => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        int I(JsonElement e, string name) => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? (int)v.GetDouble() : 0;
        string key = S(j, "key");
        if (string.IsNullOrEmpty(key) || !entries.TryGetValue(key, out Entry entry))
        {
            entry = new Entry { Key = string.IsNullOrEmpty(key) ? NewKey() : key };
            entries[entry.Key] = entry;
        }
        entry.Context = S(j, "context");
        entry.Game = S(j, "game");
        entry.Competition = string.IsNullOrEmpty(S(j, "competition")) ? null : S(j, "competition");
        entry.NumPlayers = I(j, "numplayers");
        entry.Playmode = I(j, "playmode");
        entry.Playtime = Math.Max(entry.Playtime, I(j, "playtime"));
        entry.State = S(j, "gamestate") ?? entry.State;
        if (j.TryGetProperty("users", out var list) && list.ValueKind == JsonValueKind.Array)
        {
            entry.Users.Clear();
            foreach (var u in list.EnumerateArray())
                entry.Users.Add(new EntryUser
                {
                    User = S(u, "user"), Competition = S(u, "competition"),
                    Status = I(u, "status"), Value1 = I(u, "value1"), Value2 = I(u, "value2")
                });
        }
        return El("gameentry", El("gameentry-key", entry.Key));
    }

    static XElement Stat(string name, string type, object value) =>
        El("stats", At("name", name), At("type", type), Convert.ToString(value, CultureInfo.InvariantCulture));

    object UserStats(Args a)
    {
        var user = NeedUser(a["user-key"]);
        string game = a["game-key"], competition = a["competition-key"];
        var mine = entries.Values
            .Where(e => (game == null || e.Game == game) && (competition == null || e.Competition == competition))
            .SelectMany(e => e.Users.Where(u => u.User == user.Key).Select(u => (e, u))).ToList();
        var finished = mine.Where(x => x.u.Status == EntryFinished).ToList();
        var playtime = TimeSpan.FromMilliseconds(mine.Sum(x => (long)x.e.Playtime));
        return Wrap(El("stats-list",
            Stat("played", "int", mine.Count),
            Stat("finished", "int", finished.Count),
            Stat("points", "int", finished.Sum(x => x.u.Value1)),
            Stat("rankingpoints", "int", finished.Sum(x => x.u.Value2)),
            Stat("playtime", "datetime", Iso(DateTime.MinValue.Add(playtime)))));
    }

    /// <summary>The achievements, each with its progress worked out from the user's state.</summary>
    List<(string Group, string Context, string Key, string Name, int Progress, int Max, int Points)> Achievements(User u)
    {
        int finished = FinishedGames(u.Key);
        int friends = buddies.Count(b => b.Key.Item1 == u.Key && (b.Value == "confirmed" || b.Value == "autoadded"));
        int tournaments = competitions.Count(c => c.UserStatus.ContainsKey(u.Key));
        return new List<(string, string, string, string, int, int, int)>
        {
            ("Games", "clubs|games", "first-game", "Finish a game", Math.Min(finished, 1), 1, 10),
            ("Games", "clubs|games", "ten-games", "Finish ten games", Math.Min(finished, 10), 10, 50),
            ("Friends", "hearts|friends", "first-friend", "Make a friend", Math.Min(friends, 1), 1, 10),
            ("Tournaments", "spades|tournaments", "first-tournament", "Join a tournament", Math.Min(tournaments, 1), 1, 20),
            ("Bonus", "diamonds|bonus", "bonus-week", "Collect the daily bonus five days running", Math.Min(u.BestBonusCounter + (u.BonusDay == null ? 0 : 1), 5), 5, 20)
        };
    }

    object AchievementGroups(Args a)
    {
        var user = NeedUser(a["user-key"]);
        bool include = a.Bool("include-achievements");
        var groups = Achievements(user).GroupBy(x => (x.Group, x.Context))
            .Where(g => a["achievementgroup-key"] == null || a["achievementgroup-key"] == g.Key.Group.ToLowerInvariant());
        return Wrap(El("achievementgroup-list", groups.Select(g => El("achievementgroup",
            At("key", g.Key.Group.ToLowerInvariant()), At("name", g.Key.Group), At("description", g.Key.Group),
            At("image", "/images/achievements/" + g.Key.Group.ToLowerInvariant() + ".png"), At("context", g.Key.Context),
            include ? El("achievement-list", g.Select(x => El("achievement",
                At("key", x.Key), At("name", x.Name), At("description", x.Name), At("earned-description", x.Name),
                At("context", x.Context), At("image", "/images/achievements/" + x.Key + ".png"), At("secret", false),
                At("value", x.Progress), At("progress", x.Progress), At("points", x.Points), At("max-progress", x.Max)))) : null))));
    }

    object Badges(Args a)
    {
        var user = NeedUser(a["user-key"]);
        return Wrap(El("badge-list", Achievements(user).Where(x => x.Progress == x.Max)
            .Select(x => El("badge", At("key", x.Key), El("content", "/images/badges/" + x.Key + ".png")))));
    }

    object SetBadge(Args a)
    {
        var user = NeedUser(a["user-key"]);
        var badge = Achievements(user).FirstOrDefault(x => x.Key == a["badge-key"] && x.Progress == x.Max);
        if (badge.Key == null)
            throw new Fault("E49229", "Badge not earned: " + a["badge-key"]);
        user.Profile["data-string-badge"] = BaseUrl + "/images/badges/" + badge.Key + ".png";
        return null;
    }

    /// <summary>Users ranked by the ranking points of their finished games in a game or a
    /// competition, highest first: (user, points, finished games).</summary>
    List<(User User, int Value, int Games)> Rankings(Leaderboard lb) =>
        entries.Values.Where(e => lb.Competition != null ? e.Competition == lb.Competition : e.Game == lb.Game)
            .SelectMany(e => e.Users).Where(u => u.Status == EntryFinished && UserByKey(u.User) != null)
            .GroupBy(u => u.User)
            .Select(g => (users[g.Key], g.Sum(u => u.Value2), g.Count()))
            .OrderByDescending(r => r.Item2).ThenByDescending(r => r.Item3).ToList();

    XElement CompetitionXml(Competition c, User user, string language)
    {
        int ranking = user == null ? -1 : Rankings(LeaderboardFor(null, c.Key)).FindIndex(r => r.User.Key == user.Key);
        int status = user != null && c.UserStatus.TryGetValue(user.Key, out int s) ? s : 5;
        string localisation = JsonSerializer.Serialize(new Dictionary<string, object>
        {
            { "locale", LocalisationLanguage(language) },
            { "localisation", new Dictionary<string, string> { { c.Key + ".title", c.Name }, { c.Key + ".description", c.Name } } }
        }, Json);
        return El("competition", At("key", c.Key), At("public", c.Public), At("unlocked", user != null && c.UnlockedFor.Contains(user.Key)),
            At("campaign", c.Campaign), At("game", c.Game),
            At("subscription-start", Iso(c.Start.AddDays(-7))), At("subscription-end", Iso(c.End)),
            At("publication-start", Iso(c.Start.AddDays(-7))), At("publication-end", Iso(c.End.AddDays(7))),
            At("start", Iso(c.Start)), At("end", Iso(c.End)), At("entrance-fee", c.EntranceFee), At("ranking", ranking),
            At("priority", c.Priority), At("user-status", status),
            El("data-list",
                El("data", At("name", "type"), At("type", "string"), c.Public ? "public" : "private"),
                El("data", At("name", "localisation"), At("type", "string"), localisation)));
    }

    object ListCompetitions(Args a)
    {
        var user = UserByKey(a["user-key"]);
        string language = a["language"] ?? a["locale"]?.Split('_')[0];
        var list = competitions.Where(c => (a["game-key"] == null || c.Game == a["game-key"])
            && (a["campaign-key"] == null || c.Campaign == a["campaign-key"])
            && (!a.Bool("joined-only") || (user != null && c.UserStatus.ContainsKey(user.Key))));
        return Wrap(El("competition-list", list.OrderBy(c => c.Priority).Select(c => CompetitionXml(c, user, language))));
    }

    object JoinCompetition(Args a)
    {
        var user = NeedUser(a["user-key"]);
        var c = NeedCompetition(a["competition-key"]);
        if (!c.Public && !c.UnlockedFor.Contains(user.Key))
            throw new Fault(Fault.TokenConstraintViolated, "Competition is not unlocked");
        if (DateTime.UtcNow > c.End)
            throw new Fault(Fault.CompetitionNotFound, "Competition has ended");
        c.UserStatus[user.Key] = 1;
        return null;
    }

    object UpdateCompetitionStatus(Args a)
    {
        var user = NeedUser(a["user-key"]);
        var c = NeedCompetition(a["competition-key"]);
        c.UserStatus[user.Key] = a.Int("status");
        return null;
    }

    Leaderboard LeaderboardFor(string game, string competition)
    {
        string id = competition != null ? "competition:" + competition : "game:" + game;
        var lb = leaderboards.Values.FirstOrDefault(l => (l.Competition != null ? "competition:" + l.Competition : "game:" + l.Game) == id);
        if (lb == null)
        {
            string name = competition != null ? NeedCompetition(competition).Name : catalog.FirstOrDefault(g => g.Key == game)?.Name ?? game;
            lb = new Leaderboard { Key = NewKey(), Game = game, Competition = competition, Name = name };
            leaderboards[lb.Key] = lb;
        }
        return lb;
    }

    XElement LeaderboardXml(Leaderboard lb, IEnumerable<XElement> rankings, XElement mine) =>
        El("leaderboard", At("key", lb.Key), lb.Competition != null ? At("competition", lb.Competition) : null,
            At("suffix", "point"), At("suffix-plural", "points"), At("image", string.Empty), At("score-format", "{0}"),
            At("sort-type", "sum"), At("sort-order", "desc"), El("name", lb.Name), El("description", lb.Name),
            rankings != null ? El("ranking-list", rankings) : null, mine != null ? El("my-ranking", mine) : null);

    static XElement RankingXml((User User, int Value, int Games) r, int index) =>
        El("ranking", At("user-key", r.User.Key), At("value", r.Value), At("index", index), At("reference", r.Games),
            El("user-data", ProfileJson(r.User.Profile)));

    object ListLeaderboards(Args a)
    {
        if (a["competition-key"] == null && a["game-key"] == null)
            return Wrap(El("leaderboard-list", leaderboards.Values.Select(lb => LeaderboardXml(lb, null, null))));
        if (a["competition-key"] == null && catalog.All(g => g.Key != a["game-key"]))
            throw new Fault("E14746", "Game not found: " + a["game-key"]);
        return Wrap(El("leaderboard-list", LeaderboardXml(LeaderboardFor(a["game-key"], a["competition-key"]), null, null)));
    }

    object GetLeaderboard(Args a)
    {
        if (!leaderboards.TryGetValue(a["leaderboard-key"] ?? string.Empty, out Leaderboard lb))
            throw new Fault(Fault.LeaderboardNotFound, "Leaderboard not found: " + a["leaderboard-key"]);
        var me = UserByKey(a["user-key"]);
        var all = Rankings(lb);
        var shown = all.Select((r, i) => (r, i)).ToList();
        if (a.Bool("include-buddies") && me != null)
            shown = shown.Where(x => x.r.User.Key == me.Key || BuddyStatus(me, x.r.User) == "confirmed" || BuddyStatus(me, x.r.User) == "autoadded").ToList();
        int count = a.Int("count");
        var page = shown.Skip(Math.Max(a.Int("offset"), 0)).Take(count > 0 ? count : int.MaxValue);
        int myIndex = me == null ? -1 : all.FindIndex(r => r.User.Key == me.Key);
        return Wrap(El("leaderboard-list", LeaderboardXml(lb, page.Select(x => RankingXml(x.r, x.i)), myIndex >= 0 ? RankingXml(all[myIndex], myIndex) : null)));
    }

    object LeaderboardStats(Args a)
    {
        if (!leaderboards.TryGetValue(a["leaderboard-key"] ?? string.Empty, out Leaderboard lb))
            throw new Fault(Fault.LeaderboardNotFound, "Leaderboard not found: " + a["leaderboard-key"]);
        var all = Rankings(lb);
        int index = all.FindIndex(r => r.User.Key == a["user-key"]);
        return Wrap(El("stats-list",
            Stat("rank", "int", index + 1),
            Stat("players", "int", all.Count),
            Stat("score", "int", index >= 0 ? all[index].Value : 0)));
    }

    static readonly int[] BonusCoins = { 100, 200, 300, 400, 500 };

    object DailyBonus(Args a)
    {
        var user = NeedUser(a["user-key"]);
        var today = DateTime.UtcNow.Date;
        if (user.BonusDay == today)
            throw new Fault(Fault.DailyBonusNotApplicable, "Daily bonus already received today");
        // Days running count up to five, then start again; a missed day starts again too.
        user.BonusCounter = user.BonusDay == today.AddDays(-1) ? (user.BonusCounter + 1) % BonusCoins.Length : 0;
        user.BestBonusCounter = Math.Max(user.BestBonusCounter, user.BonusCounter);
        user.BonusDay = today;
        user.Values.TryGetValue("coins", out int coins);
        user.Values["coins"] = coins + BonusCoins[user.BonusCounter];
        return Wrap(El("dailybonus", At("key", NewKey()), At("received", Iso(DateTime.UtcNow)), At("counter", user.BonusCounter)));
    }

    // ---- products ------------------------------------------------------------------------------

    object Catalogs(Args a)
    {
        var list = campaigns.Where(c => a["catalog-key"] == null || c.Catalog == a["catalog-key"]);
        return Wrap(El("catalog-list", list.Select(c => El("catalog", At("key", c.Catalog), At("type", "games"),
            El("game-list", catalog.Select(g => El("game", At("key", g.Key), At("playtime", g.Playtime),
                At("min-players", g.MinPlayers), At("max-players", g.MaxPlayers), El("name", g.Name))))))));
    }

    object ProcessPurchase(Args a)
    {
        var user = NeedUser(a["user-key"]);
        string product = a["data-string-product-id"], receipt = a["data-string-receipt"];
        if (product == null || !products.TryGetValue(product, out int coins))
            throw new Fault(Fault.PurchaseUnavailable, "Unknown product: " + product);
        if (receipt == null || !receipts.Add(receipt))
            throw new Fault(Fault.PurchaseFailed, "Receipt missing or already used");
        user.Values.TryGetValue("coins", out int current);
        user.Values["coins"] = current + coins;
        return null;
    }

    Token NeedToken(string code) =>
        code != null && tokens.TryGetValue(code, out Token t) ? t : throw new Fault(Fault.TokenNotFound, "Code not found: " + code);

    object GetToken(Args a)
    {
        var t = NeedToken(a["code"]);
        var user = UserByKey(a["user-key"]);
        return Wrap(El("token", At("activated", user != null && t.ActivatedBy.Contains(user.Key)),
            El("reward-list", El("reward", At("url-prefix", string.Empty), At("header-image", string.Empty), At("description", t.Description),
                El("rewarditem-list", t.Items.Select(i => El("rewarditem", At("name", i.Name), At("value", i.Value), At("type", i.Type))))))));
    }

    object ActivateToken(Args a)
    {
        var user = NeedUser(a["user-key"]);
        var t = NeedToken(a["code"]);
        if (t.ActivatedBy.Contains(user.Key))
            throw new Fault(Fault.TokenAlreadyActivated, "Code already activated");
        if (t.MaxUsers > 0 && t.ActivatedBy.Count >= t.MaxUsers)
            throw new Fault(Fault.TokenMaxUsers, "Code used by its maximum of users");
        t.ActivatedBy.Add(user.Key);
        foreach (var item in t.Items)
        {
            if (item.Type == "coins")
            {
                user.Values.TryGetValue("coins", out int coins);
                user.Values["coins"] = coins + int.Parse(item.Value, CultureInfo.InvariantCulture);
            }
            else if (item.Type == "theme")
                themeUnlocks[(user.Key, item.Value)] = 1;
            else if (item.Type == "campaign")
                campaignUnlocks[(user.Key, item.Value)] = 1;
            else if (item.Type == "competition")
                NeedCompetition(item.Value.Split('|').Last()).UnlockedFor.Add(user.Key);
        }
        return null;
    }

    XElement CampaignXml(Campaign c, User user) =>
        El("campaign", At("key", c.Key), At("catalog", c.Catalog), At("start", Iso(c.Start)), At("end", Iso(c.End)),
            At("has-components", c.Components), At("priority", c.Priority), At("purchasable", c.Purchasable), At("cost", c.Cost),
            At("unlock-status", user != null && campaignUnlocks.TryGetValue((user.Key, c.Key), out int s) ? s : 0),
            El("name", c.Name));

    object UnlockCampaign(Args a)
    {
        var user = NeedUser(a["user-key"]);
        var c = NeedCampaign(a["campaign-key"]);
        Pay(user, c.Cost);
        campaignUnlocks[(user.Key, c.Key)] = 2;
        return null;
    }

    object ListThemes(Args a)
    {
        var c = NeedCampaign(a["campaign-key"]);
        var user = UserByKey(a["user-key"]);
        return Wrap(El("theme-list", c.Themes.Select(t => El("theme", At("key", t.Key), At("package", t.Package),
            At("priority", t.Priority), At("purchasable", t.Purchasable), At("cost", t.Cost),
            At("unlock-status", user != null && themeUnlocks.TryGetValue((user.Key, t.Key), out int s) ? s : 0)))));
    }

    object UnlockTheme(Args a)
    {
        var user = NeedUser(a["user-key"]);
        var theme = campaigns.SelectMany(c => c.Themes).FirstOrDefault(t => t.Key == a["theme-key"])
                    ?? throw new Fault(Fault.ThemeNotFound, "Theme not found: " + a["theme-key"]);
        if (!themeUnlocks.ContainsKey((user.Key, theme.Key)))
        {
            Pay(user, theme.Cost);
            themeUnlocks[(user.Key, theme.Key)] = 3;
        }
        return null;
    }

    static void Pay(User user, int cost)
    {
        user.Values.TryGetValue("coins", out int coins);
        if (coins < cost)
            throw new Fault(Fault.UservalueInvalid, "Not enough coins: " + coins + " < " + cost);
        user.Values["coins"] = coins - cost;
    }
}
