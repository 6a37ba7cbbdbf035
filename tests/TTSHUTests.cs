/*
 * These tests check a plug-in that registers a Hungarian rule set with the game's text-to-speech,
 * copies the English formatting table into a Hungarian one and binds two config switches. Those
 * switches send chat and unlocalised mod speech to Hungarian. Awake runs once for the whole class
 * and all state lives in static tables, so the tests read shared results. The last test reruns
 * Awake with the switches off and runs it again afterwards with the normal config. Say turns words
 * into phonemes joined by spaces, so an abbreviation can be compared with the words it expands to.
 */
using System.Collections.Generic;
using System.IO;
using BepInEx;
using ReppoTTSHU;
using Xunit;

namespace Tests
{
    public class TTSHUTests
    {
        // The plug-in as the mod loader joins it: created, then Awake, once for all these tests.
        private static readonly string AwakeLog = Host.Call(new Plugin(), "Awake");

        /// <summary>
        /// This is read anew on each use, so it follows any later re-registration of "hu".
        /// </summary>
        private static TTSPronunciation.LanguageRuleSet Hu
        {
            get { return TTSPronunciation.languages["hu"]; }
        }

        public TTSHUTests()
        {
            Assert.NotNull(AwakeLog);
        }

        /// <summary>
        /// Each word goes through WordPhonemes on its own. For example, Say("iksz", "dé") gives the
        /// two phoneme strings joined by one space, which must equal what "XD" gives.
        /// </summary>
        private static string Say(params string[] words)
        {
            var said = new List<string>();
            foreach (string w in words) said.Add(TTSPronunciation.WordPhonemes(w, Hu));
            return string.Join(" ", said);
        }

        [Fact]
        public void AwakeBindsSettingsAndRegistersHungarianAtOnce()
        {
            Assert.Contains("Hungarian TTS pronunciation ready.", AwakeLog);
            string cfg = File.ReadAllText(Path.Combine(Paths.ConfigPath, "calletra.reppottshu.cfg"));
            Assert.Contains("HungarianChat = True", cfg);
            Assert.Contains("HungarianModSpeech = True", cfg);
            Assert.True(TTSPronunciation.languages.ContainsKey("hu"));
        }

        [Fact]
        public void SupportedLocaleCodeGetAcceptsHungarianSpellingsOnly()
        {
            // Case, "-" versus "_" and leading whitespace are ignored. Other English codes fall
            // back to "en-US", while "hun" and the empty string give null.
            Assert.Equal("hu-HU", TTSPronunciation.SupportedLocaleCodeGet("hu"));
            Assert.Equal("hu-HU", TTSPronunciation.SupportedLocaleCodeGet("HU_hu"));
            Assert.Equal("hu-HU", TTSPronunciation.SupportedLocaleCodeGet(" hu-HU"));
            Assert.Equal("en-US", TTSPronunciation.SupportedLocaleCodeGet("en-GB"));
            Assert.Null(TTSPronunciation.SupportedLocaleCodeGet("hun"));
            Assert.Null(TTSPronunciation.SupportedLocaleCodeGet(""));
        }

        [Fact]
        public void BuildLanguagesRegistersHungarianRulesOnce()
        {
            // Rebuilding the game's tables must still leave a "hu" entry in place.
            TTSPronunciation.BuildLanguages();
            TTSPronunciation.LanguageRuleSet hu = TTSPronunciation.languages["hu"];
            Assert.Equal("ddzs", hu.rules[0].letters);
            Assert.Equal(TTSPronunciation.StressRule.FirstSyllable, hu.stress);
            Assert.Equal(new[] { "tizenkettő" }, hu.numberWords(12));
            Assert.Equal("s,33,l,33", TTSPronunciation.WordPhonemes("Szőlő", hu));
            Assert.Equal("h,AA,t", TTSPronunciation.WordPhonemes("hát", hu));
            Assert.Equal("m,ee", TTSPronunciation.WordPhonemes("méh", hu));
            // Here ñ yields two phonemes, and "ddzs" is read as d followed by one dZ.
            Assert.Equal("d,dZ,0,n,j", TTSPronunciation.WordPhonemes("ddzsañ", hu));

            // Injecting a second time must keep the same rule set object rather than add or
            // replace one.
            HuLanguage.InjectPronunciation();
            Assert.Same(hu, TTSPronunciation.languages["hu"]);
        }

        [Fact]
        public void AbbreviationsReadAsTheirExpansions()
        {
            Assert.Equal(Say("körülbelül"), Say("kb"));
            Assert.Equal(Say("iksz", "dé"), Say("XD"));
            Assert.Equal(Say("hogy"), Say("h"));
            Assert.Equal(Say("vagy"), Say("v"));
        }

