// The start: does the host's part for both plug-ins, as the mod loader and the game would, then
// speaks the text given on the command line and shows the stand-in mod's texts.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;

internal static class Program
{
    private static void Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("usage: dotnet run --project example -- TEXT [LOCALE]");
            return;
        }
        // Created as the mod loader does; Awake on each, then Start where a plug-in has it.
        var plugins = new BaseUnityPlugin[] { new ReppoTTSHU.Plugin(), new ReppoModHU.Plugin() };
        foreach (BaseUnityPlugin plugin in plugins) Call(plugin, "Awake");
        foreach (BaseUnityPlugin plugin in plugins) Call(plugin, "Start");

        TTSPronunciation.BuildLanguages();
        TTSFormatting.BuildLanguages();

        var voice = new TTSVoice();
        voice.StartSpeakingWithHighlight(args[0], false, args.Length > 1 ? args[1] : null);
        Show("Mod speech", voice);
        voice.StartSpeakingWithHighlight(args[0], false, TTSPronunciation.ResolveLocale("en-US"));
        Show("Chat", voice);

        TTSFormatting.LanguageFormat hu = TTSFormatting.languages["hu"];
        Console.WriteLine("Formatting (hu): decimal mark '" + hu.decimalMark + "', month 3: " + hu.months[2]
            + ", " + string.Format(hu.measures["kg"]["other"], 5) + ", " + string.Format(hu.measures["USD"]["other"], 5));

        ShowMod();
    }

    private static void Call(object plugin, string method)
    {
        MethodInfo m = plugin.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic);
        if (m != null) m.Invoke(plugin, null);
    }

    private static void Show(string what, TTSVoice voice)
    {
        Console.WriteLine(what + ": locale " + voice.localeCode + ", text \"" + voice.text + "\"");
        Console.WriteLine("  phonemes: " + voice.phonemes);
    }

    // Kept apart so the stand-in mod's assembly loads only now, after the plug-ins started.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void ShowMod()
    {
        var shop = new ExampleMod.Shop();
        Call(shop, "Awake");
        shop.AddToCart("Old lantern", 2);
        Console.WriteLine("ExampleMod: " + ExampleMod.Shop.Title + " | " + string.Join(", ", ExampleMod.Shop.Categories)
            + " | " + ExampleMod.Shop.Tips[0] + " | " + ExampleMod.Shop.Ranks[0]);
        Console.WriteLine("  " + shop.SellButton() + " (key " + shop.SellKey.Value + ") | " + shop.ItemName().Trim()
            + " | " + shop.Bought("Old lantern") + " | " + shop.Cart);
        Console.WriteLine("  " + shop.Greeting().Replace("\n", " / "));
    }
}
