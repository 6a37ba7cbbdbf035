// Stand-in for the game's text-to-speech (assembly Assembly-CSharp): the formatting tables, with
// the English one alone.
using System.Collections.Generic;

/// <summary>
/// BuildLanguages fills a single English formatting table, stores the dictionary in the static
/// languages field and returns that same instance, so each call replaces what an earlier call
/// stored; measures maps a unit or currency code to its "one" and "other" templates.
/// </summary>
public static class TTSFormatting
{
    public class LanguageFormat
    {
        public string code;
        public char decimalMark;
        public char groupMark;
        public string[] letters;
        public string[] months;
        public string[] days;
        public string datePattern;
        public Dictionary<string, string> terms;
        public Dictionary<string, string> readings;
        public Dictionary<string, string> abbreviations;
        // Unit and currency forms "one" and "other", such as "{0} kilograms".
        public Dictionary<string, Dictionary<string, string>> measures;
    }

    public static Dictionary<string, LanguageFormat> languages;

    public static Dictionary<string, LanguageFormat> BuildLanguages()
    {
        var en = new LanguageFormat
        {
            code = "en",
            decimalMark = '.',
            groupMark = ',',
            letters = "ay bee see dee ee ef gee aitch eye jay kay el em en oh pee cue ar ess tee you vee double-u ex why zee".Split(' '),
            months = "January February March April May June July August September October November December".Split(' '),
            days = ("first second third fourth fifth sixth seventh eighth ninth tenth eleventh twelfth thirteenth fourteenth fifteenth sixteenth "
                + "seventeenth eighteenth nineteenth twentieth twenty-first twenty-second twenty-third twenty-fourth twenty-fifth "
                + "twenty-sixth twenty-seventh twenty-eighth twenty-ninth thirtieth thirty-first").Split(' '),
            datePattern = "MMMM d, y",
            terms = new Dictionary<string, string> { { "minus", "minus" }, { "percent", "percent" }, { "and", "and" }, { "hash", "hash" } },
            readings = new Dictionary<string, string>(),
            abbreviations = new Dictionary<string, string> { { "Dr.", "doctor" } },
            measures = new Dictionary<string, Dictionary<string, string>>
            {
                { "kg", Forms("{0} kilogram", "{0} kilograms") },
                { "lb", Forms("{0} pound", "{0} pounds") },
                { "USD", Forms("{0} US dollar", "{0} US dollars") }
            }
        };
        languages = new Dictionary<string, LanguageFormat> { { "en", en } };
        return languages;
    }

    private static Dictionary<string, string> Forms(string one, string other)
    {
        return new Dictionary<string, string> { { "one", one }, { "other", other } };
    }
}
