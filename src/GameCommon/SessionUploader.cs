using System;
using System.Collections;
using System.IO;
using System.Linq;
using GameMetricsApi;

namespace GameCommon {
/// <summary>
/// Saves an API's current session into a data folder and uploads the saved sessions there,
/// oldest first, deleting each one the server accepts. Only files named session_*.json are
/// touched, so other files in the folder are safe.
/// </summary>
public class SessionUploader {
    public enum Result { Success, NoSessions, ConnectivityError, ServerError }

    const string SESSION_FILE_PATTERN = "session_*.json";

    /// <summary>Null until an upload finished; true when everything saved was sent.</summary>
    public bool? uploadSuccessful;
    public Result uploadResult;
    /// <summary>The reply that stopped the last upload (null after a success).</summary>
    public INetworkResponse lastFailureResponse;

    readonly IAPI api;
    readonly string dataDirectory;
    readonly Action onConnectivityError;

    /// <param name="progressCallback">Meant for upload progress reports; not used.</param>
    public SessionUploader(IAPI api, string dataDirectory, object progressCallback, Action onConnectivityError) {
        this.api = api;
        this.dataDirectory = dataDirectory;
        this.onConnectivityError = onConnectivityError;
    }

    public IEnumerator UploadSession() {
        api.SaveSession(dataDirectory);
        IEnumerator en = UploadSavedSessions();
        while (en.MoveNext())
            yield return en.Current;
    }

    public IEnumerator UploadSavedSessions() {
        uploadSuccessful = null;
        lastFailureResponse = null;
        string[] files = SavedSessionFiles();
        foreach (string file in files) {
            INetworkResponse response = api.UploadSession(File.ReadAllText(file));
            while (!response.isFinished)
                yield return null;
            if (response.ok) {
                File.Delete(file);
                continue;
            }
            lastFailureResponse = response;
            uploadSuccessful = false;
            if (response.httpStatusCode <= 0) {
                uploadResult = Result.ConnectivityError;
                if (onConnectivityError != null)
                    onConnectivityError();
            } else {
                uploadResult = Result.ServerError;
            }
            yield break;
        }
        uploadResult = files.Length == 0 ? Result.NoSessions : Result.Success;
        uploadSuccessful = true;
    }

    public int CountSavedSessions() {
        return SavedSessionFiles().Length;
    }

    string[] SavedSessionFiles() {
        if (string.IsNullOrEmpty(dataDirectory) || !Directory.Exists(dataDirectory))
            return new string[0];
        // The names hold their save time, so name order is age order.
        return Directory.GetFiles(dataDirectory, SESSION_FILE_PATTERN)
            .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal)
            .ToArray();
    }
}
}
