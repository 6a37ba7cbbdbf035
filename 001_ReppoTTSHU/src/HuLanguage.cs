/*
 * Builds Hungarian speech data and installs it, through reflection, into two language tables keyed
 * by code. InjectPronunciation reads the static "languages" dictionary of TTSPronunciation and
 * creates its nested LanguageRuleSet type, filled with the rules below, the vowel sets, a
 * NumberWords delegate and a stress setting. It stores that set under "hu" and then turns the
 * short abbreviations into word exceptions by passing their expansions to the engine's
 * WordPhonemes. InjectFormatting uses the "en" entry of a given dictionary as a template, copies
 * its terms and measures, and overlays Hungarian terms, units, dotted abbreviations, letter names
 * and date words. Both injections return without change when "hu" is already present, so repeated
 * calls are harmless.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace ReppoTTSHU
{
    // All Hungarian TTS knowledge: espeak-style letter-to-phoneme rules,
    // number words, abbreviation and symbol lexicon, and date formatting.
    // Populated into the game's two language tables through reflection.
    public static class HuLanguage
    {
        public const string Code = "hu";
        public const string Locale = "hu-HU";

        /// <summary>
        /// Public and non-public together, so GetNestedType finds the engine's nested types
        /// whatever their declared access.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic;

        // ---- espeak-style letter-to-phoneme rules ---------------------

        private static string[] R(string letters, string phonemes)
        {
            // Entry order is letters, phonemes, before, after, matching the PhonemeRule
            // constructor arguments built in BuildRuleSet; this overload fills both context slots
            // with a space.
            return new string[] { letters, phonemes, " ", " " };
        }

        /// <summary>
        /// The context characters are stored as one-character strings, and BuildRuleSet reads them
        /// back with [0].
        /// </summary>
        private static string[] R(string letters, string phonemes, char before, char after)
        {
            return new string[] { letters, phonemes, before.ToString(), after.ToString() };
        }

        /// <summary>
        /// Rules go to the engine in this array order, and phonemes within a rule are
        /// comma-separated ("ggy" gives "d,d,j"); the context-bound "h" rule is listed before the
        /// unconditional one.
        /// </summary>
        private static readonly string[][] Rules = new string[][] {
            // digraphs first
            R("ddzs", "d,dZ"), R("dzs", "dZ"), R("ccs", "t,tS"), R("ssz", "s,s"),
            R("zzs", "Z,Z"), R("ggy", "d,d,j"), R("nny", "n,n,j"), R("tty", "t,t,j"),
            R("lly", "j,j"), R("ngy", "n,d,j"), R("dz", "d,z"), R("cs", "tS"),
            R("sz", "s"), R("zs", "Z"), R("gy", "d,j"), R("ny", "n,j"),
            R("ty", "t,j"), R("ly", "j"), R("ch", "tS"), R("cz", "t,s"),
            R("th", "t"), R("ph", "f"), R("qu", "k,v"), R("nk", "N,k"),
            R("ng", "N,g"), R("rr", "r"),
            // single letters: long vowels double the phoneme
            R("a", "0"), R("á", "AA"), R("b", "b"), R("c", "t,s"), R("d", "d"),
            R("e", "e"), R("é", "ee"), R("f", "f"), R("g", "g"),
            R("h", "", 'V', '#'), R("h", "h"),
            R("i", "i"), R("í", "ii"), R("j", "j"), R("k", "k"), R("l", "l"),
            R("m", "m"), R("n", "n"), R("o", "o"), R("ó", "oo"), R("ö", "3"),
            R("ő", "33"), R("p", "p"), R("q", "k"), R("r", "r"), R("s", "S"),
            R("t", "t"), R("u", "u"), R("ú", "uu"), R("ü", "I"), R("ű", "II"),
            R("v", "v"), R("w", "v"), R("x", "k,s"), R("y", "i"), R("z", "z"),
            // foreign letters folded into Hungarian phonemes
            R("õ", "33"), R("ô", "33"), R("û", "II"), R("ũ", "II"), R("ä", "e"),
            R("à", "0"), R("â", "0"), R("è", "e"), R("ê", "e"), R("ë", "e"),
            R("ì", "i"), R("î", "i"), R("ï", "i"), R("ò", "o"), R("ø", "3"),
            R("ù", "u"), R("ÿ", "i"), R("ç", "s"), R("ñ", "n,j"), R("ß", "s"),
            R("å", "o")
        };

        // Vowel letters accepted in Hungarian text, including the foreign
        // ones folded into Hungarian phonemes.
        private const string Vowels = "aáeéiíoóöőuúüűyõôûũäàâèêëìîïòøùÿå";
        /// <summary>
        /// Every letter here also appears in Vowels; "y" counts as a vowel but not as a front
        /// vowel.
        /// </summary>
        private const string FrontVowels = "eéiíöőüűõûũäèêëìîïøÿ";

        // ---- lexicon ----------------------------------------------------

        // Clipped abbreviations and chat forms, read through the word
        // exceptions.
        private static readonly string[][] Abbreviations = new string[][] {
            new string[] { "pl", "például" }, new string[] { "stb", "satöbbi" },
            new string[] { "kb", "körülbelül" }, new string[] { "ill", "illetve" },
            new string[] { "xd", "iksz dé" }, new string[] { "ok", "oké" },
            new string[] { "oks", "oksz" }, new string[] { "gg", "gé gé" },
            new string[] { "thx", "tenksz" }, new string[] { "pls", "plíz" },
            new string[] { "plz", "plíz" }, new string[] { "h", "hogy" },
            new string[] { "v", "vagy" }, new string[] { "vmi", "valami" },
            new string[] { "vki", "valaki" }, new string[] { "vhol", "valahol" },
            new string[] { "sztem", "szerintem" }, new string[] { "mrt", "miért" },
            new string[] { "nm", "nem" }, new string[] { "omg", "ó em gé" },
            new string[] { "brb", "bé er bé" }, new string[] { "afk", "á ef ká" },
            new string[] { "wtf", "vé té ef" }, new string[] { "np", "nem probléma" },
            new string[] { "asap", "ászap" }
        };

        // A hyphen between a figure and a letter is suffix noise
        // ("5-ös" -> "5 ös").
        private static readonly Regex SuffixHyphen = new Regex(@"([\d%])-(\p{L})");

        /// <summary>
        /// Index 0 is empty so a zero digit adds nothing; Ones and OnesJoined differ only at 2,
        /// where "kettő" stands alone and "két" comes before another word.
        /// </summary>
        private static readonly string[] Ones = { "", "egy", "kettő", "három", "négy", "öt", "hat", "hét", "nyolc", "kilenc" };
        private static readonly string[] OnesJoined = { "", "egy", "két", "három", "négy", "öt", "hat", "hét", "nyolc", "kilenc" };
        /// <summary>
        /// TensAlone is used when the units digit is zero and TensJoined otherwise; they differ
        /// only at 1 and 2 ("tíz"/"tizen", "húsz"/"huszon").
        /// </summary>
        private static readonly string[] TensAlone = { "", "tíz", "húsz", "harminc", "negyven", "ötven", "hatvan", "hetven", "nyolcvan", "kilencven" };
        private static readonly string[] TensJoined = { "", "tizen", "huszon", "harminc", "negyven", "ötven", "hatvan", "hetven", "nyolcvan", "kilencven" };

        /// <summary>
        /// Builds 0–999 as one word; joined picks the "két" form for a final 2. For example 342
        /// with joined gives "háromszáznegyvenkét", without it "háromszáznegyvenkettő"; 0 gives an
        /// empty string.
        /// </summary>
        private static string Below1000(int n, bool joined)
        {
            var s = new StringBuilder();
            // Splits into hundreds, tens and units digits: 342 becomes h=3, t=4, o=2.
            int h = n / 100, t = (n % 100) / 10, o = n % 10;
            if (h > 0)
            {
                // A single hundred is plain "száz" (100 gives "száz", not "egyszáz").
                if (h > 1) s.Append(OnesJoined[h]);
                s.Append("száz");
            }
            if (t > 0) s.Append(o == 0 ? TensAlone[t] : TensJoined[t]);
            if (o > 0) s.Append(joined ? OnesJoined[o] : Ones[o]);
            return s.ToString();
        }

        // Hungarian cardinal words, one entry per group of thousands.
        public static List<string> NumberWords(int value)
        {
            var words = new List<string>();
            // Works in long so that negating int.MinValue cannot overflow.
            long v = value;
            if (v < 0) { words.Add("mínusz"); v = -v; }
            if (v == 0) { words.Add("nulla"); return words; }
            // Peels off billions, millions and thousands in turn. For example 1234567 gives
            // "egymillió", then "kétszázharmincnégyezer", then the remainder "ötszázhatvanhét";
            // empty groups add no entry.
            long[] place = { 1000000000L, 1000000L, 1000L };
            string[] scale = { "milliárd", "millió", "ezer" };
            for (int i = 0; i < place.Length; i++)
            {
                int g = (int)(v / place[i]);
                v %= place[i];
                // Only a thousands group of exactly 1 drops its number (1000 gives "ezer"), while
                // one million stays "egymillió"; group words use the joined form, so 2000 gives
                // "kétezer".
                if (g > 0) words.Add((g == 1 && i == 2 ? "" : Below1000(g, true)) + scale[i]);
            }
            // The last group uses the standalone form, so 2 reads "kettő".
            if (v > 0) words.Add(Below1000((int)v, false));
            return words;
        }

        // ---- language registration ---------------------------------------

        public static FieldInfo LanguagesField(Type t)
        {
            // Finds a static field named "languages" of any access; the result is null if the type
            // has no such field.
            return t.GetField("languages", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        }

        public static void InjectPronunciation()
        {
            var dict = LanguagesField(typeof(TTSPronunciation)).GetValue(null) as IDictionary;
            // Leaves the table unchanged if the field value is not an IDictionary or "hu" is
            // already registered.
            if (dict == null || dict.Contains(Code)) return;
            object set = BuildRuleSet();
            dict[Code] = set;
            // Runs after the set holds its rules and an empty wordExceptions dictionary, because
            // FillAbbreviations reads that dictionary and hands the set itself to WordPhonemes.
            FillAbbreviations(set);
        }

        private static object BuildRuleSet()
        {
            Type tts = typeof(TTSPronunciation);
            Type setType = tts.GetNestedType("LanguageRuleSet", Any);
            Type ruleType = tts.GetNestedType("PhonemeRule", Any);
            Type stressType = tts.GetNestedType("StressRule", Any);
            // Creates the rule set with its parameterless constructor; the fields below are then
            // set by name.
            object set = Activator.CreateInstance(setType);
            Array rules = Array.CreateInstance(ruleType, Rules.Length);
            for (int i = 0; i < Rules.Length; i++)
            {
                string[] r = Rules[i];
                // Each rule is built with the (string, string, char, char) constructor, taking the
                // single context character from each one-character string.
                rules.SetValue(Activator.CreateInstance(ruleType,
                    new object[] { r[0], r[1], r[2][0], r[3][0] }), i);
            }
            setType.GetField("rules").SetValue(set, rules);
            setType.GetField("vowels").SetValue(set, Vowels);
            setType.GetField("frontVowels").SetValue(set, FrontVowels);
            // Starts empty; FillAbbreviations adds the abbreviation readings to this same
            // dictionary.
            setType.GetField("wordExceptions")
                .SetValue(set, new Dictionary<string, string>());
            setType.GetField("numberWords")
                .SetValue(set, new Func<int, List<string>>(NumberWords));
            // Sets stress to the StressRule member whose underlying value is 1.
            setType.GetField("stress").SetValue(set, Enum.ToObject(stressType, 1));
            setType.GetField("reduceUnstressedO").SetValue(set, false);
            return set;
        }

        // Clipped abbreviations become word exceptions, their phonemes built
        // from the expansions by the shared pronunciation engine; an
        // expansion with a word that yields nothing is skipped.
        private static void FillAbbreviations(object set)
        {
            try
            {
                MethodInfo wp = typeof(TTSPronunciation).GetMethod(
                    "WordPhonemes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                var ex = (Dictionary<string, string>)set.GetType()
                    .GetField("wordExceptions").GetValue(set);
                // New readings collect here and are merged only after the loop, so wordExceptions
                // does not change while expansions are converted, and an exception inside the loop
                // leaves it untouched.
                var extra = new Dictionary<string, string>();
                foreach (string[] ab in Abbreviations)
                {
                    var s = new StringBuilder();
                    // Splits expansions on single spaces and converts each word separately; "iksz
                    // dé" becomes two phoneme strings joined by a space.
                    foreach (string w in ab[1].Split(new char[] { ' ' }, StringSplitOptions.None))
                    {
                        var phon = (string)wp.Invoke(null, new object[] { w, set });
                        // One word with no phonemes clears the builder, and the check after the
                        // loop then drops the whole abbreviation.
                        if (string.IsNullOrEmpty(phon)) { s.Length = 0; break; }
                        if (s.Length > 0) s.Append(' ');
                        s.Append(phon);
                    }
                    // Keys are the bare clipped forms without a dot, such as "pl" or "xd".
                    if (s.Length > 0) extra[ab[0]] = s.ToString();
                }
                foreach (var kv in extra) ex[kv.Key] = kv.Value;
            }
            catch (Exception e)
            {
                // Any reflection or invoke failure is logged as a warning instead of being thrown,
                // leaving the language registered without abbreviation readings.
                if (Plugin.Log != null) Plugin.Log.LogWarning("Abbreviation readings skipped: " + e.Message);
            }
        }

        public static bool IsHungarian(string locale)
        {
            // Compares only the first two letters, ignoring case, and requires the code to end
            // there or continue with '-' or '_': "hu", "HU-hu" and "hu_HU" pass, while "hun", "h"
            // and null fail.
            return locale != null && locale.Length >= 2
                && string.Compare(locale, 0, Code, 0, 2, StringComparison.OrdinalIgnoreCase) == 0
                && (locale.Length == 2 || locale[2] == '-' || locale[2] == '_');
        }

        // The suffix hyphen is replaced by a space before anything else sees
        // the text.
        public static string PrepareText(string text)
        {
            // Text with no hyphen is returned as it is, without running the regex.
            if (string.IsNullOrEmpty(text) || text.IndexOf('-') < 0) return text;
            // Only a hyphen between a digit or '%' and a letter is replaced: "50%-kal" becomes
            // "50% kal", while "a-b" stays the same.
            return SuffixHyphen.Replace(text, "$1 $2");
        }

        /// <summary>
        /// Overlaid onto a copy of the English terms in InjectFormatting, so keys not listed here
        /// keep their English values.
        /// </summary>
        private static readonly string[][] Terms = new string[][] {
            new string[] { "minus", "mínusz" }, new string[] { "plus", "plusz" },
            new string[] { "decimal", "egész" }, new string[] { "percent", "százalék" },
            new string[] { "to", "" }, new string[] { "over", "per" },
            new string[] { "slash", "per" }, new string[] { "colon", "kettőspont" },
            new string[] { "dot", "pont" }, new string[] { "at", "kukac" },
            new string[] { "equals", "egyenlő" }, new string[] { "and", "és" },
            new string[] { "times", "szorozva" }, new string[] { "divided", "osztva" },
            new string[] { "less", "kisebb mint" }, new string[] { "greater", "nagyobb mint" },
            new string[] { "number", "szám" }, new string[] { "link", "link" },
            new string[] { "email", "ímél" }, new string[] { "degree", "fok" },
            new string[] { "underscore", "alulvonás" }
        };

        // Units, symbols and currencies keyed by the English tokens
        // ("kg", "USD", "°C"...), with their Hungarian names.
        private static readonly string[][] Measures = new string[][] {
            new string[] { "kg", "kilogramm" }, new string[] { "g", "gramm" },
            new string[] { "km", "kilométer" }, new string[] { "m", "méter" },
            new string[] { "cm", "centiméter" }, new string[] { "mm", "milliméter" },
            new string[] { "L", "liter" }, new string[] { "ml", "milliliter" },
            new string[] { "°C", "celziuszfok" }, new string[] { "°F", "fárenhájtfok" },
            new string[] { "h", "óra" }, new string[] { "min", "perc" },
            new string[] { "s", "másodperc" }, new string[] { "day", "nap" },
            new string[] { "month", "hónap" }, new string[] { "year", "év" },
            new string[] { "%", "százalék" }, new string[] { "‰", "ezrelék" },
            new string[] { "°", "fok" }, new string[] { "ms", "ezredmásodperc" },
            new string[] { "USD", "amerikai dollár" }, new string[] { "EUR", "euró" },
            new string[] { "GBP", "angol font" }, new string[] { "JPY", "japán jen" },
            new string[] { "CNY", "kínai jüan" }, new string[] { "SEK", "svéd korona" },
            new string[] { "DKK", "dán korona" }, new string[] { "NOK", "norvég korona" },
            new string[] { "PLN", "lengyel zloti" }, new string[] { "RUB", "orosz rubel" },
            new string[] { "UAH", "ukrán hrivnya" }, new string[] { "TRY", "török líra" },
            new string[] { "KRW", "dél-koreai von" }, new string[] { "THB", "thai bát" },
            new string[] { "BRL", "brazil reál" },
        };

        /// <summary>
        /// Unlike Abbreviations, these keys include the trailing dot and go into the formatting
        /// table's abbreviations.
        /// </summary>
        private static readonly string[][] AbbreviationsDotted = new string[][] {
            new string[] { "Dr.", "doktor" }, new string[] { "pl.", "például" },
            new string[] { "stb.", "satöbbi" }, new string[] { "kb.", "körülbelül" },
            new string[] { "ill.", "illetve" }, new string[] { "ún.", "úgynevezett" },
            new string[] { "db.", "darab" }, new string[] { "u.", "utca" }
        };

        /// <summary>
        /// Spoken names for the letters a to z in order, 26 entries.
        /// </summary>
        private static readonly string[] Letters = { "á", "bé", "cé", "dé", "e", "ef", "gé", "há", "i", "jé", "ká", "el", "em", "en", "ó", "pé", "kú", "er", "es", "té", "ú", "vé", "duplavé", "iksz", "ipszilon", "zé" };
        private static readonly string[] Months = { "január", "február", "március", "április", "május", "június", "július", "augusztus", "szeptember", "október", "november", "december" };
        /// <summary>
        /// Day-of-month words, with index 0 for the 1st through index 30 for the 31st.
        /// </summary>
        private static readonly string[] Days = { "elseje", "másodika", "harmadika", "negyedike", "ötödike", "hatodika", "hetedike", "nyolcadika", "kilencedike", "tizedike", "tizenegyedike", "tizenkettedike", "tizenharmadika", "tizennegyedike", "tizenötödike", "tizenhatodika", "tizenhetedike", "tizennyolcadika", "tizenkilencedike", "huszadika", "huszonegyedike", "huszonkettedike", "huszonharmadika", "huszonnegyedike", "huszonötödike", "huszonhatodika", "huszonhetedike", "huszonnyolcadika", "huszonkilencedike", "harmincadika", "harmincegyedike" };

        public static void InjectFormatting(IDictionary dict)
        {
            // The English entry is required because its type serves as the template and its terms
            // and measures are copied.
            if (dict == null || dict.Contains(Code) || !dict.Contains("en")) return;
            object en = dict["en"];
            Type ft = en.GetType();
            // The Hungarian entry is a new instance of the English entry's type, made with its
            // parameterless constructor.
            object hu = Activator.CreateInstance(ft);
            ft.GetField("code").SetValue(hu, Code);
            ft.GetField("decimalMark").SetValue(hu, ',');
            ft.GetField("groupMark").SetValue(hu, ' ');
            // Cloned so the registered object does not share arrays with these static tables.
            ft.GetField("letters").SetValue(hu, (string[])Letters.Clone());
            ft.GetField("datePattern").SetValue(hu, "y. MMMM d.");
            ft.GetField("months").SetValue(hu, (string[])Months.Clone());
            ft.GetField("days").SetValue(hu, (string[])Days.Clone());
            // Copies the English terms into a new dictionary before overlaying, so the English
            // entry stays unchanged.
            var terms = new Dictionary<string, string>((Dictionary<string, string>)ft.GetField("terms").GetValue(en));
            foreach (string[] t in Terms) terms[t[0]] = t[1];
            ft.GetField("terms").SetValue(hu, terms);
            ft.GetField("readings").SetValue(hu, new Dictionary<string, string>());
            var abbrs = new Dictionary<string, string>();
            foreach (string[] a in AbbreviationsDotted) abbrs[a[0]] = a[1];
            ft.GetField("abbreviations").SetValue(hu, abbrs);
            var parts = new Dictionary<string, Dictionary<string, string>>();
            var src = (Dictionary<string, Dictionary<string, string>>)ft.GetField("measures").GetValue(en);
            // Each inner unit dictionary is copied too, so writing Hungarian forms below never
            // alters the English measures.
            foreach (var kv in src) parts[kv.Key] = new Dictionary<string, string>(kv.Value);
            // Both plural slots get the same form: Hungarian keeps the noun
            // singular after a number.
            Dictionary<string, string> f;
            foreach (string[] u in Measures)
            {
                // Units missing from the English table get a new dictionary; units already present
                // keep their other keys, and only "one" and "other" are replaced. For example "kg"
                // becomes "{0} kilogramm" in both slots.
                if (!parts.TryGetValue(u[0], out f)) { f = new Dictionary<string, string>(); parts[u[0]] = f; }
                f["one"] = "{0} " + u[1];
                f["other"] = "{0} " + u[1];
            }
            ft.GetField("measures").SetValue(hu, parts);
            // Registered only after every field is filled.
            dict[Code] = hu;
        }
    }
}
