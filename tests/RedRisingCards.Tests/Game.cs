using System;
using System.Diagnostics;
using System.IO;
using RedRisingCards.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RedRisingCards.Tests
{
    /// <summary>The plug-in, loaded once per test run as the host loads it; each test asks for an empty arena.</summary>
    internal static class Game
    {
        private static Match match;
        internal static string Root { get; private set; }
        internal static string StartLog { get; private set; }

        internal static Match Arena()
        {
            if (match == null)
            {
                Root = Path.Combine(Path.GetTempPath(), "rr-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
                TextWriter console = Console.Out;
                var log = new StringWriter();
                Console.SetOut(log);
                try { match = Match.Load(Root); }
                finally { Console.SetOut(console); }
                StartLog = log.ToString();
            }
            match.NewArena();
            return match;
        }

        /// <summary>Runs the host program in its own process on a script and a root folder; returns what it printed.</summary>
        internal static string RunHost(string root, string script)
        {
            string host = Path.Combine(AppContext.BaseDirectory, "Host.dll");
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            info.ArgumentList.Add(host);
            info.ArgumentList.Add("-");
            info.ArgumentList.Add(root);
            using Process p = Process.Start(info);
            p.StandardInput.Write(script);
            p.StandardInput.Close();
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }
    }
}
