using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace GameCommon {
/// <summary>Minimum device specification; 0 leaves a limit unset.</summary>
[Serializable]
public class DeviceRequirements {
    public int minScreenWidth;
    public int minScreenHeight;
    public float minSysRamGb;
    public float minCpuSpeedGhz;
    /// <summary>OS version as AABBCC, e.g. 6.1 is 060100.</summary>
    public int minOsVerAaBbCc;

    /// <summary>
    /// Checks this device against every set limit. An unknown CPU speed (0) or an OS version
    /// that cannot be read passes.
    /// </summary>
    public bool IsMet() {
        if (minScreenWidth > 0 && Screen.width < minScreenWidth) return false;
        if (minScreenHeight > 0 && Screen.height < minScreenHeight) return false;
        if (minSysRamGb > 0 && SystemInfo.systemMemorySize / 1024f < minSysRamGb) return false;
        if (minCpuSpeedGhz > 0 && SystemInfo.processorFrequency > 0
            && SystemInfo.processorFrequency / 1000f < minCpuSpeedGhz) return false;
        if (minOsVerAaBbCc > 0) {
            int? version = ParseOsVersion(SystemInfo.operatingSystem);
            if (version.HasValue && version.Value < minOsVerAaBbCc) return false;
        }
        return true;
    }

    /// <summary>First dotted number (else first number) in text as AABBCC, parts capped at 99.</summary>
    public static int? ParseOsVersion(string text) {
        if (string.IsNullOrEmpty(text)) return null;
        var match = Regex.Match(text, @"\d+(\.\d+)+");
        if (!match.Success) match = Regex.Match(text, @"\d+");
        if (!match.Success) return null;
        var parts = match.Value.Split('.');
        int result = 0;
        for (int i = 0; i < 3; i++) {
            int part = 0;
            if (i < parts.Length && !int.TryParse(parts[i], out part)) part = 99;
            result = result * 100 + Math.Min(part, 99);
        }
        return result;
    }
}
}
