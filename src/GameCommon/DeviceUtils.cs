/*
 * Wraps Unity's platform and system queries: a data folder created on demand, the running platform
 * reduced to five names, and a string map of device details.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GameCommon {
public static class DeviceUtils {

    public enum Platform { Android, IOs, Linux, Windows, OsX }

    /// <summary>Application.persistentDataPath, or a folder in it; made if missing.</summary>
    public static string GetDataDirectory(string sub = null) {
        string path = Application.persistentDataPath;
        if (!string.IsNullOrEmpty(sub)) {
            path = Path.Combine(path, sub);
        }
        // CreateDirectory does nothing when the folder already exists, so this is fine to call
        // every time.
        Directory.CreateDirectory(path);
        return path;
    }

    public static Platform GetPlatform() {
        switch (Application.platform) {
            case RuntimePlatform.Android: return Platform.Android;
            case RuntimePlatform.IPhonePlayer: return Platform.IOs;
            // Editor platforms count as their desktop players, so the editor reports Windows or
            // OsX.
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor: return Platform.Windows;
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.OSXEditor: return Platform.OsX;
            // Any other runtime, Linux or not, lands here.
            default: return Platform.Linux;
        }
    }

    public static bool IsDesktopOS() {
        var platform = GetPlatform();
        // Because of the Linux fallback, everything except Android and iPhone counts as desktop.
        return platform != Platform.Android && platform != Platform.IOs;
    }

    public static Dictionary<string, string> GetDeviceInfo(string version) {
        return new Dictionary<string, string> {
            { "version", version },
            { "platform", GetPlatform().ToString() },
            { "os", SystemInfo.operatingSystem },
            { "model", SystemInfo.deviceModel },
            { "screen", Screen.width + "x" + Screen.height },
            { "memory", SystemInfo.systemMemorySize.ToString() },
        };
    }
}
}
