/*
 * These tests check a plug-in that reads a rules file and patches other mods' methods so their
 * English literals, names and static texts come out in Hungarian, using ExampleMod's Shop as the
 * patched mod. The three static fields run the plug-in in loader order and capture each step's
 * log, because static initializers run top to bottom. Awake therefore runs before ExampleMod
 * exists and can patch nothing in it. The patching only appears once the assembly loads, and
 * static fields are only handled by Start. Each test then reads one of these logs or calls the
 * already patched Shop.
 */
using System.IO;
using System.Reflection;
using ExampleMod;
using ReppoModHU;
using Xunit;

namespace Tests
{
    public class ModHUTests
    {
        // The plug-in as the mod loader joins it: Awake, then the stand-in mod loads, then Start.
        private static readonly Plugin plugin = new Plugin();
        private static readonly string AwakeLog = Host.Call(plugin, "Awake");
        /// <summary>
        /// Patching shows up in this log and not in AwakeLog, which is what shows the plug-in
        /// reacts to assemblies loaded after Awake.
        /// </summary>
        private static readonly string LoadLog = Host.Log(() => Assembly.Load("ExampleMod"));
        private static readonly string StartLog = Host.Call(plugin, "Start");

        // Runs before a test's body is compiled, so the mod's assembly loads after Awake.
        public ModHUTests()
        {
            // Reading StartLog makes sure all three static initializers have run, in order, before
            // any test body starts.
            Assert.NotNull(StartLog);
        }

        [Fact]
        public void AwakeLoadsRulesAndNamesAndPatchesModsLoadedLater()
        {
            // The 0 strings is expected because no mod is loaded yet, while the 6 names come
            // straight from the rules file.
            Assert.Contains("Hungarian texts patched into mods: 0 string(s), 6 names loaded.", AwakeLog);
            Assert.Contains("ExampleMod (ExampleMod): patched 6 method(s).", LoadLog);
        }

        [Fact]
        public void AwakeWithoutRulesFileWarnsAndPatchesNothing()
        {
            string rules = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "ReppoModHU.txt");
            // The rules file is renamed rather than deleted, and the finally block renames it back
            // so the other tests still find it.
            File.Move(rules, rules + ".off");
            try
            {
                string log = Host.Call(new Plugin(), "Awake");
                Assert.Contains("Rules file not found: " + rules, log);
                Assert.DoesNotContain("patched", log);
            }
            finally { File.Move(rules + ".off", rules); }
        }

        [Fact]
        public void LiteralsAreReplacedButConfigKeysStayEnglish()
        {
            var shop = new Shop();
            Assert.Equal("Eladás", shop.SellButton());
            Assert.Equal("Üdv!\nÁrfolyam: 1 arany = 10 ezüst", shop.Greeting());
            // The config file is deleted so that Awake writes it afresh, and the key found there
            // is still the English "Sell" even though SellButton now returns the Hungarian text.
            string cfg = Path.Combine(BepInEx.Paths.ConfigPath, "example.shop.cfg");
            File.Delete(cfg);
            Host.Call(shop, "Awake");
            Assert.Contains("Sell = F", File.ReadAllText(cfg));
        }

        [Fact]
        public void NamesAreTranslatedWholeWithTheirPadding()
        {
            // The two leading spaces survive because the name is matched whole and its padding is
            // put back around the translation.
            Assert.Equal("  Régi lámpás", new Shop().ItemName());
        }

        [Fact]
        public void TailNamesTranslateOnlyAfterTheLastSeparator()
        {
            // Only the part after the last separator is looked up, so "Note: Old lantern" keeps
            // "Note: " and translates the rest. "Old lantern!" stays English because the trailing
            // "!" keeps it from matching a name exactly.
            Assert.Equal("Bought: Note: Régi lámpás", new Shop().Bought("Note: Old lantern"));
            Assert.Equal("Bought: Old lantern!", new Shop().Bought("Old lantern!"));
        }

        [Fact]
        public void TextArgumentsAreTranslatedBeforeTheMethodRuns()
        {
            var shop = new Shop();
            shop.AddToCart("Old lantern", 2);
            Assert.Equal("2 x Régi lámpás", shop.Cart);
            // The int at index 1 cannot be translated, so the rules line that names it is reported
            // in the load log rather than stopping the patch.
            Assert.Contains("@args: parameter 1 of ExampleMod.Shop::AddToCart is not a text parameter.", LoadLog);
        }

        [Fact]
        public void StaticTextsAreTranslatedAtStart()
        {
            // Static texts are left alone at load time and are only translated in Start. Ranks
            // keeps "Rookie" because it is not a text field, and Owner is only reported because it
            // does not exist.
            Assert.DoesNotContain("static text field", LoadLog);
            Assert.Contains("ExampleMod: translated 3 static text field(s).", StartLog);
            Assert.Equal("Tárgybolt", Shop.Title);
            Assert.Equal(new[] { "Fegyverek", "Fejlesztések" }, Shop.Categories);
            Assert.Equal("Add el, amit nem bírsz vinni", Shop.Tips[0]);
            Assert.Equal("Rookie", Shop.Ranks[0]);
            Assert.Contains("Static field is not text: ExampleMod.Shop::Ranks", StartLog);
            Assert.Contains("Static field not found: ExampleMod.Shop::Owner", StartLog);
        }

        [Fact]
        public void SectionsMatchExactlyFirstThenByPrefixAndPatchOnce()
        {
            Assert.Contains("Bad @tailnames line: @tailnames ExampleMod.Shop::Bought", AwakeLog);
            Assert.Contains("Bad @args line: @args ExampleMod.Shop::AddToCart first", AwakeLog);
            Assert.Equal("Eladás", new Shop().SellButton());
            // "ExampleTools" finds a section, but "Exampl", which only begins like one, finds
            // none.
            Assert.NotNull(Host.CallStatic(typeof(Plugin), "FindRule", "ExampleTools"));
            Assert.Null(Host.CallStatic(typeof(Plugin), "FindRule", "Exampl"));
            // Calling TryPatch again on the already patched assembly logs nothing, so the methods
            // are not patched twice.
            Assert.Empty(Host.Log(() => Host.CallStatic(typeof(Plugin), "TryPatch", typeof(Shop).Assembly)));
        }
    }
}
