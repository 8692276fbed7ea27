using System;
using System.Collections.Generic;
using System.IO;

namespace GameCommon {
/// <summary>
/// Reads an INI file: "[section]" lines, "key = value" lines, ';' or '#' comment lines. A missing
/// file reads as empty. Names are not case-sensitive.
/// </summary>
public class IniConfig {
    readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public IniConfig(string path) {
        if (!File.Exists(path)) return;
        string section = "";
        foreach (var raw in File.ReadAllLines(path)) {
            var line = raw.Trim();
            if (line.Length == 0 || line[0] == ';' || line[0] == '#') continue;
            if (line[0] == '[' && line.EndsWith("]")) {
                section = line.Substring(1, line.Length - 2).Trim();
                continue;
            }
            int eq = line.IndexOf('=');
            if (eq > 0) {
                values[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }
    }

    /// <summary>The value, or null when the file, section or key is absent.</summary>
    public string GetString(string section, string key) {
        string value;
        return values.TryGetValue(section + "\n" + key, out value) ? value : null;
    }
}
}
