// Stand-in for UnboundLib's networking and game-mode hooks. Offline there is no one else:
// RPC_Others reaches nobody. GameModeManager keeps the hooks; the game stand-in runs every hook
// of a name, each coroutine to its end, when that moment comes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnboundLib {
    public static class NetworkingManager {
        public static void RPC_Others(Type targetType, string methodName, params object[] data) {
            if (Photon.Pun.PhotonNetwork.OfflineMode || !Photon.Pun.PhotonNetwork.InRoom) return;
            // A room needs a server that is not here: nothing is sent.
        }
    }
}

namespace UnboundLib.Networking {
    [AttributeUsage(AttributeTargets.Method)]
    public class UnboundRPC : Attribute { }
}

namespace UnboundLib.GameModes {
    public interface IGameModeHandler { string Name { get; } }

    public static class GameModeHooks {
        public const string HookBattleStart = "BattleStart";
        public const string HookPointEnd = "PointEnd";
    }

    public static class GameModeManager {
        private static readonly Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>> Hooks = new Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>>();
        public static IGameModeHandler CurrentHandler { get; set; }

        public static void AddHook(string key, Func<IGameModeHandler, IEnumerator> action) {
            if (!Hooks.TryGetValue(key, out var list)) Hooks[key] = list = new List<Func<IGameModeHandler, IEnumerator>>();
            list.Add(action);
        }

        /// <summary>Runs every hook of that name, each to its end (nested enumerators included).</summary>
        public static void TriggerHook(string key) {
            if (!Hooks.TryGetValue(key, out var list)) return;
            foreach (var hook in list.ToArray()) {
                var stack = new Stack<IEnumerator>();
                stack.Push(hook(CurrentHandler));
                while (stack.Count > 0) {
                    if (!stack.Peek().MoveNext()) { stack.Pop(); continue; }
                    if (stack.Peek().Current is IEnumerator nested) stack.Push(nested);
                }
            }
        }
    }
}
