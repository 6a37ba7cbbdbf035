// Stand-in for the game's text-to-speech (assembly Assembly-CSharp): a voice that speaks nothing
// aloud but keeps what it was given and the phonemes it would say.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class TTSVoice
{
    public string text;
    public string localeCode;
    public string phonemes;

    public void StartSpeakingWithHighlight(string text, bool crouching, string localeCode)
    {
        this.text = text;
        this.localeCode = localeCode;
        string locale = TTSPronunciation.SupportedLocaleCodeGet(localeCode) ?? "en-US";
        TTSPronunciation.LanguageRuleSet set;
        if (!TTSPronunciation.languages.TryGetValue(locale.Substring(0, 2), out set))
        {
            phonemes = text;
            return;
        }
        var words = new List<string>();
        foreach (Match m in Regex.Matches(text, @"\d+|\p{L}+"))
        {
            if (char.IsDigit(m.Value[0]))
            {
                foreach (string n in set.numberWords(int.Parse(m.Value))) words.Add(TTSPronunciation.WordPhonemes(n, set));
            }
            else words.Add(TTSPronunciation.WordPhonemes(m.Value, set));
        }
        phonemes = string.Join(" ", words);
    }
}
