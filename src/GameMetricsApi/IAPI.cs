using System;
using System.Collections.Generic;

namespace GameMetricsApi {
/// <summary>
/// A metrics server client: validates players, records the current session's events and
/// uploads saved sessions. Requests are sent at once and finish later (poll isFinished).
/// </summary>
public interface IAPI {
    bool gameStarted { get; }
    string sessionKey { get; }
    INetworkResponse ValidateSession(string playerKey, string sessionKey, string hash, int[] preferences = null);
    /// <summary>Starts a new current session; completionCode is the session key.</summary>
    void CreateSession(string playerId = null, string completionCode = null, string hash = null,
                       Dictionary<string, string> deviceInfo = null, DateTime? startTime = null);
    void Log(string eventName, params object[] args);
    int GenerateRequestId();
    void AddSessionMeta(Dictionary<string, string> meta);
    void SetRoutingPrefix(string prefix);
    INetworkResponse Ping();
    /// <summary>Writes the current session to a new file in directory and clears its events;
    /// returns the path, or null before CreateSession.</summary>
    string SaveSession(string directory);
    INetworkResponse UploadSession(string sessionJson);
    INetworkResponse AptitudeRequest(string action, string levelId, IDictionary<int, string> answers = null);
}
}