        /// <summary>
        /// With int.MinValue the magnitude 2147483648 cannot be made by negating the int, yet the
        /// test expects the full words. The other cases show 1000 read as "ezer" without "egy",
        /// while a million reads "egymillió".
        /// </summary>
        [Theory]
        [InlineData(0, "nulla")]
        [InlineData(1000, "ezer")]
        [InlineData(1002, "ezer kettő")]
        [InlineData(2001, "kétezer egy")]
        [InlineData(345, "háromszáznegyvenöt")]
        [InlineData(-5, "mínusz öt")]
        [InlineData(1000000, "egymillió")]
        [InlineData(int.MinValue, "mínusz kétmilliárd száznegyvenhétmillió négyszáznyolcvanháromezer hatszáznegyvennyolc")]
        public void NumberWordsReadHungarian(int value, string words)
        {
            Assert.Equal(words, string.Join(" ", HuLanguage.NumberWords(value)));
        }

        [Fact]
        public void FormattingTableIsCopiedFromEnglish()
        {
            // The Hungarian table starts as a copy of the English one. Entries with no Hungarian
            // form, such as "hash" and the plural of lb, stay English, and days[30] is the 31st.
            var tables = TTSFormatting.BuildLanguages();
            TTSFormatting.LanguageFormat hu = tables["hu"], en = tables["en"];
            Assert.Equal(',', hu.decimalMark);
            Assert.Equal(' ', hu.groupMark);
            Assert.Equal("y. MMMM d.", hu.datePattern);
            Assert.Equal("zé", hu.letters[25]);
            Assert.Equal("december", hu.months[11]);
            Assert.Equal("harmincegyedike", hu.days[30]);
            Assert.Equal("százalék", hu.terms["percent"]);
            Assert.Equal("hash", hu.terms["hash"]);
            Assert.Equal("körülbelül", hu.abbreviations["kb."]);
            Assert.Equal("{0} kilogramm", hu.measures["kg"]["one"]);
            Assert.Equal("{0} amerikai dollár", hu.measures["USD"]["other"]);
            Assert.Equal("{0} pounds", hu.measures["lb"]["other"]);
            Assert.Equal('.', en.decimalMark);
            Assert.Equal("{0} kilograms", en.measures["kg"]["other"]);
            // The English table gains no new term keys, so the Hungarian table does not share its
            // dictionaries.
            Assert.False(en.terms.ContainsKey("plus"));

            var noEnglish = new Dictionary<string, TTSFormatting.LanguageFormat>();
            // When there is no English table to copy from, nothing is added.
            HuLanguage.InjectFormatting(noEnglish);
            Assert.Empty(noEnglish);
        }

        [Fact]
        public void ChatIsSpokenInHungarian()
        {
            // With HungarianChat on, even an explicit "en-US" chat locale resolves to Hungarian.
            Assert.Equal("hu-HU", TTSPronunciation.ResolveLocale("en-US"));
        }

        [Fact]
        public void ModSpeechWithoutLocaleIsSpokenInHungarian()
        {
            var voice = new TTSVoice();
            // An empty locale becomes "hu-HU", the suffix hyphen in "5-ös" is split off, and "Kb."
            // reads as its expansion while 5 reads as "öt".
            voice.StartSpeakingWithHighlight("Kb. 5-ös", false, "");
            Assert.Equal("hu-HU", voice.localeCode);
            Assert.Equal("Kb. 5 ös", voice.text);
            Assert.Equal(Say("körülbelül", "öt", "ös"), voice.phonemes);

            // With an explicit locale the text is left untouched, hyphen and all.
            voice.StartSpeakingWithHighlight("5-ös", false, "en-US");
            Assert.Equal("en-US", voice.localeCode);
            Assert.Equal("5-ös", voice.phonemes);
        }

        [Fact]
        public void SuffixHyphensAreSplitInHungarianTextOnly()
        {
            // A hyphen is split after "50%" but kept between the two words of "jó-rossz".
            Assert.Equal("50% os és jó-rossz", HuLanguage.PrepareText("50%-os és jó-rossz"));
            Assert.True(HuLanguage.IsHungarian("HU_hu"));
            Assert.False(HuLanguage.IsHungarian("hun"));
            Assert.False(HuLanguage.IsHungarian("h"));
        }

        [Fact]
        public void SettingsSwitchedOffInTheConfigFileKeepTheGamesLocale()
        {
            string old = Paths.ConfigPath;
            // A temporary config folder keeps the switched-off settings away from the shared
            // config file.
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllText(Path.Combine(Paths.ConfigPath, "calletra.reppottshu.cfg"),
                "[Voice]\nHungarianChat = false\nHungarianModSpeech = false\n");
            try
            {
                Host.Call(new Plugin(), "Awake");
                Assert.Equal("en-US", TTSPronunciation.ResolveLocale("en-US"));
                var voice = new TTSVoice();
                // With HungarianModSpeech off, a null locale stays null.
                voice.StartSpeakingWithHighlight("5-ös", false, null);
                Assert.Null(voice.localeCode);
                Assert.Equal("5-ös", voice.phonemes);
            }
            finally
            {
                Directory.Delete(Paths.ConfigPath, true);
                Paths.ConfigPath = old;
                // Running Awake again with the original config turns both switches back on for the
                // other tests.
                Host.Call(new Plugin(), "Awake");
            }
        }
    }
}
