/*
 * Runs as a BepInEx plugin that binds two toggles and uses Harmony to patch the TTS classes so
 * Hungarian is accepted as a locale. It calls HuLanguage's pronunciation and formatting injection
 * now and again whenever those tables are rebuilt, forces the chat locale to hu-HU, and defaults
 * unlabeled speech to Hungarian.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace ReppoTTSHU
{
    [BepInPlugin(GUID, "ReppoTTSHU", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "calletra.reppottshu";
        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> HungarianChat;
        internal static ConfigEntry<bool> HungarianModSpeech;

        private void Awake()
        {
            Log = Logger;
            HungarianChat = Config.Bind("Voice", "HungarianChat", true,
                "Your chat messages are spoken with Hungarian pronunciation for everyone " +
                "who has this mod. Start a message with [en] to have it read in English.");
            HungarianModSpeech = Config.Bind("Voice", "HungarianModSpeech", true,
                "Speech from mods that do not give a language (for example EnemyTTS monster " +
                "lines) uses Hungarian pronunciation.");
            // A failed lookup or patch is logged instead of thrown, so the game still loads.
            // Patches applied before the failure stay in place.
            try
            {
                Installer.Apply(new Harmony(GUID));
                Log.LogInfo("Hungarian TTS pronunciation ready.");
            }
            catch (Exception e)
            {
                Log.LogError("ReppoTTSHU could not start: " + e);
            }
        }
    }

    public static class Installer
    {
        public static void Apply(Harmony h)
        {
            Type pron = typeof(TTSPronunciation);
            Type fmt = typeof(TTSFormatting);

            h.Patch(Need(pron, "SupportedLocaleCodeGet", null),
                postfix: new HarmonyMethod(typeof(Patches), "SupportedPostfix"));
            h.Patch(Need(pron, "BuildLanguages", null),
                postfix: new HarmonyMethod(typeof(Patches), "PronunciationBuilt"));
            h.Patch(Need(fmt, "BuildLanguages", null),
                postfix: new HarmonyMethod(typeof(Patches), "FormattingBuilt"));
            h.Patch(Need(pron, "ResolveLocale", null),
                prefix: new HarmonyMethod(typeof(Patches), "ResolvePrefix"));
            h.Patch(Need(typeof(TTSVoice), "StartSpeakingWithHighlight",
                    new[] { typeof(string), typeof(bool), typeof(string) }),
                prefix: new HarmonyMethod(typeof(Patches), "SpeakPrefix"));

            // The postfixes only fire on later rebuilds, so tables that already exist are given
            // the injection directly here.
            HuLanguage.InjectPronunciation();
            HuLanguage.InjectFormatting(
                HuLanguage.LanguagesField(fmt).GetValue(null) as System.Collections.IDictionary);
        }

        private static MethodInfo Need(Type t, string name, Type[] args)
        {
            // With args null, the lookup is by name alone, as done for the first four patch
            // targets.
            MethodInfo m = args == null
                ? AccessTools.Method(t, name)
                : AccessTools.Method(t, name, args);
            if (m == null)
            {
                throw new MissingMethodException(t.Name, name);
            }
            return m;
        }
    }

    public static class Patches
    {
        public static void SupportedPostfix(string localeCode, ref string __result)
        {
            // Runs only when the original lookup found no match. Example: " HU_hu" becomes
            // "hu-hu", which starts with "hu-" and so maps to "hu-HU"; "hungary" does not match.
            if (__result != null || string.IsNullOrEmpty(localeCode))
            {
                return;
            }
            string s = localeCode.Trim().Replace('_', '-').ToLowerInvariant();
            if (s == "hu" || s.StartsWith("hu-"))
            {
                __result = "hu-HU";
            }
        }

        public static void PronunciationBuilt()
        {
            HuLanguage.InjectPronunciation();
        }

        public static void FormattingBuilt(object __result)
        {
            HuLanguage.InjectFormatting(__result as System.Collections.IDictionary);
        }

        public static void ResolvePrefix(ref string _localeCode)
        {
            // A null entry means Awake has not bound the config yet, and the setting is then
            // treated as enabled.
            if (Plugin.HungarianChat == null || Plugin.HungarianChat.Value)
            {
                _localeCode = "hu-HU";
            }
        }

        public static void SpeakPrefix(ref string text, ref string localeCode)
        {
            // This default is applied first, so the IsHungarian check below also sees it.
            if (string.IsNullOrEmpty(localeCode) &&
                (Plugin.HungarianModSpeech == null || Plugin.HungarianModSpeech.Value))
            {
                localeCode = "hu-HU";
            }
            // Only text whose final locale counts as Hungarian is passed through PrepareText.
            if (HuLanguage.IsHungarian(localeCode))
            {
                text = HuLanguage.PrepareText(text);
            }
        }
    }
}
