// Stand-in for the game's text-to-speech (assembly Assembly-CSharp): the pronunciation tables and
// the letter-to-phoneme reading that the plug-in reaches. It has no rule sets of its own.
using System;
using System.Collections.Generic;

public static class TTSPronunciation
{
    public enum StressRule { None, FirstSyllable }

    public class PhonemeRule
    {
        public string letters;
        public string phonemes;
        public char before;
        public char after;

        public PhonemeRule(string letters, string phonemes, char before, char after)
        {
            this.letters = letters;
            this.phonemes = phonemes;
            this.before = before;
            this.after = after;
        }
    }

    public class LanguageRuleSet
    {
        public PhonemeRule[] rules;
        public string vowels;
        public string frontVowels;
        public Dictionary<string, string> wordExceptions;
        public Func<int, List<string>> numberWords;
        public StressRule stress;
        public bool reduceUnstressedO;
    }

    // Keyed by two-letter language code.
    public static Dictionary<string, LanguageRuleSet> languages = new Dictionary<string, LanguageRuleSet>();

    public static void BuildLanguages()
    {
        languages = new Dictionary<string, LanguageRuleSet>();
    }

    public static string SupportedLocaleCodeGet(string localeCode)
    {
        return localeCode != null && localeCode.StartsWith("en", StringComparison.OrdinalIgnoreCase) ? "en-US" : null;
    }

    // The locale a chat message is spoken in.
    public static string ResolveLocale(string _localeCode)
    {
        return SupportedLocaleCodeGet(_localeCode) ?? "en-US";
    }

    // Left to right, the first rule whose letters stand there and whose contexts fit gives its
    // phonemes; a letter that no rule takes is skipped.
    public static string WordPhonemes(string word, LanguageRuleSet set)
    {
        string w = word.ToLowerInvariant();
        string found;
        if (set.wordExceptions != null && set.wordExceptions.TryGetValue(w, out found)) return found;
        var phonemes = new List<string>();
        for (int i = 0; i < w.Length; )
        {
            PhonemeRule hit = null;
            foreach (PhonemeRule r in set.rules)
            {
                if (string.CompareOrdinal(w, i, r.letters, 0, r.letters.Length) == 0
                    && Fits(r.before, w, i - 1, set) && Fits(r.after, w, i + r.letters.Length, set)) { hit = r; break; }
            }
            if (hit == null) { i++; continue; }
            if (hit.phonemes.Length > 0) phonemes.Add(hit.phonemes);
            i += hit.letters.Length;
        }
        return string.Join(",", phonemes);
    }

    // ' ' anything, '#' the word's edge, 'V' a vowel of the set, any other the letter itself.
    private static bool Fits(char context, string w, int at, LanguageRuleSet set)
    {
        bool inside = at >= 0 && at < w.Length;
        if (context == ' ') return true;
        if (context == '#') return !inside;
        if (context == 'V') return inside && set.vowels.IndexOf(w[at]) >= 0;
        return inside && w[at] == context;
    }
}
