// Stand-in for the BepInEx mod loader's configuration file (assembly BepInEx): an ini-style file of
// "[section]" headers and "key = value" lines, read by Bind.
using System;
using System.Globalization;
using System.IO;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;

        public ConfigFile(string path) { this.path = path; }

        // The value the file holds under [section]; a missing entry is written with its
        // description and default, and the default is returned.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string[] lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
            string current = null;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) current = line.Substring(1, line.Length - 2);
                else if (current == section && eq > 0 && !line.StartsWith("#") && line.Substring(0, eq).Trim() == key)
                    return new ConfigEntry<T>((T)Convert.ChangeType(line.Substring(eq + 1).Trim(), typeof(T), CultureInfo.InvariantCulture));
            }
            string header = current == section ? "" : (lines.Length > 0 ? "\n[" : "[") + section + "]\n";
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.AppendAllText(path, header + "# " + description + "\n"
                + key + " = " + Convert.ToString(defaultValue, CultureInfo.InvariantCulture) + "\n");
            return new ConfigEntry<T>(defaultValue);
        }
    }

    public class ConfigEntry<T>
    {
        internal ConfigEntry(T value) { Value = value; }

        public T Value { get; }
    }
}
