/*
 * Rewrites display text inside other mods' assemblies by using a rules file next to the plugin and
 * name dictionaries from the Hungarian translation config folder. Awake loads both, then checks
 * every assembly that is already loaded and every assembly loaded later. An assembly whose name
 * matches a rule section gets Harmony patches: a transpiler that swaps known string literals,
 * postfixes that translate returned strings whole or after a separator, and prefixes that
 * translate chosen string arguments. Static text fields listed in a rule are rewritten once Start
 * has run. Every translation goes through the shared names dictionary, which is filled before any
 * patching starts.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Text.RegularExpressions;

namespace ReppoModHU
{
    // Loads after the mod plugins it translates.
    [BepInPlugin("local.reppo.modhu", "ReppoModHU", "1.0.0")]
    [BepInDependency("ImprovedShop", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("Doppelclick.BoomboxCartUpgrade", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("zichen.latejoinnow", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.yanyan.repo.alwaysmap", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        internal static ManualLogSource Log;

        // rule file's ini sections: [AssemblyName] ... a trailing * means prefix match
        private class Rule
        {
            /// <summary>
            /// Section header text as written, possibly ending in '*'; it is used only in log
            /// messages.
            /// </summary>
            public string Assembly;
            public Regex Methods;                                       // @methods (string-consumer patch)
            /// <summary>
            /// Unescaped literal to translation, from plain key=value lines; keys must equal an
            /// ldstr operand exactly.
            /// </summary>
            public readonly Dictionary<string, string> Literals = new Dictionary<string, string>();
            /// <summary>
            /// Method keys in the form "Namespace.Type::Method", with nested types joined by '/',
            /// whose string result is translated as a whole.
            /// </summary>
            public readonly List<string> NamePostfixes = new List<string>();
            /// <summary>
            /// Method key to separator text; only the part of the result after the last separator
            /// is translated.
            /// </summary>
            public readonly Dictionary<string, string> TailNames = new Dictionary<string, string>();
            /// <summary>
            /// Method key to the parameter indices to translate; only 0 to 5 work, one for each
            /// ArgPrefix method.
            /// </summary>
            public readonly Dictionary<string, int[]> ArgPatches = new Dictionary<string, int[]>();
            /// <summary>
            /// Specs in the form "Type::Field" naming static string, string array or string list
            /// fields.
            /// </summary>
            public readonly List<string> Statics = new List<string>();
        }

        /// <summary>
        /// Rule sections keyed by their header, including any trailing '*'.
        /// </summary>
        private static readonly Dictionary<string, Rule> rules = new Dictionary<string, Rule>();
        /// <summary>
        /// Loaded assembly name to its rule; it keeps an assembly from being patched twice and lets
        /// Transpiler find the rule again.
        /// </summary>
        private static readonly Dictionary<string, Rule> byAssembly = new Dictionary<string, Rule>();
        /// <summary>
        /// Source text to translation, shared by every postfix, prefix and static rewrite.
        /// </summary>
        private static readonly Dictionary<string, string> names = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> tailSep = new Dictionary<string, string>();
        /// <summary>
        /// Per-method cache of the separator; a null separator is cached too, so methods without
        /// one skip the key lookup on later calls.
        /// </summary>
        private static readonly Dictionary<MethodBase, string> tailByMethod = new Dictionary<MethodBase, string>();
        private static readonly List<KeyValuePair<Assembly, Rule>> withStatics = new List<KeyValuePair<Assembly, Rule>>();
        /// <summary>
        /// Before Start runs, static fields are only queued in withStatics; after it, a newly
        /// loaded assembly gets them at once.
        /// </summary>
        private static bool started;
        /// <summary>
        /// Count of swapped literals; the Awake log only includes what was patched up to that
        /// moment.
        /// </summary>
        private static int replaced;
        private static Harmony harmony;
        private static readonly char[] CR = new char[] { '\r' };
        private static readonly char[] Comma = new char[] { ',' };

        // assembly name without file extension, * = prefix
        private static Rule FindRule(string asmName)
        {
            // An exact section name wins. Otherwise the first '*' entry in dictionary order whose
            // prefix matches is used, so "[Foo*]" matches "FooBar".
            Rule r;
            if (rules.TryGetValue(asmName, out r)) return r;
            foreach (KeyValuePair<string, Rule> kv in rules)
                if (kv.Key.EndsWith("*") && asmName.StartsWith(kv.Key.Substring(0, kv.Key.Length - 1))) return kv.Value;
            return null;
        }

        private void Awake()
        {
            Log = Logger;
            // Without the rules file nothing is patched and no load handler is added.
            string dir = Path.GetDirectoryName(Info.Location);
            string rulesFile = Path.Combine(dir, "ReppoModHU.txt");
            if (!File.Exists(rulesFile)) { Log.LogWarning("Rules file not found: " + rulesFile); return; }
            LoadRules(rulesFile);
            // Resolves to the Translation/hu/Text folder under the BepInEx config path.
            LoadNames(Path.Combine(BepInEx.Paths.ConfigPath, Path.Combine("Translation", Path.Combine("hu", "Text"))));
            harmony = new Harmony("local.reppo.modhu");
            // The handler is added before the scan, so an assembly loaded during the scan is not
            // missed; the byAssembly check drops duplicates.
            AppDomain.CurrentDomain.AssemblyLoad += (sender, args) => TryPatch(args.LoadedAssembly);
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) TryPatch(asm);
            Log.LogInfo("Hungarian texts patched into mods: " + replaced + " string(s), " + names.Count + " names loaded.");
        }

        private void Start()
        {
            // Applies the statics queued during Awake; later assemblies are handled directly in
            // TryPatch.
            started = true;
            foreach (KeyValuePair<Assembly, Rule> w in withStatics) ApplyStatics(w.Key, w.Value);
        }

        private static void TryPatch(Assembly asm)
        {
            string name;
            // An assembly whose name can't be read is skipped.
            try { name = asm.GetName().Name; } catch (Exception) { return; }
            Rule rule = FindRule(name);
            // Each assembly name is patched at most once, even when both the load event and the
            // startup scan report it.
            if (rule == null || byAssembly.ContainsKey(name)) return;
            byAssembly[name] = rule;
            // A failure is logged, and the statics below are still registered.
            try { PatchAssembly(harmony, asm, rule); }
            catch (Exception e) { Log.LogWarning(rule.Assembly + ": " + e.Message); }

            if (rule.Statics.Count > 0)
            {
                withStatics.Add(new KeyValuePair<Assembly, Rule>(asm, rule));
                if (started) ApplyStatics(asm, rule);
            }
        }

        // \n \t \\ escapes, for the single line text entries
        private static string Unescape(string s)
        {
            // For example "a\nb" becomes 'a', newline, 'b'. Any other escaped character is kept as
            // itself, so "\=" gives "=", and a lone trailing backslash stays.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    if (n == 'n') sb.Append('\n');
                    else if (n == 't') sb.Append('\t');
                    else sb.Append(n);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        // first '=' that isn't escaped
        private static int SplitIndex(string line)
        {
            for (int i = 0; i < line.Length; i++)
            {
                // The character after a backslash is skipped, so in "a\=b=c" the split is at index
                // 4 and the key unescapes to "a=b".
                if (line[i] == '\\') { i++; continue; }
                if (line[i] == '=') return i;
            }
            return -1;
        }

        private static void LoadRules(string path)
        {
            Rule cur = null;
            foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                string line = raw.TrimEnd(CR);
                if (line.Length == 0 || line.StartsWith("#")) continue;
                // A repeated section header replaces the earlier rule of that name.
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    cur = new Rule();
                    cur.Assembly = line.Substring(1, line.Length - 2).Trim();
                    rules[cur.Assembly] = cur;
                    continue;
                }
                // Lines before the first section header are ignored.
                if (cur == null) continue;
                if (line.StartsWith("@methods "))
                {
                    // The pattern is matched against the "Type::Method" keys built in
                    // PatchAssembly.
                    cur.Methods = new Regex(line.Substring(9).Trim());
                    continue;
                }
                if (line.StartsWith("@names "))
                {
                    cur.NamePostfixes.Add(line.Substring(7).Trim());
                    continue;
                }
                if (line.StartsWith("@tailnames "))
                {
                    // The format is the key, then the separator in double quotes, so `@tailnames
                    // Ns.Shop::Label ": "` gives the separator ": ". The key must come before the
                    // first quote.
                    string rest = line.Substring(11);
                    int q = rest.IndexOf('"');
                    int q2 = rest.LastIndexOf('"');
                    if (q > 0 && q2 > q)
                        cur.TailNames[rest.Substring(0, q).Trim()] = Unescape(rest.Substring(q + 1, q2 - q - 1));
                    else Log.LogWarning("Bad @tailnames line: " + line);
                    continue;
                }
                if (line.StartsWith("@args "))
                {
                    string rest = line.Substring(6).Trim();
                    // The last space splits the key from a comma list, so "@args Ns.T::Set 0,2"
                    // gives {0, 2}; a line without a space or with a non-number index lands in the
                    // catch.
                    int lastSpace = rest.LastIndexOf(' ');
                    try
                    {
                        string[] idx = rest.Substring(lastSpace + 1).Split(Comma);
                        int[] indices = new int[idx.Length];
                        for (int i = 0; i < idx.Length; i++) indices[i] = int.Parse(idx[i].Trim());
                        cur.ArgPatches[rest.Substring(0, lastSpace).Trim()] = indices;
                    }
                    catch (Exception) { Log.LogWarning("Bad @args line: " + line); }
                    continue;
                }
                if (line.StartsWith("@statics "))
                {
                    cur.Statics.Add(line.Substring(9).Trim());
                    continue;
                }
                int sep = SplitIndex(line);
                // Lines without '=' or with an empty key are skipped; a later duplicate key
                // overwrites an earlier one.
                if (sep <= 0) continue;
                cur.Literals[Unescape(line.Substring(0, sep))] = Unescape(line.Substring(sep + 1));
            }
        }

        // name dictionaries of the translation folder (r:/sr: rules are skipped)
        private static void LoadNames(string dir)
        {
            // If the folder is missing, names stays empty and TranslateName returns its input
            // unchanged.
            if (!Directory.Exists(dir)) return;
            foreach (string file in Directory.GetFiles(dir, "*.txt"))
            {
                string f = Path.GetFileName(file);
                // Files whose names start with '_' are not read.
                if (f.StartsWith("_")) continue;
                foreach (string raw in File.ReadAllLines(file, Encoding.UTF8))
                {
                    string line = raw.TrimEnd(CR);
                    if (line.Length == 0 || line.StartsWith("//") || line.StartsWith("r:") || line.StartsWith("sr:")) continue;
                    int sep = SplitIndex(line);
                    if (sep <= 0) continue;
                    string key = Unescape(line.Substring(0, sep));
                    // The first definition of a key is kept across all files, in the order
                    // GetFiles returns them.
                    if (!names.ContainsKey(key)) names[key] = Unescape(line.Substring(sep + 1));
                }
            }
        }

        // whole text, then without surrounding whitespace with the padding kept
        internal static string TranslateName(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            string r;
            if (names.TryGetValue(s, out r)) return r;
            string trimmed = s.Trim();
            // For example "  Apple " with "Apple" mapped to "Alma" gives "  Alma ", keeping the
            // padding.
            if (trimmed != s && names.TryGetValue(trimmed, out r)) return s.Replace(trimmed, r);
            return s;
        }

        private static IEnumerable<Type> SafeTypes(Assembly asm)
        {
            // If some types fail to load, the types that did load are still returned.
            try { return asm.GetTypes(); }
            catch (ReflectionTypeLoadException ex)
            {
                List<Type> t = new List<Type>();
                foreach (Type x in ex.Types) if (x != null) t.Add(x);
                return t;
            }
        }

        private static void PatchAssembly(Harmony harmony, Assembly asm, Rule rule)
        {
            // The handlers are looked up by name, so renaming Transpiler, NamePostfix, TailPostfix
            // or the ArgPrefix methods stops patching.
            HarmonyMethod transpiler = new HarmonyMethod(typeof(Plugin).GetMethod("Transpiler", BindingFlags.Static | BindingFlags.Public));
            HarmonyMethod namePost = new HarmonyMethod(typeof(Plugin).GetMethod("NamePostfix", BindingFlags.Static | BindingFlags.Public));
            HarmonyMethod tailPost = new HarmonyMethod(typeof(Plugin).GetMethod("TailPostfix", BindingFlags.Static | BindingFlags.Public));
            int count = 0;

            foreach (Type type in SafeTypes(asm))
            {
                // '+' becomes '/' so nested type names match the key format used in the rules
                // file.
                string tname = (type.FullName ?? type.Name).Replace('+', '/');
                MethodInfo[] ms;
                try { ms = type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static); }
                catch (Exception) { continue; }
                foreach (MethodInfo m in ms)
                {
                    // Abstract and open generic methods have no body that can be patched.
                    if (m.IsAbstract || m.ContainsGenericParameters) continue;
                    string key = tname + "::" + m.Name;
                    HarmonyMethod postfix = null;
                    HarmonyMethod bodyTranspiler = null;

                    // the method is the name producer: result postfix, translated whole
                    if (m.ReturnType == typeof(string))
                    {
                        // When a method is listed under both @names and @tailnames, @names wins.
                        if (rule.NamePostfixes.Contains(key)) postfix = namePost;
                        else
                        {
                            string sep;
                            if (rule.TailNames.TryGetValue(key, out sep)) { tailSep[key] = sep; postfix = tailPost; }
                        }
                    }

                    // translated input argument
                    List<HarmonyMethod> preList = new List<HarmonyMethod>();
                    int[] argIdx;
                    if (rule.ArgPatches.TryGetValue(key, out argIdx))
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        foreach (int a in argIdx)
                        {
                            // An index above 5 finds no ArgPrefix method and is reported, as is an
                            // index past the parameter count or a parameter that isn't a string.
                            MethodInfo pfix = typeof(Plugin).GetMethod("ArgPrefix" + a, BindingFlags.Static | BindingFlags.Public);
                            if (pfix == null || a >= ps.Length || ps[a].ParameterType != typeof(string))
                            { Log.LogWarning("@args: parameter " + a + " of " + key + " is not a text parameter."); continue; }
                            preList.Add(new HarmonyMethod(pfix));
                        }
                    }

                    // methods matched by @methods that load a known default literal: literals replaced in the body
                    if (rule.Methods != null && rule.Methods.IsMatch(key) && UsesKnownLiteral(m, rule)) bodyTranspiler = transpiler;

                    if (preList.Count == 0 && postfix == null && bodyTranspiler == null) continue;
                    try
                    {
                        // The first prefix goes in with the postfix and transpiler; each further
                        // prefix is added by a separate Patch call.
                        harmony.Patch(m, prefix: preList.Count > 0 ? preList[0] : null,
                            postfix: postfix, transpiler: bodyTranspiler);
                        for (int i = 1; i < preList.Count; i++)
                            harmony.Patch(m, preList[i], null, null);
                        // Counts methods, not individual patches.
                        count++;
                    }
                    catch (Exception e) { Log.LogWarning("Text patch failed " + key + ": " + e.Message); }
                }
            }
            Log.LogInfo(rule.Assembly + " (" + asm.GetName().Name + "): patched " + count + " method(s).");
        }

        private static string KeyOf(MethodBase m)
        {
            Type t = m.DeclaringType;
            // Must build the same key format as PatchAssembly, or TailPostfix won't find the
            // separator in tailSep.
            return (t == null ? "" : (t.FullName ?? t.Name).Replace('+', '/')) + "::" + m.Name;
        }

        private static void ApplyStatics(Assembly asm, Rule rule)
        {
            int done = 0;
            foreach (string spec in rule.Statics)
            {
                try
                {
                    // The last "::" splits type from field, and '/' goes back to '+' for the
                    // runtime nested-type name.
                    int sep = spec.LastIndexOf("::", StringComparison.Ordinal);
                    Type t = sep > 0 ? asm.GetType(spec.Substring(0, sep).Replace('/', '+'), false) : null;
                    FieldInfo f = t == null ? null : t.GetField(spec.Substring(sep + 2),
                        BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                    if (f == null) { Log.LogWarning("Static field not found: " + spec); continue; }
                    object val = f.GetValue(null);
                    string s = val as string;
                    if (s != null) { f.SetValue(null, TranslateName(s)); done++; continue; }
                    IList<string> list = val as IList<string>;
                    // A null value, or a read-only list, is reported as not text; string[] is
                    // accepted regardless of IsReadOnly because its elements can still be assigned
                    // in place.
                    if (list == null || (list.IsReadOnly && !(val is string[]))) { Log.LogWarning("Static field is not text: " + spec); continue; }
                    for (int i = 0; i < list.Count; i++) list[i] = TranslateName(list[i]);
                    // Counts fields, not list elements.
                    done++;
                }
                catch (Exception e) { Log.LogWarning("Static " + spec + ": " + e.Message); }
            }
            Log.LogInfo(rule.Assembly + ": translated " + done + " static text field(s).");
        }

        // method body search for a known default literal
        private static bool UsesKnownLiteral(MethodBase m, Rule rule)
        {
            MethodBody body;
            try { body = m.GetMethodBody(); }
            catch (Exception) { return false; }
            // Methods without an IL body, such as extern ones, are never transpiled.
            if (body == null) return false;
            byte[] il = body.GetILAsByteArray();
            if (il == null) return false;
            // Raw bytes are scanned for the ldstr opcode followed by a 4-byte token whose top byte
            // marks a user-string token. A stray match whose token can't be resolved is swallowed,
            // and an extra match only attaches a transpiler that changes real ldstr instructions
            // alone.
            for (int i = 0; i + 4 < il.Length; i++)
            {
                if (il[i] != OpCodes.Ldstr.Value) continue;
                int token = BitConverter.ToInt32(il, i + 1);
                if ((token >> 24) != 0x70) continue;
                try
                {
                    string s = m.Module.ResolveString(token);
                    if (rule.Literals.ContainsKey(s)) return true;
                }
                catch (Exception) { }
            }
            return false;
        }

        // the literal goes into a config definition: a config file is not display (the setting name and key must not change)
        private static bool FeedsConfig(List<CodeInstruction> list, int index)
        {
            // Looks at most 14 instructions past the literal. For example, ldstr "General"
            // followed by a call to ConfigFile.Bind keeps the original text, so the setting's
            // section and key names stay unchanged.
            for (int i = index + 1; i < list.Count && i <= index + 14; i++)
            {
                MethodBase c = list[i].operand as MethodBase;
                if (c == null || c.DeclaringType == null) continue;
                // Only the simple type name is compared, so any type called ConfigFile or Row
                // matches, whatever its namespace.
                string t = c.DeclaringType.Name;
                if (c.Name == "Bind" && t == "ConfigFile") return true;
                if (c.Name == ".ctor" && (t == "ConfigDefinition" || t == "ConfigDescription" || t == "Row")) return true;
                if (c.Name == "NewI18N") return true;
            }
            return false;
        }

        public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            List<CodeInstruction> list = new List<CodeInstruction>(instructions);
            Rule rule;
            // The rule is found by the assembly name TryPatch registered in byAssembly.
            if (original == null || !byAssembly.TryGetValue(original.DeclaringType.Assembly.GetName().Name, out rule))
                return list;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].opcode != OpCodes.Ldstr) continue;
                string literal = list[i].operand as string;
                if (literal != null)
                {
                    string hu;
                    // Literals found in the table but feeding a config call are left as they are.
                    if (rule.Literals.TryGetValue(literal, out hu) && !FeedsConfig(list, i)) { list[i].operand = hu; replaced++; }
                }
            }
            return list;
        }

        public static void NamePostfix(ref string __result)
        {
            // Null or empty results come back unchanged through TranslateName.
            __result = TranslateName(__result);
        }

        // the method builds one 'left separator right' display string: only the right value is cut out
        public static void TailPostfix(MethodBase __originalMethod, ref string __result)
        {
            if (__result == null || __originalMethod == null) return;
            string sep;
            if (!tailByMethod.TryGetValue(__originalMethod, out sep))
            {
                tailSep.TryGetValue(KeyOf(__originalMethod), out sep);
                tailByMethod[__originalMethod] = sep;
            }
            if (string.IsNullOrEmpty(sep)) return;
            // With separator ": ", "Price: Apple" splits after the last ": ", "Apple" becomes
            // "Alma", and the result is "Price: Alma".
            int at = __result.LastIndexOf(sep, StringComparison.Ordinal);
            if (at < 0) return;
            string old = __result.Substring(at + sep.Length);
            string hu = TranslateName(old);
            // The result is rebuilt only when the right-hand part actually changed.
            if (hu != old) __result = __result.Substring(0, at + sep.Length) + hu;
        }

        // one prefix per argument index, looked up by name
        public static void ArgPrefix0(ref string __0) { __0 = TranslateName(__0); }
        /// <summary>
        /// Harmony binds __N to the Nth parameter by position, and the ref write replaces the value
        /// the method receives.
        /// </summary>
        public static void ArgPrefix1(ref string __1) { __1 = TranslateName(__1); }
        public static void ArgPrefix2(ref string __2) { __2 = TranslateName(__2); }
        public static void ArgPrefix3(ref string __3) { __3 = TranslateName(__3); }
        public static void ArgPrefix4(ref string __4) { __4 = TranslateName(__4); }
        public static void ArgPrefix5(ref string __5) { __5 = TranslateName(__5); }
    }
}
