// Stand-in for the BepInEx mod loader's log (assembly BepInEx): each message is one line on
// standard output with its level and the plug-in's name.
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string name;

        public ManualLogSource(string sourceName) { name = sourceName; }

        public void LogInfo(object data) { Write("Info", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogError(object data) { Write("Error", data); }

        private void Write(string level, object data)
        {
            Console.WriteLine("[" + level + ": " + name + "] " + data);
        }
    }
}
