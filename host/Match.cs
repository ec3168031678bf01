// The game's part of a match, for the host example and the tests: lays out the game folder,
// starts the plug-ins through the loader's Chainloader, builds the arena and players, and runs
// the match commands frame by frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnityEngine;

namespace RedRisingCards.Host {
    /// <summary>
    /// Holds one match per process. The arena's pieces are parented to map, and Run sends its
    /// command output to output.
    /// </summary>
    public sealed class Match {
        /// <summary>
        /// The single instance that Load creates. Later Load calls return it and ignore their root
        /// argument.
        /// </summary>
        private static Match loaded;
        private Map map;
        /// <summary>
        /// Stays on the console until Run replaces it. Execute writes every command's result here.
        /// </summary>
        private TextWriter output = Console.Out;

        /// <summary>Starts the game and the plug-ins once per process, then runs the first frame (Start).</summary>
        public static Match Load(string root) {
            // A repeated Load does not call NewArena again, so players and pieces from earlier
            // scripts remain.
            if (loaded != null) return loaded;
            // Must come before Chainloader.Start, because each plug-in's constructor opens its
            // config file under Paths.ConfigPath.
            Paths.SetRoot(root);
            var game = new GameObject("Game");
            UnityEngine.Object.DontDestroyOnLoad(game);
            game.AddComponent<PlayerManager>();
            game.AddComponent<CardChoice>();
            game.AddComponent<MapManager>();
            game.AddComponent<TimeHandler>();
            // The Chainloader walks the assemblies in this order, so MapsExtended's plug-ins are
            // added before this mod's.
            Chainloader.Start(new[] { typeof(MapsExt.MapsExtended).Assembly, typeof(Plugin).Assembly });
            loaded = new Match();
            // Subscribed before the first frame, so one-frame flags are reset from the very first
            // frame onward.
            World.FrameEnded += loaded.ClearOneFrameInputs;
            World.Frame();
            loaded.NewArena();
            return loaded;
        }

        /// <summary>An empty arena: no players, no map pieces, no bullets.</summary>
        public void NewArena() {
            // Only the player list and the world are reset. The old Map object is not destroyed
            // here.
            PlayerManager.instance.players.Clear();
            World.Clear();
            map = new GameObject("Map").AddComponent<Map>();
            // The carving code reads MapManager.instance.currentMap.Map, so it carves this new
            // map's pieces.
            MapManager.instance.currentMap.Map = map;
        }

        public IReadOnlyList<Player> Players => PlayerManager.instance.players;

        public GameObject AddGround(float x, float y, float w, float h) {
            // The name uses the current child count: "Ground 0", then "Ground 1", and so on.
            var piece = new GameObject("Ground " + map.transform.childCount);
            piece.transform.SetParent(map.transform, false);
            piece.transform.position = new Vector3(x, y, 0f);
            // The scale sets the piece's extent. Together with the position, it puts the piece's
            // centre at (x, y).
            piece.transform.localScale = new Vector3(w, h, 1f);
            piece.AddComponent<BoxCollider2D>();
            piece.AddComponent<SpriteRenderer>().color = new Color(0.2f, 0.2f, 0.2f);
            return piece;
        }

        /// <summary>
        /// With no team given, each player gets the current player count as its team: the first
        /// player is team 0 and the second is team 1.
        /// </summary>
        public Player AddPlayer(float x, float y, int team = -1) =>
            PlayerManager.instance.SpawnPlayer(new Vector2(x, y), team < 0 ? PlayerManager.instance.players.Count : team);

        /// <summary>
        /// Matches card names without regard to case and takes the first match. Returns null when
        /// no card matches, and Pick and Draw then throw.
        /// </summary>
        public static CardInfo Card(string title) =>
            CardChoice.instance.cards.FirstOrDefault(c => string.Equals(c.cardName, title, StringComparison.OrdinalIgnoreCase));

        public void Pick(Player player, string title) {
            CardInfo card = Card(title) ?? throw new ArgumentException("no card '" + title + "'");
            CardChoice.Pick(player, card);
        }

        /// <summary>A new hand for that player after the game's pause between hands.</summary>
        public List<string> Offer(Player player, int count = 5) {
            // Lets 1.1 seconds pass first, so the deal falls after the pause between hands. A
            // dealt slot with no object is listed as "(none)".
            World.Advance(1.1f);
            return CardChoice.instance.DealHand(player.playerID, 1, count)
                .Select(go => go != null ? go.GetComponent<CardInfo>().cardName : "(none)").ToList();
        }

