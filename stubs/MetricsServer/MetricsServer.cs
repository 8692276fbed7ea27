// Stand-in for the metrics server: players, sessions and aptitude items kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using LitJson;

public class MetricsServer
{
    class Level { public string id, type; public bool inProgress, completed; }
    class Aptitude { public HashSet<int> sent = new HashSet<int>(); public Dictionary<int, string> answers = new Dictionary<int, string>(); }
    class Session
    {
        public string key; public List<Level> levels = new List<Level>();
        public Dictionary<string, Aptitude> aptitude = new Dictionary<string, Aptitude>();
        public bool Active => levels.Any(l => l.inProgress || l.completed);
        public bool AllCompleted => levels.Count > 0 && levels.All(l => l.completed);
    }
    class Player { public string key, pin; public int? replyCode; public bool retake = true, completed; public List<Session> sessions = new List<Session>(); }

    const int ItemsPerLevel = 6, ItemsPerReply = 3;
    readonly object gate = new object();
    readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
    readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
    readonly List<Level> levelTemplate = new List<Level>();
    readonly string minVersion, supportEmail, surveyUrl, appDownloadUrl;
    readonly Random random = new Random();
    HttpListener listener;

    /// <summary>Where the per-request log lines go; null for none.</summary>
    public TextWriter Log = Console.Out;

    public MetricsServer(string playersFile, string minVersion)
    {
        this.minVersion = string.IsNullOrEmpty(minVersion) ? null : minVersion;
        var root = JsonMapper.ToObject(File.ReadAllText(playersFile));
        supportEmail = Str(root, "support_email");
        surveyUrl = Str(root, "survey_url");
        appDownloadUrl = Str(root, "app_download_url");
        if (Get(root, "levels") is JsonData levels && levels.IsArray)
            foreach (JsonData l in levels)
                levelTemplate.Add(l.IsObject ? new Level { id = Str(l, "id"), type = Str(l, "type") ?? "personality" }
                                             : new Level { id = l.ToString(), type = "personality" });
        if (Get(root, "players") is JsonData list && list.IsArray)
            foreach (JsonData p in list)
            {
                var player = new Player { key = Str(p, "key"), pin = Str(p, "pin") };
                if (Get(p, "reply_code") is JsonData code && code.IsInt) player.replyCode = (int)code;
                if (Get(p, "retake") is JsonData retake && retake.IsBoolean) player.retake = (bool)retake;
                if (Get(p, "completed") is JsonData done && done.IsBoolean) player.completed = (bool)done;
                if (player.key != null) players[player.key] = player;
            }
    }

    public void Start(int port)
    {
        listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        var l = listener;
        new Thread(() => AcceptLoop(l)) { IsBackground = true, Name = "MetricsServer" }.Start();
    }

    public void Stop()
    {
        var l = listener;
        listener = null;
        if (l == null) return;
        try { l.Stop(); l.Close(); } catch (ObjectDisposedException) { }
    }

