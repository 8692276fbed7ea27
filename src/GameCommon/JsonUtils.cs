using System;
using System.Collections;
using LitJson;

namespace GameCommon {
/// <summary>JSON data had the wrong shape.</summary>
public class JsonContentException : Exception {
    public JsonContentException(string message) : base(message) {}
}

/// <summary>Shape checks on LitJson data, throwing JsonContentException on a mismatch.</summary>
public static class JsonUtils {

    public static IDictionary ExpectDictionary(JsonData data) {
        if (data == null || !data.IsObject) {
            throw new JsonContentException("Expected a JSON object");
        }
        return data;
    }

    public static string ExpectString(JsonData data) {
        if (data == null || !data.IsString) {
            throw new JsonContentException("Expected a JSON string");
        }
        return (string)data;
    }

    static JsonData ExpectProperty(JsonData data, string name) {
        var dict = ExpectDictionary(data);
        if (!dict.Contains(name)) {
            throw new JsonContentException("Missing JSON property " + name);
        }
        return data[name];
    }

    public static string ExpectStringProperty(JsonData data, string name) {
        return ExpectString(ExpectProperty(data, name));
    }

    /// <summary>The property's object; enumerates as DictionaryEntry (string key, JsonData value).</summary>
    public static IDictionary ExpectDictionaryProperty(JsonData data, string name) {
        return ExpectDictionary(ExpectProperty(data, name));
    }
}
}
