// The host example: loads the plug-in as the loader does and plays a match script.
// Usage: dotnet run --project host -- SCRIPT [ROOT]   (SCRIPT may be - for standard input)
using System;
using System.IO;

namespace RedRisingCards.Host {
    public static class Program {
        public static int Main(string[] args) {
            if (args.Length < 1) {
                Console.Error.WriteLine("usage: Host SCRIPT [ROOT]");
                return 2;
            }
            string root = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "rr-host-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Console.WriteLine("root: " + Path.GetFullPath(root));
            Match match = Match.Load(root);
            TextReader script = args[0] == "-" ? Console.In : new StreamReader(args[0]);
            match.Run(script, Console.Out);
            return 0;
        }
    }
}
