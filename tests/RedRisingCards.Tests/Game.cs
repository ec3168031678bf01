using System;
using System.Diagnostics;
using System.IO;
using RedRisingCards.Host;
using UnityEngine;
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

        /// <summary>
        /// A thick floor (top at y -1.5), the owner at x -4 and a foe at foeX, both standing and
        /// aiming right; the foe can take 1000 damage.
        /// </summary>
        internal static (Match match, Player me, Player foe) Duel(float foeX, params string[] cards)
        {
            Match match = Arena();
            match.AddGround(0f, -4f, 80f, 5f);
            Player me = match.AddPlayer(-4f, 0f);
            Player foe = match.AddPlayer(foeX, 0f);
            foreach (string card in cards) match.Pick(me, card);
            World.Advance(0.5f);
            foe.data.maxHealth = foe.data.health = 1000f;
            match.Aim(me, 1f, 0f);
            return (match, me, foe);
        }

        /// <summary>Puts the player back at x on the floor, at rest.</summary>
        internal static void Place(Player p, float x)
        {
            p.transform.position = new UnityEngine.Vector3(x, -0.8f, 0f);
            p.data.playerVel.AddForce(-p.data.playerVel.Velocity * PlayerVelocity.Mass, UnityEngine.ForceMode2D.Impulse);
        }

        /// <summary>Jumps, then blocks in the air while holding down (the Iron Rain dive).</summary>
        internal static void Slam(Match match, Player me)
        {
            match.Jump(me);
            World.Advance(0.4f);
            match.Move(me, 0f, -1f);
            match.Block(me);
        }

        internal static float Lost(Player p) => p.data.maxHealth - p.data.health;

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
