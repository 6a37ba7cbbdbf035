using System;
using System.IO;
using System.Reflection;
using Xunit;

// The tests swap standard output to read the plug-ins' logs, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Does the host's part: runs a plug-in's private Awake or Start, or loads a mod, and returns
    // what was logged meanwhile.
    internal static class Host
    {
        public static string Log(Action action)
        {
            TextWriter old = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { action(); }
            finally { Console.SetOut(old); }
            return log.ToString();
        }

        public static string Call(object plugin, string method)
        {
            return Log(() => plugin.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null));
        }

        public static object CallStatic(Type type, string method, params object[] args)
        {
            return type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);
        }
    }
}
