// Stands in for the ArabicSupport library (ArabicFixer): Arabic letters to their contextual presentation forms.
using System.Collections.Generic;
using System.Text;

namespace ArabicSupport
{
    public static class ArabicFixer
    {
        // Per base letter: isolated, final, initial, medial; 0 where the letter has no such form
        // (no final: joins nothing; no initial: joins only the letter before it).
        static readonly Dictionary<char, char[]> Forms = new Dictionary<char, char[]>();

        static ArabicFixer()
        {
            // U+0621..U+064A map in order onto U+FE80..U+FEF4 with 1 (hamza), 2 (right-joining)
            // or 4 forms each; U+063B..U+0640 have none there.
            const string counts = "122224242444442222444444440000004444444224";
            char form = '\uFE80';
            for (int i = 0; i < counts.Length; i++)
            {
                int n = counts[i] - '0';
                if (n == 0) continue;
                var f = new char[4];
                for (int k = 0; k < n; k++) f[k] = form++;
                Forms[(char)(0x0621 + i)] = f;
            }
            Forms['\u0640'] = new[] { '\u0640', '\u0640', '\u0640', '\u0640' }; // tatweel joins both ways
            // Persian extras (Presentation Forms-A): peh, tcheh, keheh, gaf, farsi yeh; jeh joins right only.
            foreach (var p in new[] { "\u067E\uFB56", "\u0686\uFB7A", "\u06A9\uFB8E", "\u06AF\uFB92", "\u06CC\uFBFC" })
                Forms[p[0]] = new[] { p[1], (char)(p[1] + 1), (char)(p[1] + 2), (char)(p[1] + 3) };
            Forms['\u0698'] = new[] { '\uFB8A', '\uFB8B', '\0', '\0' };
        }

        static bool IsTashkeel(char c) { return c >= '\u064B' && c <= '\u065F' || c == '\u0670'; }

        // Lam-alef ligature (isolated; final is +1) for the alef that follows a lam, or 0.
        static char LamAlef(char alef)
        {
            switch (alef)
            {
                case '\u0622': return '\uFEF5';
                case '\u0623': return '\uFEF7';
                case '\u0625': return '\uFEF9';
                case '\u0627': return '\uFEFB';
                default: return '\0';
            }
        }

        /// <summary>Shapes the text; the result stays in logical order (the caller reverses it).</summary>
        public static string Fix(string text, bool showTashkeel, bool useHinduNumbers)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var s = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (!showTashkeel && c >= '\u064B' && c <= '\u0652') continue;
                s.Append(useHinduNumbers && c >= '0' && c <= '9' ? (char)(c - '0' + 0x0660) : c);
            }

            var result = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (!Forms.TryGetValue(c, out var f)) { result.Append(c); continue; }

                int prev = i - 1;
                while (prev >= 0 && IsTashkeel(s[prev])) prev--;
                bool joinsPrev = f[1] != 0 && prev >= 0 && Forms.TryGetValue(s[prev], out var pf) && pf[2] != 0;
                int next = i + 1;
                while (next < s.Length && IsTashkeel(s[next])) next++;

                char lig = c == '\u0644' && next < s.Length ? LamAlef(s[next]) : '\0';
                if (lig != 0)
                {
                    result.Append(joinsPrev ? (char)(lig + 1) : lig);
                    result.Append(s.ToString(i + 1, next - i - 1)); // marks between lam and alef
                    i = next;
                    continue;
                }

                bool joinsNext = f[2] != 0 && next < s.Length && Forms.TryGetValue(s[next], out var nf) && nf[1] != 0;
                result.Append(joinsPrev ? (joinsNext ? f[3] : f[1]) : (joinsNext ? f[2] : f[0]));
            }
            return result.ToString();
        }
    }
}
