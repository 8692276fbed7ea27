using System;

namespace GameCommon {
/// <summary>A string key and value, editable as one entry in a list.</summary>
[Serializable]
public class StringStringInspectorPair {
    public string key;
    public string value;

    public StringStringInspectorPair() {}

    public StringStringInspectorPair(string key, string value) {
        this.key = key;
        this.value = value;
    }
}
}
