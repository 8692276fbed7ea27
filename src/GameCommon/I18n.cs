/*
 * Translates game text through a gettext catalog for the current locale and reworks the result for
 * right-to-left scripts, Thai fonts and a custom currency symbol. ChangeLocale sets the shared
 * catalog and culture that every lookup and FormatString reads; the static constructor sets
 * English first, so lookups work before Initialise. Initialise then hooks scene loading. On each
 * load a coroutine walks every component in the scene by reflection and replaces strings written
 * as _(text)context with their translations. Strings in a right-to-left culture have their markup
 * tags and format braces swapped for single placeholder characters, are shaped and reversed, then
 * get the tags back.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using NGettext;
using UnityEngine.SceneManagement;
using ArabicSupport;

namespace GameCommon
{
    public static class I18n
    {
        /// <summary>
        /// Has no members; it exists only so a GameObject can host the scene-scan coroutines,
        /// because a static class cannot start one.
        /// </summary>
        private class EmptyMonoBehaviour : MonoBehaviour {};

        /// <summary>
        /// Maps a locale name to the culture used for formatting when .NET is not given the locale
        /// name itself. The catalog is still loaded under the original name, so cy_GB loads its own
        /// messages but formats like en-GB.
        /// </summary>
        static readonly Dictionary<string, string> LOCALE_OVERRIDE = new Dictionary<string, string> {
            {"cy_GB", "en-GB"},
        };

        const string DEFAULT_LOCALE = "en_GB";

        public static string currentLocale { get; private set;}
        public static System.Globalization.CultureInfo cultureInfo { get; private set; }

        const string ANGLE_BRACKET_PLACEHOLDER = "♦";
        const string BRACE_PLACEHOLDER = "♧";

        const string ANGLE_BRACKET_REGEX = @"\<.*?\>";
        const string BRACE_REGEX = @"\{.*?\}";

        /// <summary>
        /// Group 1 is the message, group 2 an optional letters-only context, and trailing digits
        /// are matched but ignored. For example "_(Play)menu2" gives message "Play" and context
        /// "menu". Because .+ is greedy, "_(a)(b)" gives message "a)(b".
        /// </summary>
        static readonly Regex MEMBER_VALUE_REGEX = new Regex(@"^_\((.+)\)([a-zA-Z]*)([0-9]*)$",	RegexOptions.Singleline);
        /// <summary>
        /// Public instance members only, so private serialized fields of components are never
        /// scanned.
        /// </summary>
        static readonly BindingFlags MEMBER_BINDING_FLAGS = (BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);

        static I18n()
        {
            ChangeLocale(DEFAULT_LOCALE);
        }

        public static string FormatString(string format, bool ignoreRTL = false, params object[] args)
        {
            // With ignoreRTL the arguments are used as given, with no reversing or reordering.
            if (ignoreRTL) {
                return string.Format(cultureInfo, format, args);
            }
            return FormatString(format, args);
        }

        public static string FormatString(string format, params object[] args)
        {
            // The RTL branch changes the caller's args array in place: it reorders it and replaces
            // its items with reversed strings.
            if (cultureInfo.TextInfo.IsRightToLeft)
            {
                // For a format starting "{0:d2}", every argument must be boxed as an int, or the
                // cast throws. For example (5, 30) becomes [30, 5], then "30"→"03" and "05"→"50".
                // Because the arguments are now strings, which do not implement IFormattable, the
                // d2 specifier no longer applies to them.
                if (format.StartsWith("{0:d2}"))
                {
                    Array.Reverse(args);
                    for (int i = 0; i < args.Length; i++)
                    {
                        args[i] = Reverse(((int)(args [i])).ToString ("00"));
                    }

                    return string.Format(cultureInfo, format, args);
                }

                // Fractions such as "{0}/{1}" get their argument order swapped. For example (3,
                // 10) becomes [10, 3], and after each is reversed the result is "01/3".
                if (format.Contains("}/{"))
                {
                    Array.Reverse(args);
                }

                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] is float)
                    {
                        args[i] = Reverse(((float)args[i]).ToString("n2"));
                    }
                    else
                    {
                        int ignored;
                        string str = args[i].ToString ();
                        // An 8-character string that parses as hexadecimal is left as it is; every
                        // other non-float argument is character-reversed.
                        if (str.Length == 8 && int.TryParse(str, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out ignored))
                        {//Hahahaha! WTF FFS! Yep, translating strings that are meant for id's - don't! 
                        }
                        else
                        {
                            args[i] = Reverse(str);
                        }
                    }
                }
            }
            return string.Format(cultureInfo, format, args);
        }

        public static string customCurrencySymbol = null;
        static string defaultCurrencySymbol = "$";

        static Catalog catalog;
        static MonoBehaviour coroutineHolder;
        static string domain;

        /// <summary>
        /// Must run before any scene finishes loading, because scene handling starts coroutines on
        /// coroutineHolder, which is null until this method sets it. Leaving locale null or empty
        /// keeps whichever locale is already set.
        /// </summary>
        public static void Initialise (string domain, string locale = null)
        {
            I18n.domain = domain;
            if (!string.IsNullOrEmpty (locale))
            {
                ChangeLocale (locale);
            }

            var coroutineHolderObject = new GameObject ("I18nCoroutineHolder");
            coroutineHolder = coroutineHolderObject.AddComponent<EmptyMonoBehaviour> ();
            // Keeping the holder across scene loads stops a running scan from being killed when
            // the next scene replaces this one.
            GameObject.DontDestroyOnLoad (coroutineHolderObject);

            SceneManager.sceneLoaded += TranslateScenePropertiesIfRequired;

            // The scene already active when this is called raised no sceneLoaded event, so it is
            // scanned here by hand.
            TranslateScenePropertiesIfRequired (SceneManager.GetActiveScene (), LoadSceneMode.Single);

        }

        public static void ChangeLocale(string localeName)
        {
            System.Globalization.CultureInfo cultureInfo;
            if (LOCALE_OVERRIDE.ContainsKey(localeName))
            {
                cultureInfo = new System.Globalization.CultureInfo(LOCALE_OVERRIDE[localeName]);
            }
            else
            {
                cultureInfo = new System.Globalization.CultureInfo(WithHyphen(localeName));
            }

            // Compares the names with hyphens and underscores made equal, so "en-GB" also counts
            // as the default. The default gets an empty Catalog, whose lookups hand back the
            // source text.
            if (WithUnder(localeName) == WithUnder(DEFAULT_LOCALE))
            {
                catalog = new Catalog();
            }
            else
            {
                // The compiled .mo resource is loaded from the locale's folder under its given
                // name. If the resource is missing, moFile is null and reading its bytes throws.
                TextAsset moFile = Resources.Load<TextAsset>(
                    string.Format("i18n/{0}/LC_MESSAGES/skyrisecity.mo", localeName)
                );
                Stream stream = new MemoryStream(moFile.bytes);
                catalog = new Catalog(stream, cultureInfo);
                Resources.UnloadAsset(moFile);
                moFile = null;
            }
            // Both statics are set only after the catalog loaded, so a throw above leaves the
            // previous locale in place.
            currentLocale = localeName;
            I18n.cultureInfo = cultureInfo;
        }

        public static string _(string text, bool ignoreRTL = false)
        {                        
            return LanguageAdjust(catalog.GetString(text), ignoreRTL);
        }

        public static string _(string context, string text, bool ignoreRTL = false)
        {
            return LanguageAdjust(catalog.GetParticularString(context, text), ignoreRTL);
        }

        public static string _n(string singularText, string pluralText, long n, bool ignoreRTL = false)
        {
            return LanguageAdjust(catalog.GetPluralString(singularText, pluralText, n), ignoreRTL);
        }

        public static string _n(string context, string singularText, string pluralText, long n, bool ignoreRTL = false)
        {
            return LanguageAdjust(catalog.GetParticularPluralString(context, singularText, pluralText, n), ignoreRTL);
        }

        /// <summary>
        /// The _x overloads only mark text; they return source text untranslated. The plural forms
        /// pick pluralText only when n &gt; 1, so n = 0 gives the singular text.
        /// </summary>
        public static string _x(string text)
        {
            return text;
        }

        public static string _x(string text, string pluralText, long n)
        {
            return n > 1 ? pluralText : text;
        }

        public static string _x(string context, string text)
        {
            return text;
        }

        public static string _x(string context, string text, string pluralText, long n)
        {
            return n > 1 ? pluralText : text;
        }

        // ##################################
        // # Scene Maintenance and Handling #
        // ##################################

        /// <summary>
        /// Translate a string that may be marked for translation.
        /// 
        /// A value of the form _(text)context is translated as a marked value; any other value is looked up
        /// directly in the catalog.
        /// </summary>
        public static string TranslateMarkedString(string value)
        {
            // A marked value is translated with its context; anything else, including a value that
            // failed the pattern, is looked up as a plain msgid.
            string translatedValue = TranslateStringMemberValue(value);
            if (translatedValue != null)
            {
                return translatedValue;
            }
            return LanguageAdjust(catalog.GetString(value));
        }

        /// <summary>
        /// Called when a new scene is loaded.  Starts a coroutine that checks the scene and waits for it to be loaded.  When it is 
        /// loaded we scan all GameObjects contained for particular values that must be translated.
        /// </summary>
        static void TranslateScenePropertiesIfRequired(Scene scene, LoadSceneMode mode)
        {
            coroutineHolder.StartCoroutine(TranslateScenePropertiesWhenLoaded(scene));
        }


/// <summary>
///  Coroutine called until the scene is ready, then the scene is scanned and all objects checked.
/// </summary>
static IEnumerator TranslateScenePropertiesWhenLoaded(Scene scene) {
    // A scene reported by sceneLoaded may not be ready yet, so this polls once per physics step
    // until it is.
    while (!scene.isLoaded) {
        yield return new WaitForFixedUpdate(); // Hold off to be safe
    }
    // One seen set spans the whole scene, so an object reachable from several components is
    // translated once.
    IDictionary seen = new Dictionary<object, object>();
    var rootObjects = scene.GetRootGameObjects();
    foreach (var root in rootObjects) {
        // Passing true includes components on inactive children.
        var components = root.GetComponentsInChildren<Component>(true);
        foreach (var component in components) {

            TranslateObject(component, seen);
        }
    }
}

/// <summary>
/// Recursive function that is called to translate values in arrays, lists and over all properties of MonoBehaviours and GameObjects.
/// 
/// For strings it attempts a translation, and will return the translated string value.
/// </summary>
static string TranslateObject(object obj, IDictionary seen) {
    // obj.Equals(null) also catches Unity objects that were destroyed but are still referenced,
    // which are not C# null.
    if (obj == null || obj.Equals(null) || seen.Contains(obj))
    {
        return null; // Skip missing values, they cause havoc
    }
    var type = obj.GetType();
    if (type != typeof(string))
    {
        seen[obj] = null; // Strings don't cause infinite recursion, but they are unnecessary and there are a lot of them
    }
    // Only strings give a result, and the caller writes it back into the field, property or slot.
    // Structs and primitives fall through untouched.
    if (type == typeof(string))
    {
        return TranslateStringMemberValue((string)obj);
    }
    else if (type.IsArray)
    {
        TranslateArray((Array)obj, seen);
    }
    else if (typeof(IList).IsAssignableFrom(type))
    {
        TranslateList((IList)obj, seen);
    }
    else if (!type.IsPrimitive && !type.IsValueType)
    {
        TranslateMemberBag(obj, seen);
    }
     
    return null;
}

/// <summary>
/// Translate a list, by calling out to the object translation function on each list object.
/// </summary>
static void TranslateList(IList list, IDictionary seen) {
    // Read-only lists are skipped because list[i] cannot be assigned.
    if (list == null || list.IsReadOnly)
    {
        return;
    }
    for (int i = 0; i < list.Count; i++) {
        var newObj = TranslateObject(list[i], seen);
        if (newObj != null)
        {
            list[i] = newObj;
        }
    }
}

/// <summary>
/// Translate an array, by calling out to the object translation function on each array object.
/// </summary>
static void TranslateArray(Array array, IDictionary seen) {
    // Only one-dimensional arrays are handled, since GetValue(i) and SetValue(v, i) take a single
    // index.
    if (array == null || array.IsReadOnly || array.Rank > 1)
    {
        return;
    }
    for (int i = 0; i < array.Length; i++) {
        var newObj = TranslateObject(array.GetValue(i), seen);
        
        if (newObj != null)
        {
            array.SetValue(newObj, i);
        }
    }
}

/// <summary>
/// Translate all the properties of the object, by calling out to the object translation function on each property.
/// </summary>
static void TranslateMemberBag(object obj, IDictionary seen) {            
    if (obj == null)
    {
        return;
    }
    var type = obj.GetType();
    foreach (var field in type.GetFields(MEMBER_BINDING_FLAGS))
    {
        TranslateField(obj, field, seen);
    }
    foreach (var property in type.GetProperties(MEMBER_BINDING_FLAGS))
    {
        TranslateProperty(obj, property, seen);
    }
}

   static void TranslateField(object obj, FieldInfo field, IDictionary seen) {
        // Readonly and [NonSerialized] fields are skipped, as are primitive fields, which can
        // never hold a string.
        if (field.IsInitOnly || field.IsNotSerialized || field.FieldType.IsPrimitive)
        {
            return;
        }
        var newObj = TranslateObject(field.GetValue(obj), seen);
        if (newObj != null)
        {
            field.SetValue(obj, newObj);
        }
    }

    static void TranslateProperty(object obj, PropertyInfo property, IDictionary seen) {
        // The property must be readable, writable and not an indexer, so that the value read can
        // be written back.
        if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0 || property.PropertyType.IsPrimitive) {
            return;
        }
        try {
            // Material properties are never read or written.
            if (property.ReflectedType == typeof(Material))
                return;
            var newObj = TranslateObject(property.GetValue(obj, new object[0]), seen);
            if (newObj != null) {
                property.SetValue(obj, newObj, new object[0]);
            }
        } catch (TargetInvocationException) {
            // We don't know this is the case but it's some sort of exception we can't get to
        }
    }    

    /// <summary>
    /// Translates a value marked for translation in the form _(text)context.  The text is looked up in the catalog,
    /// using the context when one is given.
    /// 
    /// Returns null when the value is not marked this way.
    /// </summary>
    static string TranslateStringMemberValue(string value) {
        if (value == null) {
            return null; // Skip missing values, they cause havoc
        }
        Match match = MEMBER_VALUE_REGEX.Match(value);
        if (match.Success) {
            string message = match.Groups[1].Value;
            string context = match.Groups[2].Value;
            // An empty context group means the value was "_(text)" alone, so the plain lookup is
            // used.
            if (context != "")
            {
                return LanguageAdjust(catalog.GetParticularString(context, message), false);
            }
            else
            {
                return LanguageAdjust(catalog.GetString(message), false);
            }
        }
        return null;
    }

        static string WithHyphen(string localeName)
        {
            return localeName.Replace('_', '-');
        }

        static string WithUnder(string localeName)
        {
            return localeName.Replace('-', '_');
        }
        private static string Reverse(string input)
        {
            char[] array = input.ToCharArray();
            Array.Reverse(array);
            return new string(array);
        }

        private static string LanguageAdjust(string stringToAdjust, bool ignoreRTL = false)
        {
            // The currency swap runs before RTL handling, so the replacement symbol is shaped and
            // reversed with the rest of the text.
            if (customCurrencySymbol != null)
            {
                stringToAdjust = stringToAdjust.Replace (defaultCurrencySymbol, customCurrencySymbol);
            }

            // RTL handling returns early, so Thai adjustment runs only for text left-to-right.
            // With ignoreRTL, Thai text is still adjusted.
            if (!ignoreRTL && cultureInfo.TextInfo.IsRightToLeft)
            {
                return AdjustForRTL(stringToAdjust);
            }

            if(ThaiFontAdjuster.IsThaiString(stringToAdjust))
            {
                return ThaiFontAdjuster.Adjust(stringToAdjust);
            }
            return stringToAdjust;
        }

        /// <summary>
        /// Tests only the first character against the Unicode Arabic block, U+0600 to U+06FF. An
        /// empty string throws here.
        /// </summary>
        public static bool IsArabicString(string selectedString)
        {
            var firstCharInASCII = ((int)selectedString[0]);
            return firstCharInASCII >= 1536 && firstCharInASCII <= 1791;
        }

        private static string AdjustForRTL(string stringToAdjust)
        {
            var angleBrackets = new List<string>();
            var braces = new List<string>();
            // Angle-bracket tags are swapped out before braces, so a brace inside a tag such as
            // "<color={0}>" stays part of that stored tag. Each placeholder is one character, so
            // shaping and reversing move it without breaking the text it stands for.
            stringToAdjust = PlaceHolderAngleBrackets(stringToAdjust, ref angleBrackets);
            stringToAdjust = PlaceHolderBraces(stringToAdjust, ref braces);
            var RTLString = ArabicFixer.Fix(stringToAdjust, true, false);
            RTLString = Reverse(RTLString);
            RTLString = ReplacePlaceholders(RTLString, angleBrackets, braces);
            return RTLString;
        }

        /// <summary>
        /// Reversal puts the first tag at the rightmost placeholder. Tags are put back from right
        /// to left, alternating list index 1 and 0. For "&lt;b&gt;X&lt;/b&gt;" the list is
        /// ["&lt;b&gt;", "&lt;/b&gt;"]: the rightmost placeholder gets "&lt;/b&gt;" and the
        /// leftmost gets "&lt;b&gt;", so every pair still opens before it closes. With an odd
        /// count, one tag is left when a closing slot is next, so it logs an error and stops,
        /// leaving the rest of the placeholders in place.
        /// </summary>
        private static string ReplacePlaceholders(string RTLString, List<string> angleBrackets, List<string> braces)
        {
            bool isClosingBrace = true;
            while (angleBrackets.Count > 0)
            {
                if (angleBrackets.Count == 1 && isClosingBrace)
                {
                    UnityEngine.Debug.LogError("Odd number of color tags found.");
                    break;
                }
                var userColorPlaceholderIndex = RTLString.LastIndexOf(ANGLE_BRACKET_PLACEHOLDER);
                RTLString = RTLString.Remove(userColorPlaceholderIndex, 1);
                RTLString = RTLString.Insert(userColorPlaceholderIndex, angleBrackets[isClosingBrace ? 1 : 0]);
                angleBrackets.RemoveAt(isClosingBrace ? 1 : 0);
                isClosingBrace = !isClosingBrace;
            }
            while (braces.Count > 0)
            {
                // The rightmost placeholder was the leftmost brace before reversal, and braces[0]
                // is the leftmost one found. Each brace therefore returns to its own place,
                // unreversed.
                var userColorPlaceholderIndex = RTLString.LastIndexOf(BRACE_PLACEHOLDER);
                RTLString = RTLString.Remove(userColorPlaceholderIndex, 1);
                RTLString = RTLString.Insert(userColorPlaceholderIndex, braces[0]);
                braces.RemoveAt(0);
            }
            return RTLString;
        }

        private static string PlaceHolderBraces(string originalString, ref List<string> stringStorage)
        {
            // The regex is re-run from the start after each swap. The loop ends because the
            // placeholder character never matches the pattern.
            for (var regexMatch = Regex.Match(originalString, BRACE_REGEX);
                regexMatch.Success;
                regexMatch = Regex.Match(originalString, BRACE_REGEX))
            {
                stringStorage.Add(regexMatch.Value);
                originalString = originalString.Remove(regexMatch.Index, regexMatch.Value.Length);
                originalString = originalString.Insert(regexMatch.Index, BRACE_PLACEHOLDER);
            }
            return originalString;
        }

        private static string PlaceHolderAngleBrackets(string originalString, ref List<string> stringStorage)
        {
            // Uses the same re-scan as for braces. The lazy .*? makes "<b>x</b>" store two tags
            // rather than one long match.
            for (var regexMatch = Regex.Match(originalString, ANGLE_BRACKET_REGEX);
                regexMatch.Success;
                regexMatch = Regex.Match(originalString, ANGLE_BRACKET_REGEX))
            {
                stringStorage.Add(regexMatch.Value);
                originalString = originalString.Remove(regexMatch.Index, regexMatch.Value.Length);
                originalString = originalString.Insert(regexMatch.Index, ANGLE_BRACKET_PLACEHOLDER);
            }
            return originalString;
        }
    }
}