        // One-frame inputs (a press, a release) last for the frame they were given in.
        private void ClearOneFrameInputs() {
            foreach (Player p in Players) {
                if (p == null) continue;
                GeneralInput input = p.data.input;
                input.shootWasPressed = input.shootWasReleased = input.jumpWasPressed = input.shieldWasPressed = false;
            }
        }

        /// <summary>Holds fire for the given time (at least one frame), then releases it.</summary>
        public void Fire(Player p, float seconds = 0f) {
            GeneralInput input = p.data.input;
            // The first frame sees both the press and the hold.
            input.shootWasPressed = input.shootIsPressed = true;
            World.Frame();
            // With seconds 0.5, fire stays held for the first frame and then for a further 0.5
            // minus FrameTime. Any value up to FrameTime holds it for that one frame only.
            if (seconds > World.FrameTime) World.Advance(seconds - World.FrameTime);
            input.shootIsPressed = false;
            input.shootWasReleased = true;
            // One extra frame so the release is seen.
            World.Frame();
        }

        public void Block(Player p) { p.data.input.shieldWasPressed = true; World.Frame(); }
        public void Jump(Player p) { p.data.input.jumpWasPressed = true; World.Frame(); }
        /// <summary>
        /// Normalised: "aim 0 3 4" gives (0.6, 0.8).
        /// </summary>
        public void Aim(Player p, float x, float y) => p.data.input.aimDirection = new Vector3(x, y, 0f).normalized;
        /// <summary>
        /// Not normalised and not reset each frame. The direction stays until another move sets it.
        /// </summary>
        public void Move(Player p, float x, float y) => p.data.input.direction = new Vector3(x, y, 0f);
        /// <summary>
        /// The damage is a downward vector whose length is the amount, applied at the player's own
        /// position.
        /// </summary>
        public void Hurt(Player p, float damage) => p.data.healthHandler.CallTakeDamage(Vector2.down * damage, p.transform.position, null, null, true);
        /// <summary>
        /// Fires whatever handlers are registered for the battle-start hook.
        /// </summary>
        public void Battle() => GameModeManager.TriggerHook(GameModeHooks.HookBattleStart);
        public void Point() => GameModeManager.TriggerHook(GameModeHooks.HookPointEnd);

        /// <summary>Draws the card's face and returns its lines: title, description and stat rows with font sizes.</summary>
        public List<string> Draw(string title) {
            CardInfo card = Card(title) ?? throw new ArgumentException("no card '" + title + "'");
            CardInfoDisplayer face = CardInfoDisplayer.Create(card);
            face.DrawCard(card.cardStats, card.cardName, card.cardDestription, null, false);
            var lines = new List<string> {
                $"title \"{face.nameText.text}\" size {F(face.nameText.fontSize)}",
                $"description \"{face.effectText.text}\" size {F(face.effectText.fontSize)}",
            };
            // The description text sits in the same grid, so it is skipped. Every other row must
            // hold at least two texts, a label and then a value.
            foreach (Transform row in face.grid.transform) {
                if (row == face.effectText.transform) continue;
                var texts = row.GetComponentsInChildren<TMPro.TMP_Text>();
                lines.Add($"stat \"{texts[0].text}\" size {F(texts[0].fontSize)} | \"{texts[1].text}\" size {F(texts[1].fontSize)}");
            }
            // Destroys the whole drawn card, so repeated draws leave nothing behind in the scene.
            UnityEngine.Object.DestroyImmediate(face.transform.root.gameObject);
            return lines;
        }

