// Stand-in for the app's backend ("Cobra" services over HTTP): a small HTTP server on 127.0.0.1
// (the port given, else the one of its last start kept in its state file, else a free one), in the
// player's or a test's process or as a program of its own (Program.cs). It answers the service
// calls the app posts to {protocol}://{host}/1.0/{service} from state kept in memory, replying with
// the <service-response> XML the client's ServiceInvoker reads, serves the theme content the app
// downloads (theme package, deck layouts, localisation, blank images) from www/ and the link of the
// verification mail. It runs the SmartFox server stand-in that application/info names, and plays
// the push service: the pushes it sends wait for each receiving device at /push until the
// device's push plug-in asks.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;

public sealed partial class BackendServer : IDisposable
{
    const string ResponseNamespace = "http://www.vendor.example/ns/cobra/service-response/1.0";

    /// <summary>Coins a new account starts with.</summary>
    public const int StartCoins = 1000;

    readonly HttpListener listener;
    readonly Sfs2X.SfsServer sfs;
    readonly string www;
    readonly object gate = new object();

    public int Port { get; }
    public string Host => "127.0.0.1:" + Port;
    public string BaseUrl => "http://" + Host;

    /// <summary>A push notification the app asked the backend to send: receiver's user key and
    /// the push fields (action-loc-key, alert-loc-key, custom-dictionary, ...).</summary>
    public event Action<string, IDictionary<string, string>> PushSent;

    /// <summary>Where the state is kept between starts, or null.</summary>
    readonly string stateFile;

    BackendServer(HttpListener listener, int port, string stateFile)
    {
        this.listener = listener;
        Port = port;
        sfs = Sfs2X.SfsServer.Start();
        www = Path.Combine(AppContext.BaseDirectory, "www");
        Seed();
        this.stateFile = stateFile;
        if (stateFile != null && File.Exists(stateFile))
            Load(stateFile);
    }

    /// <summary>Starts the server, on the given port, else its last start's, else a free one; with a
    /// state file, the state it
    /// kept there at its last stop is taken up again, as a backend's database outlives a run of
    /// the app.</summary>
    public static BackendServer Start(string stateFile = null, int fixedPort = 0)
    {
        // The port of the last start is taken again, so the addresses the app stored stay good;
        // when another program holds it, a free one is taken.
        int keptPort = 0;
        if (stateFile != null && File.Exists(stateFile))
            using (var doc = JsonDocument.Parse(File.ReadAllText(stateFile)))
                if (doc.RootElement.TryGetProperty("port", out JsonElement kept)) keptPort = kept.GetInt32();
        for (int attempt = 0; ; attempt++)
        {
            int port = fixedPort != 0 ? fixedPort : attempt == 0 ? keptPort : 0;
            var probe = new TcpListener(IPAddress.Loopback, port);
            try { probe.Start(); }
            catch (SocketException) when (fixedPort == 0) { probe = new TcpListener(IPAddress.Loopback, 0); probe.Start(); }
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var l = new HttpListener();
            l.Prefixes.Add("http://127.0.0.1:" + port + "/");
            try
            {
                l.Start();
            }
            catch (HttpListenerException) when (attempt < 10 && fixedPort == 0)
            {
                l.Close();
                continue;
            }
            var server = new BackendServer(l, port, stateFile);
            Task.Run(server.Loop);
            return server;
        }
    }

    public void Dispose()
    {
        try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        sfs.Dispose();
        if (stateFile != null)
            lock (gate)
            {
                var state = Kept.ToDictionary(n => n, n => StateField(n).GetValue(this));
                state["port"] = Port;
                File.WriteAllText(stateFile, JsonSerializer.Serialize(state, StateJson));
            }
    }

    // ---- state kept between starts ---------------------------------------------------------

    /// <summary>The state kept in the state file, with the application info that the operator
    /// sets there (start-up notice, update, block, EULA and privacy-policy versions).</summary>
    static readonly string[] Kept = { "users", "buddies", "messages", "entries", "campaigns", "themeUnlocks", "campaignUnlocks",
        "competitions", "leaderboards", "tokens", "dataTokens", "feedback", "receipts", "appInfo" };

