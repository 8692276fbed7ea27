using System;
using System.Collections;
using LitJson;

namespace GameCommon {
/// <summary>JSON data had the wrong shape.</summary>
public class JsonContentException : Exception {
    public JsonContentException(string message) : base(message) {}
}

/// <summary>
/// Shape checks on LitJson data: the Expect* ones throw JsonContentException on a mismatch, the
/// Get* ones give null (or false) instead.
/// </summary>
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

    /// <summary>The property's value; null when data is not an object or has no such property.</summary>
    public static JsonData GetProperty(JsonData data, string name) {
        return data != null && data.IsObject && data.ContainsKey(name) ? data[name] : null;
    }

    /// <summary>The property's string; null when it is absent or not a string.</summary>
    public static string GetStringProperty(JsonData data, string name) {
        JsonData value = GetProperty(data, name);
        return value != null && value.IsString ? (string)value : null;
    }

    /// <summary>The property's bool; false when it is absent or not a bool.</summary>
    public static bool GetBoolProperty(JsonData data, string name) {
        JsonData value = GetProperty(data, name);
        return value != null && value.IsBoolean && (bool)value;
    }

    /// <summary>The property's int; null when it is absent or not an int.</summary>
    public static int? GetIntProperty(JsonData data, string name) {
        JsonData value = GetProperty(data, name);
        return value != null && value.IsInt ? (int)value : (int?)null;
    }
}
}