        public List<string> Show() {
            var lines = new List<string>();
            foreach (Player p in Players) {
                CharacterData d = p.data;
                Gun gun = d.weaponHandler.gun;
                // Lists only components from the mod's assembly, each by type name with "x" and
                // its stack count when it has one.
                string effects = string.Join(" ", p.GetComponents<MonoBehaviour>()
                    .Where(c => c.GetType().Assembly == typeof(Plugin).Assembly)
                    .Select(c => c.GetType().Name + Stacks(c)));
                lines.Add($"player {p.playerID} team {p.teamID} health {F(d.health)}/{F(d.maxHealth)} pos {V(p.transform.position)} vel {V(d.playerVel.Velocity)}" +
                          $" dead {d.dead} grounded {d.isGrounded} block {F(d.block.counter)}/{F(d.block.Cooldown())} silenced {d.isSilenced}" +
                          $" speed {F(d.stats.movementSpeed)} damage {F(gun.damage)} attackSpeed {F(gun.attackSpeed)} effects [{effects}]");
            }
            // Scans the whole scene, so bullets of every player appear. Damage is shown with its
            // multiplier already applied.
            foreach (ProjectileHit b in UnityEngine.Object.FindObjectsOfType<ProjectileHit>())
                lines.Add($"bullet of {(b.ownPlayer != null ? b.ownPlayer.playerID : -1)} pos {V(b.transform.position)} vel {V(b.GetComponent<MoveTransform>().velocity)} damage {F(b.damage * b.dealDamageMultiplierr)}");
            return lines;
        }

        private static string Stacks(MonoBehaviour c) {
            // Checks a field named Stacks first and then a property, public or not. Types with
            // neither get no suffix.
            object v = c.GetType().GetField("Stacks", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(c)
                ?? c.GetType().GetProperty("Stacks", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(c);
            return v != null ? "x" + v : "";
        }

        /// <summary>
        /// Up to three decimals, with trailing zeros dropped and culture ignored: 2 gives "2", 1.50
        /// gives "1.5", and 0.12345 gives "0.123".
        /// </summary>
        private static string F(float f) => f.ToString("0.###", CultureInfo.InvariantCulture);
        /// <summary>
        /// Positions are Vector3s that convert here, so z is dropped.
        /// </summary>
        private static string V(Vector2 v) => "(" + F(v.x) + "," + F(v.y) + ")";

        /// <summary>Runs a match script, one command a line ('#' starts a comment).</summary>
        public void Run(TextReader script, TextWriter output) {
            this.output = output;
            string line;
            while ((line = script.ReadLine()) != null) {
                // A '#' anywhere ends the line, even inside a quoted card title.
                int hash = line.IndexOf('#');
                if (hash >= 0) line = line.Substring(0, hash);
                line = line.Trim();
                if (line.Length == 0) continue;
                // A failing line prints one error and the script goes on. When the exception wraps
                // another, the inner message is printed.
                try { Execute(line); }
                catch (Exception e) { output.WriteLine("error: " + line + ": " + (e.InnerException ?? e).Message); }
            }
        }

        private void Execute(string line) {
            string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            float N(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
            Player P(int i) {
                int id = int.Parse(w[i], CultureInfo.InvariantCulture);
                // The id is an index into Players, not a comparison with playerID.
                return id >= 0 && id < Players.Count ? Players[id] : throw new ArgumentException("no player " + id);
            }
            // Rebuilds the remaining words with single spaces and strips quotes at both ends: pick
            // 0 "Big  Gun" picks Big Gun.
            string Rest(int i) => string.Join(" ", w.Skip(i)).Trim('"');
            switch (w[0]) {
                case "ground": AddGround(N(1), N(2), N(3), N(4)); break;
                // The team is truncated to an integer: "1.7" gives team 1.
                case "player": output.WriteLine("player " + AddPlayer(N(1), N(2), w.Length > 3 ? (int)N(3) : -1).playerID); break;
                case "pick": Pick(P(1), Rest(2)); break;
                case "offer": output.WriteLine("offer " + w[1] + ": " + string.Join(", ", Offer(P(1), w.Length > 2 ? (int)N(2) : 5))); break;
                case "draw": foreach (string l in Draw(Rest(1))) output.WriteLine(l); break;
                case "aim": Aim(P(1), N(2), N(3)); break;
                case "move": Move(P(1), N(2), N(3)); break;
                case "fire": Fire(P(1), w.Length > 2 ? N(2) : 0f); break;
                case "block": Block(P(1)); break;
                case "jump": Jump(P(1)); break;
                case "hurt": Hurt(P(1), N(2)); break;
                case "wait": World.Advance(N(1)); break;
                case "battle": Battle(); break;
                case "point": Point(); break;
                case "show": foreach (string l in Show()) output.WriteLine(l); break;
                // Run catches this and prints it as an error for that line.
                default: throw new ArgumentException("unknown command");
            }
        }
    }
}