    static readonly JsonSerializerOptions StateJson = new JsonSerializerOptions { IncludeFields = true, Converters = { new PairKey() } };

    static System.Reflection.FieldInfo StateField(string name) =>
        typeof(BackendServer).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

    void Load(string file)
    {
        using (var doc = JsonDocument.Parse(File.ReadAllText(file)))
            foreach (string name in Kept)
                if (doc.RootElement.TryGetProperty(name, out JsonElement value))
                    StateField(name).SetValue(this, value.Deserialize(StateField(name).FieldType, StateJson));
    }

    /// <summary>A pair of keys (user and buddy, user and theme) as one JSON property name.</summary>
    sealed class PairKey : System.Text.Json.Serialization.JsonConverter<(string, string)>
    {
        public override (string, string) Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options) => Split(reader.GetString());
        public override void Write(Utf8JsonWriter writer, (string, string) value, JsonSerializerOptions options) => writer.WriteStringValue(value.Item1 + " " + value.Item2);
        public override (string, string) ReadAsPropertyName(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options) => Split(reader.GetString());
        public override void WriteAsPropertyName(Utf8JsonWriter writer, (string, string) value, JsonSerializerOptions options) => writer.WritePropertyName(value.Item1 + " " + value.Item2);
        static (string, string) Split(string s) { int at = s.IndexOf(' '); return (s.Substring(0, at), s.Substring(at + 1)); }
    }

    async Task Loop()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Handle(ctx));
        }
    }

    void Handle(HttpListenerContext ctx)
    {
        try
        {
            string path = ctx.Request.Url.AbsolutePath;
            int at = path.IndexOf("/1.0/", StringComparison.Ordinal);
            if (path == "/push")
            {
                string device = ctx.Request.QueryString["device"] ?? string.Empty;
                List<string> waiting;
                lock (gate)
                {
                    if (outbox.TryGetValue(device, out waiting)) outbox.Remove(device);
                }
                Write(ctx, 200, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(waiting == null ? string.Empty : string.Join("\n", waiting)));
            }
            else if (at >= 0 && ctx.Request.HttpMethod == "POST")
            {
                string service = path.Substring(at + 5).Trim('/');
                NameValueCollection form;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                Write(ctx, 200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(Answer(service, form)));
            }
            else if (path.TrimEnd('/') == "/verify")
            {
                // The link of the verification mail, opened in a browser.
                string page = "Your account is verified.";
                int status = 200;
                try { lock (gate) Verify(new Args(ctx.Request.QueryString)); }
                catch (Fault f) { status = 404; page = f.Message; }
                Write(ctx, status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(page));
            }
            else
            {
                ServeContent(ctx, path);
            }
        }
        catch (Exception e)
        {
            try { Write(ctx, 500, "text/plain", Encoding.UTF8.GetBytes(e.ToString())); } catch (Exception) { }
        }
    }

    static void Write(HttpListenerContext ctx, int status, string type, byte[] body)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = type;
        ctx.Response.ContentLength64 = body.Length;
        ctx.Response.OutputStream.Write(body, 0, body.Length);
        ctx.Response.Close();
    }

    /// <summary>Runs one service call and wraps its result (or its fault) in a service-response.</summary>
    string Answer(string service, NameValueCollection form)
    {
        XNamespace ns = ResponseNamespace;
        XElement body;
        try
        {
            object result;
            List<(string, Dictionary<string, string>)> pushes;
            lock (gate)
            {
                try { result = Invoke(service, new Args(form)); }
                finally { pushes = new List<(string, Dictionary<string, string>)>(pendingPushes); pendingPushes.Clear(); }
            }
            // Raised outside the lock, so a listener may call the server again.
            foreach (var push in pushes)
                PushSent?.Invoke(push.Item1, push.Item2);
            var element = new XElement(ns + "result");
            if (result is XElement x)
                element.Value = x.ToString(SaveOptions.DisableFormatting);
            else if (result != null)
                element.Value = Convert.ToString(result, CultureInfo.InvariantCulture);
            body = element;
        }
        catch (Exception e)
        {
            string code = e is Fault f ? f.Code : Fault.InternalError;
            body = new XElement(ns + "exception", new XElement(ns + "code", code), new XElement(ns + "message", e.Message));
        }
        return new XElement(ns + "service-response", body).ToString(SaveOptions.DisableFormatting);
    }

    // ---- static content ------------------------------------------------------------------

    void ServeContent(HttpListenerContext ctx, string path)
    {
        string file;
        if (path.TrimEnd('/') == "/localisation")
        {
            file = Path.Combine(www, "localisation", LocalisationLanguage(ctx.Request.QueryString["locale"] ?? ctx.Request.QueryString["language"]) + ".json");
        }
        else
        {
            file = Path.GetFullPath(Path.Combine(www, Uri.UnescapeDataString(path).TrimStart('/')));
            // Every image the content names (card faces, avatars, badges) is the one blank picture
            // unless www holds a file of that name.
            if (!File.Exists(file) && file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                file = Path.Combine(www, "images", "blank.png");
        }
        if (!IsUnderWww(file) || !File.Exists(file))
        {
            Write(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("not found: " + path));
            return;
        }
        string type;
        switch (Path.GetExtension(file).ToLowerInvariant())
        {
            case ".png": type = "image/png"; break;
            case ".json": type = "application/json; charset=utf-8"; break;
            case ".xml": type = "application/xml; charset=utf-8"; break;
            default: type = "text/plain; charset=utf-8"; break;
        }
        Write(ctx, 200, type, File.ReadAllBytes(file));
    }

    /// <summary>One localisation file per language (its "locale" is the language): "nl_BE" reads
    /// localisation/nl.json, and a language without a file gets the English one.</summary>
    string LocalisationLanguage(string locale)
    {
        string language = (locale ?? "en").Split('_', '-')[0].ToLowerInvariant();
        string file = Path.Combine(www, "localisation", language + ".json");
        return File.Exists(file) && IsUnderWww(file) ? language : "en";
    }

    bool IsUnderWww(string file) =>
        Path.GetFullPath(file).StartsWith(Path.GetFullPath(www) + Path.DirectorySeparatorChar, StringComparison.Ordinal);

    // ---- state the tests prepare ---------------------------------------------------------

    /// <summary>Adds a verified account with a username and password; profile keys are bare
    /// names ("display-name", "app-mode") or full "data-type-name" keys. Returns the user key.</summary>
    public string AddUser(string username, string password, IDictionary<string, string> profile = null)
    {
        lock (gate)
        {
            if (FindByUsername(username) != null)
                throw new InvalidOperationException("user exists: " + username);
            var u = NewUser("proprietary", username, "en_GB");
            u.Password = password;
            u.Verified = true;
            if (profile != null)
                foreach (var p in profile)
                    u.Profile[p.Key.StartsWith("data-", StringComparison.Ordinal) ? p.Key : "data-string-" + p.Key] = p.Value;
            return u.Key;
        }
    }

    /// <summary>The push tokens ("type:token") of a user's devices.</summary>
    public IReadOnlyList<string> DeviceTokens(string userKey)
    {
        lock (gate) return UserByKey(userKey)?.DeviceTokens.ToList() ?? new List<string>();
    }

    public bool IsOnline(string userKey)
    {
        lock (gate) return UserByKey(userKey)?.Online == true;
    }

    public void SetUserValue(string username, string key, int value)
    {
        lock (gate) UserNamed(username).Values[key] = value;
    }

    public int GetUserValue(string username, string key)
    {
        lock (gate) return UserNamed(username).Values.TryGetValue(key, out int v) ? v : 0;
    }

    /// <summary>Sets (or, with null, removes) a property of the application info reply, e.g.
    /// splash_title/splash_text, update_version/update_url, block_app, cobra_status, eula_version.</summary>
    public void SetAppInfo(string name, string value)
    {
        lock (gate)
        {
            if (value == null) appInfo.Remove(name); else appInfo[name] = value;
        }
    }

    /// <summary>Adds a redeemable code worth a number of coins; maxUsers 0 means no limit.</summary>
    public void AddToken(string code, int coins, int maxUsers = 0)
    {
        lock (gate)
        {
            var t = new Token { Code = code, MaxUsers = maxUsers, Description = coins + " coins" };
            t.Items.Add(new RewardItem { Type = "coins", Name = "coins", Value = coins.ToString(CultureInfo.InvariantCulture) });
            tokens[code] = t;
        }
    }

    /// <summary>The last mail the backend sent to the user (verification, password reset code),
    /// or null.</summary>
    public string LastMail(string username)
    {
        lock (gate)
        {
            var u = FindByUsername(username);
            return u != null && u.Mails.Count > 0 ? u.Mails[u.Mails.Count - 1] : null;
        }
    }

    /// <summary>Feedback the app sent, as "type: content".</summary>
    public IReadOnlyList<string> Feedback
    {
        get { lock (gate) return feedback.ToList(); }
    }

    User UserNamed(string username) => FindByUsername(username) ?? throw new InvalidOperationException("no user " + username);

    // ---- request arguments, faults, xml ----------------------------------------------------

    sealed class Args
    {
        readonly NameValueCollection form;
        public Args(NameValueCollection form) { this.form = form; }
        /// <summary>The value, or null when absent or empty.</summary>
        public string this[string name] { get { string v = form[name]; return string.IsNullOrEmpty(v) ? null : v; } }
        public int Int(string name, int fallback = 0) => int.TryParse(this[name], NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : fallback;
        public bool Bool(string name) => string.Equals(this[name], "true", StringComparison.OrdinalIgnoreCase);
        public IEnumerable<string> Keys => form.AllKeys.Where(k => k != null);
    }

    /// <summary>An error reply; the codes are those of the client's ServiceError.</summary>
    sealed class Fault : Exception
    {
        public const string InternalError = "E95382";
        public const string Unexpected = "E45370";
        public const string InvalidParameter = "E00001";
        public const string UserEmailInvalid = "E15458";
        public const string UserNotFound = "E12308";
        public const string UserNotVerified = "E22905";
        public const string UserTokenExpired = "E99944";
        public const string DuplicateUsername = "E34978";
        public const string DuplicateEmail = "E82931";
        public const string PasswordInvalid = "E76677";
        public const string PasswordIncorrect = "E73550";
        public const string TicketNotFound = "E20275";
        public const string TicketUsed = "E86276";
        public const string BuddyNotFound = "E69043";
        public const string BuddyBlockedUser = "E65639";
        public const string BuddyStatusUnknown = "E30479";
        public const string BuddyInvalidOperation = "E30661";
        public const string UservalueInvalid = "E30495";
        public const string UservalueNotFound = "E99205";
        public const string DatatokenNotFound = "E92237";
        public const string TokenNotFound = "E45900";
        public const string TokenAlreadyActivated = "E22019";
        public const string TokenMaxUsers = "E86880";
        public const string TokenConstraintViolated = "E68249";
        public const string CompetitionNotFound = "E66302";
        public const string LeaderboardNotFound = "E66301";
        public const string CampaignNotFound = "E25957";
        public const string ThemeNotFound = "E39216";
        public const string DailyBonusNotApplicable = "E66557";
        public const string PurchaseFailed = "E83162";
        public const string PurchaseUnavailable = "E42205";

        public string Code { get; }
        public Fault(string code, string message) : base(message) { Code = code; }
    }

    static XElement El(string name, params object[] content) => new XElement(name, content);

    static XAttribute At(string name, object value) =>
        new XAttribute(name, value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);

    static string Iso(DateTime time) => time.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);

    static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    static string NewKey() => Guid.NewGuid().ToString();

    /// <summary>Profile data as the JSON the client's ProfileData.FromJSONString reads.</summary>
    static string ProfileJson(Dictionary<string, string> profile)
    {
        var items = new List<Dictionary<string, string>>();
        foreach (var p in profile)
        {
            string rest = p.Key.Substring(5);
            int dash = rest.IndexOf('-');
            if (dash <= 0) continue;
            items.Add(new Dictionary<string, string> { { "type", rest.Substring(0, dash) }, { "name", rest.Substring(dash + 1) }, { "value", p.Value ?? string.Empty } });
        }
        return JsonSerializer.Serialize(new Dictionary<string, object> { { "user-data", items } }, Json);
    }
}
