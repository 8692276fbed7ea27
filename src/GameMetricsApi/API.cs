/*
 * Client for the metrics server: the constructor builds an HttpClient only when given a valid base
 * url, and Send runs each request on the thread pool and fills a NetworkResponse that callers
 * poll. The current session lives in session, events, meta and the start-time fields, which Log,
 * CreateSession, SaveSession and AddSessionMeta share under the sync lock. CreateSession must come
 * before SaveSession for a file to be written, and it discards any events logged before it. Events
 * logged before any session still get wall-clock times.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GameCommon;
using LitJson;

namespace GameMetricsApi {
/// <summary>
/// The metrics server client. Requests run on the thread pool; without a base url every
/// request finishes at once with status 0.
/// </summary>
public class API : IAPI {
    readonly string gameId;
    readonly string version;
    readonly HttpClient client;
    /// <summary>
    /// Guards session, events, meta, currentSessionKey, startUtc and sinceStart; routingPrefix is
    /// volatile instead, since Send reads it without the lock.
    /// </summary>
    readonly object sync = new object();
    readonly Dictionary<string, string> meta = new Dictionary<string, string>();
    volatile string routingPrefix;
    // The current session without its meta and events; null until CreateSession.
    JsonData session;
    JsonData events = NewJson(JsonType.Array);
    string currentSessionKey;
    // Event times count from the session's start time, which may be the server's.
    DateTime startUtc;
    /// <summary>
    /// Event times are startUtc plus this stopwatch's elapsed time, so a change to the device clock
    /// during a session does not move them.
    /// </summary>
    Stopwatch sinceStart;

    public API(string gameId, string version, string baseUrl, ProxyInfo proxy) {
        this.gameId = gameId;
        this.version = version;
        // A null client makes Send finish every request at once with status 0.
        if (string.IsNullOrEmpty(baseUrl))
            return;
        Uri baseUri;
        if (!Uri.TryCreate(baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/", UriKind.Absolute, out baseUri)) {
            UnityEngine.Debug.LogError("Invalid metrics server url: " + baseUrl);
            return;
        }
        var handler = new HttpClientHandler();
        if (proxy != null && !string.IsNullOrEmpty(proxy.url)) {
            try {
                var webProxy = new WebProxy(proxy.url);
                if (!string.IsNullOrEmpty(proxy.username))
                    webProxy.Credentials = new NetworkCredential(proxy.username, proxy.password ?? string.Empty);
                handler.Proxy = webProxy;
                handler.UseProxy = true;
            } catch (UriFormatException) {
                UnityEngine.Debug.LogError("Invalid proxy url: " + proxy.url);
            }
        }
        // A request that times out lands in Send's catch and finishes with status 0.
        client = new HttpClient(handler) { BaseAddress = baseUri, Timeout = TimeSpan.FromSeconds(30) };
    }

    public bool gameStarted { get { lock (sync) return session != null; } }
    public string sessionKey { get { lock (sync) return currentSessionKey; } }

    public INetworkResponse ValidateSession(string playerKey, string sessionKey, string hash, int[] preferences = null) {
        JsonData body = Body(playerKey, sessionKey, hash);
        body["preferences"] = NewJson(JsonType.Array);
        // A null preferences argument still sends an empty array.
        foreach (int p in preferences ?? new int[0])
            body["preferences"].Add(p);
        return Send(HttpMethod.Post, "api/validate_session", body.ToJson());
    }

    public void CreateSession(string playerId = null, string completionCode = null, string hash = null,
                              Dictionary<string, string> deviceInfo = null, DateTime? startTime = null) {
        JsonData s = Body(playerId, completionCode, hash);
        var device = NewJson(JsonType.Object);
        if (deviceInfo != null)
            foreach (var kv in deviceInfo)
                device[kv.Key] = kv.Value;
        s["device_info"] = device;
        var start = DateTime.UtcNow;
        // An Unspecified time is taken as already UTC, and a Local one is converted.
        if (startTime.HasValue)
            start = startTime.Value.Kind == DateTimeKind.Unspecified
                ? DateTime.SpecifyKind(startTime.Value, DateTimeKind.Utc)
                : startTime.Value.ToUniversalTime();
        s["start_time"] = FormatTime(start);
        // All session fields are swapped together so Log never pairs the new start time with the
        // old event list.
        lock (sync) {
            session = s;
            currentSessionKey = completionCode;
            startUtc = start;
            sinceStart = Stopwatch.StartNew();
            events = NewJson(JsonType.Array);
        }
    }

    public void Log(string eventName, params object[] args) {
        var e = new JsonData();
        e["name"] = eventName;
        var list = NewJson(JsonType.Array);
        // Log("x", null) passes a null array, which becomes a one-element list holding null;
        // Log("x") gives an empty list.
        foreach (object arg in args ?? new object[] { null })
            list.Add(ToJsonValue(arg));
        lock (sync) {
            e["time"] = FormatTime(session != null ? startUtc + sinceStart.Elapsed : DateTime.UtcNow);
            e["args"] = list;
            events.Add(e);
        }
    }

    /// <summary>
    /// The result is always between 1 and int.MaxValue - 1, never 0 or negative.
    /// </summary>
    public int GenerateRequestId() {
        return Random.Shared.Next(1, int.MaxValue);
    }

    public void AddSessionMeta(Dictionary<string, string> meta) {
        if (meta == null)
            return;
        // Later values overwrite earlier ones for the same key; neither CreateSession nor
        // SaveSession clears meta, so it goes into every saved session.
        lock (sync)
            foreach (var kv in meta)
                this.meta[kv.Key] = kv.Value;
    }

    public void SetRoutingPrefix(string prefix) {
        routingPrefix = prefix;
    }

    public INetworkResponse Ping() {
        return Send(HttpMethod.Get, "api/ping", null);
    }

    public string SaveSession(string directory) {
        lock (sync) {
            if (session == null)
                return null;
            var m = NewJson(JsonType.Object);
            foreach (var kv in meta)
                m[kv.Key] = kv.Value;
            // The meta and events are attached to the session object only when it is written, so
            // each file holds just the events since the previous save.
            session["meta"] = m;
            session["events"] = events;
            Directory.CreateDirectory(directory);
            // Names sort oldest first; a suffix keeps them unique.
            string stem = Path.Combine(directory, "session_" + DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmssfffffff", CultureInfo.InvariantCulture));
            string path = stem + ".json";
            // If the stem's file exists, "_1", "_2" and so on are tried in turn until one is free.
            for (int i = 1; File.Exists(path); i++)
                path = stem + "_" + i + ".json";
            // Written under another name first, so a half-written file is never uploaded.
            string temp = Path.ChangeExtension(path, ".tmp");
            // UTF-8 without a byte order mark.
            File.WriteAllText(temp, session.ToJson(), new UTF8Encoding(false));
            File.Move(temp, path);
            // Reached only after the move succeeds, so if writing throws the events stay for the
            // next save.
            events = NewJson(JsonType.Array);
            return path;
        }
    }

    public INetworkResponse UploadSession(string sessionJson) {
        return Send(HttpMethod.Post, "api/sessions", sessionJson);
    }

    public INetworkResponse AptitudeRequest(string action, string levelId, IDictionary<int, string> answers = null) {
        var body = new JsonData();
        // Null before CreateSession.
        body["session_key"] = sessionKey;
        body["level_id"] = levelId;
        var a = NewJson(JsonType.Object);
        if (answers != null)
            foreach (var kv in answers)
                a[kv.Key.ToString(CultureInfo.InvariantCulture)] = kv.Value;
        body["answers"] = a;
        return Send(HttpMethod.Post, "api/aptitude/" + action, body.ToJson());
    }

    INetworkResponse Send(HttpMethod method, string path, string json) {
        var response = new NetworkResponse();
        if (client == null) {
            response.Finish(0, null);
            return response;
        }
        var request = new HttpRequestMessage(method, path);
        // Read once, so the header matches one prefix even if SetRoutingPrefix runs meanwhile.
        string prefix = routingPrefix;
        if (prefix != null)
            request.Headers.TryAddWithoutValidation("X-Routing-Prefix", prefix);
        if (json != null)
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");
        // The caller gets the response at once and polls isFinished; nothing awaits this task.
        Task.Run(async () => {
            int status = 0;
            string text = null;
            try {
                // An HTTP error status still counts as a reply with its status and body; only a
                // thrown failure (network, timeout, reading the body) gives status 0 and no text.
                using (var reply = await client.SendAsync(request).ConfigureAwait(false)) {
                    text = await reply.Content.ReadAsStringAsync().ConfigureAwait(false);
                    status = (int)reply.StatusCode;
                }
            } catch (Exception) {
                status = 0; // no reply
            }
            request.Dispose();
            response.Finish(status, text);
        });
        return response;
    }

    JsonData Body(string playerKey, string sessionKey, string hash) {
        var body = new JsonData();
        body["game_id"] = gameId;
        body["version"] = version;
        body["player_key"] = playerKey;
        body["session_key"] = sessionKey;
        body["hash"] = hash;
        return body;
    }

    static string FormatTime(DateTime utc) {
        return utc.ToString("o", CultureInfo.InvariantCulture);
    }

    static JsonData ToJsonValue(object value) {
        // These types have matching JsonData constructors; null becomes a JSON null.
        if (value == null || value is string || value is bool || value is int || value is long || value is double)
            return value == null ? null : new JsonData(value);
        // Smaller integer types and uint are widened to long, which holds all of their values.
        if (value is byte || value is sbyte || value is short || value is ushort || value is uint)
            return new JsonData(Convert.ToInt64(value));
        // Any other value, an enum or ulong for example, is stored as its invariant text.
        string text = Convert.ToString(value, CultureInfo.InvariantCulture);
        // float and decimal through their shortest text, so 2.5f stays 2.5 and 0.1f 0.1
        return value is float || value is decimal
            ? new JsonData(double.Parse(text, CultureInfo.InvariantCulture)) : new JsonData(text);
    }

    /// <summary>
    /// The type is set before anything is added, so an empty array or object is still written as []
    /// or {}.
    /// </summary>
    internal static JsonData NewJson(JsonType type) {
        var d = new JsonData();
        d.SetJsonType(type);
        return d;
    }
}

/// <summary>
/// Written once, by the pool thread in Finish, and read by the game thread.
/// </summary>
class NetworkResponse : INetworkResponse {
    volatile bool finished;
    int status;
    /// <summary>
    /// Starts as an empty object so serverResponse is never null.
    /// </summary>
    JsonData body = API.NewJson(JsonType.Object);

    public bool isFinished { get { return finished; } }
    public bool ok { get { return finished && status >= 200 && status < 300; } }
    public JsonData serverResponse { get { return body; } }
    public int httpStatusCode { get { return status; } }

    public int? GetApiCode() {
        return JsonUtils.GetIntProperty(body, "api_code");
    }

    internal void Finish(int status, string text) {
        this.status = status;
        if (!string.IsNullOrWhiteSpace(text)) {
            try {
                JsonData parsed = JsonMapper.ToObject(text);
                // JSON that is not an object, or text that fails to parse, leaves the empty object
                // while the status is still kept.
                if (parsed != null && parsed.IsObject)
                    body = parsed;
            } catch (Exception) {
            }
        }
        // Set last: the volatile write means a reader that sees isFinished true also sees the
        // status and body.
        finished = true;
    }
}
}
