// Stands in for ThaiFontAdjuster: Thai marks to the shifted PUA glyphs of fonts without OpenType positioning.

public static class ThaiFontAdjuster
{
    public static bool IsThaiString(string s)
    {
        if (s == null) return false;
        foreach (char c in s)
            if (c >= '\u0E00' && c <= '\u0E7F') return true;
        return false;
    }

    static bool IsMark(char c) { return c == '\u0E31' || c >= '\u0E34' && c <= '\u0E3A' || c >= '\u0E47' && c <= '\u0E4E'; }
    static bool IsUpperVowel(char c) { return c == '\u0E31' || c >= '\u0E34' && c <= '\u0E37' || c == '\u0E47' || c == '\u0E4D'; }
    static bool IsTall(char c) { return c == '\u0E1B' || c == '\u0E1D' || c == '\u0E1F' || c == '\u0E2C'; }

    /// <summary>
    /// Windows/Mac PUA convention. A tone mark (U+0E48..U+0E4C) with no upper vowel below it (and no
    /// sara am after it) is lowered: U+F70A.., or U+F705.. (lowered and shifted left) on a tall
    /// consonant (ป ฝ ฟ ฬ); above an upper vowel on a tall consonant it is only shifted left: U+F713...
    /// Upper vowels on a tall consonant shift left: ั U+F710, ิ ี ึ ื U+F701..U+F704, ็ U+F712, ํ U+F711.
    /// Lower vowels (U+0E38..U+0E3A) under ฎ ฏ drop below the descender (U+F718..); under ญ ฐ the
    /// consonant takes its descender-less form (U+F70F, U+F700).
    /// </summary>
    public static string Adjust(string s)
    {
        if (string.IsNullOrEmpty(s)) return s;
        char[] r = s.ToCharArray();
        int baseAt = -1;
        bool upper = false;
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (!IsMark(c)) { baseAt = i; upper = false; continue; }
            if (baseAt < 0) continue;
            char b = s[baseAt];
            bool tall = IsTall(b);
            if (c >= '\u0E48' && c <= '\u0E4C')
            {
                int k = c - '\u0E48';
                bool high = upper || i + 1 < s.Length && s[i + 1] == '\u0E33';
                if (high) { if (tall) r[i] = (char)(0xF713 + k); }
                else r[i] = (char)((tall ? 0xF705 : 0xF70A) + k);
            }
            else if (IsUpperVowel(c))
            {
                upper = true;
                if (tall)
                    r[i] = c == '\u0E31' ? '\uF710' : c == '\u0E47' ? '\uF712' : c == '\u0E4D' ? '\uF711' : (char)(0xF701 + c - 0x0E34);
            }
            else if (c >= '\u0E38' && c <= '\u0E3A')
            {
                if (b == '\u0E0E' || b == '\u0E0F') r[i] = (char)(0xF718 + c - 0x0E38);
                else if (b == '\u0E0D') r[baseAt] = '\uF70F';
                else if (b == '\u0E10') r[baseAt] = '\uF700';
            }
        }
        return new string(r);
    }
}
