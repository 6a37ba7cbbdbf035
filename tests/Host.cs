using System;
using System.IO;
using System.Reflection;
using Xunit;

// The tests swap standard output to read the plug-ins' logs, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Does the host's part: runs a plug-in's private Awake or Start and returns what it logged.
    internal static class Host
    {
        public static string Run(object plugin, string method)
        {
            TextWriter old = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { plugin.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null); }
            finally { Console.SetOut(old); }
            return log.ToString();
        }
    }
}