    void AcceptLoop(HttpListener l)
    {
        while (l.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = l.GetContext(); }
            catch (Exception) { return; } // stopped
            new Thread(() => Serve(ctx)) { IsBackground = true }.Start();
        }
    }

    void Serve(HttpListenerContext ctx)
    {
        int status; JsonData reply;
        string method = ctx.Request.HttpMethod, path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
        try
        {
            string body;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            lock (gate) status = Handle(method, path, body, out reply);
        }
        catch (Exception e)
        {
            status = 500; reply = Code(1500);
            Log?.WriteLine("error: " + e.Message);
        }
        Log?.WriteLine(method + " " + ctx.Request.Url.AbsolutePath + " " + status + " " + reply["api_code"]);
        try
        {
            var bytes = Encoding.UTF8.GetBytes(reply.ToJson());
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
        catch (Exception) { } // client gone
    }

    delegate int Handler(JsonData req, out JsonData reply);

    int Handle(string method, string path, string body, out JsonData reply)
    {
        if (method == "GET" && path == "/api/ping") { reply = Code(1000); return 200; }
        // An unknown path answers 404 before the body is parsed; a known one needs a JSON object.
        Handler handler;
        switch (method == "POST" ? path : null)
        {
            case "/api/validate_session": handler = Validate; break;
            case "/api/sessions": handler = Upload; break;
            case "/api/aptitude/start": case "/api/aptitude/resume": case "/api/aptitude/answers":
                handler = (JsonData r, out JsonData o) => AptitudeRequest(path.Substring("/api/aptitude/".Length), r, out o); break;
            default: reply = Code(1404); return 404;
        }
        JsonData req;
        try { req = JsonMapper.ToObject(body); } catch (Exception) { req = null; }
        if (req == null || !req.IsObject) { reply = Code(1400); return 400; }
        return handler(req, out reply);
    }

    int Validate(JsonData req, out JsonData reply)
    {
        if (minVersion != null && CompareVersions(Str(req, "version"), minVersion) < 0)
        {
            reply = Code(1021);
            if (appDownloadUrl != null) reply["app_download_url"] = appDownloadUrl;
            return 426;
        }
        string key = Str(req, "player_key");
        if (key == null || !players.TryGetValue(key, out var player)
            || (!string.IsNullOrEmpty(player.pin) && Str(req, "hash") != player.pin)) { reply = Code(1011); return 404; }
        if (player.replyCode != null) { reply = Code(player.replyCode.Value); return 200; }
        string sessionKey = Str(req, "session_key");
        var last = player.sessions.LastOrDefault(s => s.Active || s.key == sessionKey);
        if (last != null && !last.AllCompleted) { reply = SessionReply(1015, last); return 200; }
        if ((last != null || player.completed) && !player.retake) { reply = Code(1016); return 409; }
        var session = new Session();
        do session.key = RandomHex(16); while (sessions.ContainsKey(session.key));
        foreach (var l in levelTemplate) session.levels.Add(new Level { id = l.id, type = l.type });
        sessions[session.key] = session;
        player.sessions.Add(session);
        reply = SessionReply(1014, session);
        return 200;
    }

    JsonData SessionReply(int code, Session s)
    {
        var reply = Code(code);
        reply["session_key"] = s.key;
        reply["server_time"] = DateTime.UtcNow.ToString("o");
        var levels = NewArray();
        foreach (var l in s.levels)
        {
            var o = new JsonData();
            o["id"] = l.id; o["type"] = l.type; o["completed"] = l.completed; o["in_progress"] = l.inProgress;
            levels.Add(o);
        }
        reply["levels"] = levels;
        if (supportEmail != null) reply["support_email"] = supportEmail;
        if (surveyUrl != null) reply["survey_url"] = surveyUrl;
        return reply;
    }

    int Upload(JsonData req, out JsonData reply)
    {
        string key = Str(req, "session_key");
        if (key == null || !sessions.TryGetValue(key, out var session)) { reply = Code(1012); return 404; }
        if (Get(req, "events") is JsonData events && events.IsArray)
            foreach (JsonData e in events)
            {
                string name = Str(e, "name");
                var args = Get(e, "args");
                if ((name != "start" && name != "end") || args == null || !args.IsArray || args.Count == 0 || args[0] == null) continue;
                var level = session.levels.FirstOrDefault(l => l.id == args[0].ToString());
                if (level == null) continue;
                if (name == "end") { level.completed = true; level.inProgress = false; }
                else if (!level.completed) level.inProgress = true;
            }
        reply = Code(1000);
        return 200;
    }

    int AptitudeRequest(string action, JsonData req, out JsonData reply)
    {
        string key = Str(req, "session_key");
        if (key == null || !sessions.TryGetValue(key, out var session)) { reply = Code(1012); return 404; }
        string levelId = Str(req, "level_id") ?? "";
        if (!session.aptitude.TryGetValue(levelId, out var apt)) session.aptitude[levelId] = apt = new Aptitude();
        var ids = Enumerable.Range(1, ItemsPerLevel);
        List<int> items;
        if (action == "start")
            items = ids.Where(i => !apt.answers.ContainsKey(i)).Take(ItemsPerReply).ToList();
        else if (action == "answers")
        {
            var answers = Get(req, "answers");
            if (answers != null && answers.IsObject)
                foreach (var k in answers.Keys)
                    if (int.TryParse(k, out int id) && id >= 1 && id <= ItemsPerLevel)
                        apt.answers[id] = Str(answers, k) ?? "";
            items = ids.Where(i => !apt.sent.Contains(i)).Take(ItemsPerReply).ToList();
        }
        else
        {
            items = ids.Where(i => apt.sent.Contains(i) && !apt.answers.ContainsKey(i)).ToList();
            items.AddRange(ids.Where(i => !apt.sent.Contains(i)).Take(Math.Max(0, ItemsPerReply - items.Count)));
        }
        var list = NewArray();
        foreach (int id in items)
        {
            apt.sent.Add(id);
            var item = new JsonData();
            item["id"] = id;
            item["data"] = ItemData(levelId, id);
            list.Add(item);
        }
        reply = Code(1000);
        reply["items"] = list;
        return 200;
    }

    // An arithmetic sequence of 6 values with one missing, all taken from a hash of level and item id.
    static JsonData ItemData(string levelId, int itemId)
    {
        uint h = 2166136261;
        foreach (byte b in Encoding.UTF8.GetBytes(levelId + "/" + itemId)) h = (h ^ b) * 16777619;
        h ^= h >> 15; h *= 0x2c1b3c6d; h ^= h >> 12;
        int start = 1 + (int)(h % 20), step = 1 + (int)((h >> 8) % 9), missing = (int)((h >> 16) % 6);
        var values = NewArray();
        for (int i = 0; i < 6; i++) values.Add(start + i * step);
        var data = new JsonData();
        data["values"] = values;
        data["missing_index"] = missing;
        return data;
    }

    public static int CompareVersions(string a, string b)
    {
        int[] pa = Parts(a), pb = Parts(b);
        for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
        {
            int x = i < pa.Length ? pa[i] : 0, y = i < pb.Length ? pb[i] : 0;
            if (x != y) return x.CompareTo(y);
        }
        return 0;
    }

    static int[] Parts(string v) => (v ?? "").Split('.').Select(p =>
        int.TryParse(new string(p.Trim().TakeWhile(char.IsDigit).ToArray()), out int n) ? n : 0).ToArray();

    string RandomHex(int length) => new string(Enumerable.Range(0, length).Select(_ => "0123456789abcdef"[random.Next(16)]).ToArray());

    static JsonData Get(JsonData o, string key) => o != null && o.IsObject && o.ContainsKey(key) ? o[key] : null;
    static string Str(JsonData o, string key) => Get(o, key) is JsonData v ? (v.IsString ? (string)v : v.ToString()) : null;

    static JsonData Code(int code) { var d = new JsonData(); d["api_code"] = code; return d; }
    static JsonData NewArray() { var d = new JsonData(); d.SetJsonType(JsonType.Array); return d; }

    public static int Main(string[] args)
    {
        string port = null, playersFile = null, minVersion = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
            switch (args[i])
            {
                case "--port": port = args[i + 1]; break;
                case "--players": playersFile = args[i + 1]; break;
                case "--min-version": minVersion = args[i + 1]; break;
                default: port = null; i = args.Length; break;
            }
        if (args.Length % 2 != 0 || !int.TryParse(port, out int p) || playersFile == null)
        {
            Console.Error.WriteLine("usage: MetricsServer --port N --players FILE [--min-version 1.30.0]");
            return 2;
        }
        var server = new MetricsServer(playersFile, minVersion);
        server.Start(p);
        Console.WriteLine("listening on http://127.0.0.1:" + p + "/");
        Console.Out.Flush();
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
