/*
 * Repeats an aptitude request as a Unity coroutine until the server answers with a 2xx status and
 * well-formed items. Each attempt sends, polls once a frame until it is finished, and turns the
 * reply into an AptitudeResponse. That response goes to the game's coroutine, which runs to its
 * end before the loop either stops on success or waits and sends again. Server errors are retried
 * as well as connectivity failures. FormatErrorCode and FormatAndLogError build the short codes
 * and the one-line logs the game shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GameCommon;
using LitJson;
using UnityEngine;

namespace GameMetricsApi {
/// <summary>
/// Coroutines that send an aptitude request, hand every response to the game's coroutine and
/// try again until one succeeds; and the error code / log formatting the game shows.
/// </summary>
public static class MetricsApiUtils {
    /// <summary>
    /// The wait comes after the game's coroutine for the failed response has finished.
    /// </summary>
    const float RETRY_WAIT_SECONDS = 1f;

    public static IEnumerator StartAptitudeLevel(IAPI api, string levelId,
            Func<AptitudeResponse, IEnumerator> onResponse, Action onConnectivityProblem) {
        // The action becomes the last path segment, as in "api/aptitude/start".
        return RequestUntilSuccess(() => api.AptitudeRequest("start", levelId), onResponse, onConnectivityProblem);
    }

    public static IEnumerator ResumeAptitudeLevel(IAPI api, string levelId,
            Func<AptitudeResponse, IEnumerator> onResponse, Action onConnectivityProblem) {
        return RequestUntilSuccess(() => api.AptitudeRequest("resume", levelId), onResponse, onConnectivityProblem);
    }

    public static IEnumerator SubmitAptitudeItemAnswers(IAPI api, string levelId, IDictionary<int, string> answers,
            Func<AptitudeResponse, IEnumerator> onResponse, Action onConnectivityProblem) {
        // A copy, so answers added while the request is out are not counted as sent.
        var sent = new Dictionary<int, string>(answers);
        // Every retry resends this same copy.
        return RequestUntilSuccess(() => api.AptitudeRequest("answers", levelId, sent), onResponse, onConnectivityProblem);
    }

    static IEnumerator RequestUntilSuccess(Func<INetworkResponse> send,
            Func<AptitudeResponse, IEnumerator> onResponse, Action onConnectivityProblem) {
        while (true) {
            // Calling send on each pass makes each retry a new request.
            INetworkResponse reply = send();
            while (!reply.isFinished)
                yield return null;
            AptitudeResponse response = ToAptitudeResponse(reply);
            if (response.type == AptitudeResponse.Type.ConnectivityError) {
                if (onConnectivityProblem != null)
                    onConnectivityProblem();
            } else if (response.type == AptitudeResponse.Type.CriticalServerError) {
                // Logged on every failed attempt, so a lasting server error logs about once per
                // second plus the game coroutine's time.
                FormatAndLogError("Aptitude request failed", new Dictionary<string, INetworkResponse> { { "Apt", reply } });
            }
            if (onResponse != null) {
                // The game's coroutine runs inline, with its yields passed through; it sees
                // failures as well as the success.
                IEnumerator en = onResponse(response);
                while (en.MoveNext())
                    yield return en.Current;
            }
            if (response.type == AptitudeResponse.Type.Success)
                yield break;
            // WaitForSeconds counts scaled time, so a time scale of 0 holds the retry.
            yield return new WaitForSeconds(RETRY_WAIT_SECONDS);
        }
    }

    static AptitudeResponse ToAptitudeResponse(INetworkResponse reply) {
        var response = new AptitudeResponse { apiCode = reply.GetApiCode(), httpStatus = reply.httpStatusCode };
        // Status 0 or less means no reply; any other non-2xx status, such as 503, is a server
        // error, with apiCode still read from the body.
        if (reply.httpStatusCode <= 0) {
            response.type = AptitudeResponse.Type.ConnectivityError;
        } else if (!reply.ok) {
            response.type = AptitudeResponse.Type.CriticalServerError;
        } else {
            AptitudeResponse.Item[] items = ParseItems(reply.serverResponse);
            response.type = items != null ? AptitudeResponse.Type.Success : AptitudeResponse.Type.CriticalServerError;
            // On a malformed reply items stays the empty array.
            response.items = items ?? response.items;
        }
        return response;
    }

    // Null when the items are malformed.
    static AptitudeResponse.Item[] ParseItems(JsonData body) {
        JsonData list = JsonUtils.GetProperty(body, "items");
        // A reply without "items" is a success with no items, whereas a non-array, or any entry
        // without an int id, rejects the whole reply.
        if (list == null)
            return new AptitudeResponse.Item[0];
        if (!list.IsArray)
            return null;
        var items = new AptitudeResponse.Item[list.Count];
        for (int i = 0; i < list.Count; i++) {
            JsonData entry = list[i];
            int? id = JsonUtils.GetIntProperty(entry, "id");
            if (id == null)
                return null;
            // data may be null when an entry has none.
            items[i] = new AptitudeResponse.Item { id = id.Value, data = JsonUtils.GetProperty(entry, "data") };
        }
        return items;
    }

    /// <summary>"A{api code}" when the reply has one, else "H{http status}".</summary>
    public static string FormatErrorCode(INetworkResponse response) {
        if (response == null)
            return "H0";
        int? apiCode = response.GetApiCode();
        // For example, a 400 reply with body {"api_code": 12} gives "A12", and a reply with no api
        // code and status 0 gives "H0".
        return apiCode.HasValue ? "A" + apiCode.Value : "H" + response.httpStatusCode;
    }

    /// <summary>Logs one error line: the message, then each named response's status and body.</summary>
    public static void FormatAndLogError(string message, Dictionary<string, INetworkResponse> responses) {
        // For example: "Aptitude request failed | Apt: status 500, body {}".
        var line = new StringBuilder(message);
        if (responses != null) {
            foreach (var kv in responses) {
                line.Append(" | ").Append(kv.Key).Append(": ");
                if (kv.Value == null)
                    line.Append("no request");
                else
                    line.Append("status ").Append(kv.Value.httpStatusCode).Append(", body ")
                        .Append(kv.Value.serverResponse.ToJson());
            }
        }
        Debug.LogError(line.ToString());
    }
}
}
