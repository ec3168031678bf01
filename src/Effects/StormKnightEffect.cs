using System;
using System.Collections;
using System.Collections.Generic;
using RedRisingCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// Storm Knight: on hit, calls a lightning strike from the sky onto the struck enemy after a
    /// short delay: a spike on the primary target plus a smaller chain to the nearest OTHER enemies
    /// in range (up to two). Blockable per target. Extra copies raise the damage per strike.
    /// A per-target cooldown limits how often the same enemy can be struck.
    ///
    /// VISUALS — LightningFx draws the jagged strike locally and via RPCA_Strike for everyone else.
    ///
    /// WRATHBOLT — while the owner holds Wrathbolt, the bolt is crimson and
    /// uses its own per-target cooldown and strike delay, a damage factor from Wrathbolt, and the
    /// owner heals from the unblocked strike damage.
    /// </summary>
    public class StormKnightEffect : StackingEffect
    {
        private readonly Dictionary<int, float> lastStrike = new Dictionary<int, float>();

        /// <summary>Extra-copy multiplier (bolt + arc chain).</summary>
        internal float CopyFactor => 1f + Mathf.Max(0f, Plugin.StormExtraCopyBonus.Value) * Extra();

        /// <summary>Called by the bullet on hit (owner side).</summary>
        internal void OnBulletHit(Player target)
        {
            if (target == null || player == null || data == null || !isActiveAndEnabled || data.dead) return;

            // Wrathbolt uses its own cooldown and delay.
            bool wrath = WrathboltEffect.Owns(player);
            float cd = Mathf.Max(0f, wrath ? Plugin.WrathTargetCooldown.Value : Plugin.StormTargetCooldown.Value);
            float delay = Mathf.Max(0f, wrath ? Plugin.WrathStrikeDelay.Value : Plugin.StormDelay.Value);
            float now = Time.time;
            // Per-target cooldown.
            if (lastStrike.TryGetValue(target.playerID, out float t) && (now - t) < cd) return;
            lastStrike[target.playerID] = now;

            // Captures the position now so the strike still has a point if the target is gone when
            // it lands.
            StartCoroutine(Strike(target, target.transform.position, Mathf.Max(0f, Plugin.StormBoltDamage.Value), delay));
        }

        /// <summary>Calls down a strike on the target with the given bolt damage after a short fixed delay.</summary>
        internal void CallDown(Player target, float boltDamage)
        {
            if (target == null || player == null || data == null || !isActiveAndEnabled || data.dead) return;
            // Bypasses the cooldown check but still stamps it, so a call-down delays the next
            // normal strike on this target.
            lastStrike[target.playerID] = Time.time;
            StartCoroutine(Strike(target, target.transform.position, Mathf.Max(0f, boltDamage), 0.08f));
        }

        private IEnumerator Strike(Player target, Vector2 hitPos, float bolt, float delay)
        {
            if (delay > 0f) yield return new WaitForSeconds(delay);
            // The owner may be destroyed during the delay; the target is re-checked separately
            // below.
            if (player == null || data == null) yield break;

            bool crimson = WrathboltEffect.Owns(player);
            // Wrath state and copies are read when the bolt lands, not when the hit occurred.
            float extra = CopyFactor * WrathboltEffect.DamageFactor(player);
            float owed = 0f;
            Vector2 primary = hitPos;

            // --- primary ---
            if (IsValidEnemy(target))
            {
                primary = target.transform.position;
                var h = target.data.healthHandler;
                float dmg = bolt * extra;
                if (h != null && dmg > 0f)
                {
                    h.CallTakeDamage(Vector2.down * dmg, primary, null, player, true);
                    // Damage is still sent to a blocking target, whose block decides the outcome,
                    // but it is left out of what the owner heals from.
                    if (!IsBlocking(target)) owed += dmg;
                }
            }

            // --- chain: nearest other enemies around the struck point ---
            float arcRange = Mathf.Max(0f, Plugin.StormArcRange.Value);
            // At most two arc targets, matching the two fixed arc slots below; a range or count of
            // zero skips the chain.
            List<Player> arcTargets = NearestOtherEnemies(target, primary, arcRange, Mathf.Clamp(Plugin.StormArcTargets.Value, 0, 2));
            // -1 marks an unused slot, which DrawArc skips on every client.
            int[] arcIDs = { -1, -1 };
            // Unused slots default to the primary point so the RPC always carries valid floats.
            Vector2[] arcPos = { primary, primary };
            // Arcs share the bolt's copy and wrath scaling.
            float arcDmg = Mathf.Max(0f, Plugin.StormArcDamage.Value) * extra;
            for (int i = 0; i < arcTargets.Count && i < 2; i++)
            {
                Player a = arcTargets[i];
                arcIDs[i] = a.playerID;
                arcPos[i] = a.transform.position;
                var h = a.data.healthHandler;
                Vector2 dir = (Vector2)arcPos[i] - primary;
                // An enemy standing on the primary point is pushed straight down instead of by a
                // zero vector.
                dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.down;
                if (h != null && arcDmg > 0f)
                {
                    h.CallTakeDamage(dir * arcDmg, arcPos[i], null, player, true);
                    if (!IsBlocking(a)) owed += arcDmg;
                }
            }

            // --- visuals: drawn here, RPCA_Strike covers everyone else ---
            int tid = IsValidEnemy(target) ? target.playerID : -1;
            // Drawn locally and then sent to others only, so the owner does not draw it twice.
            RPCA_Strike(tid, arcIDs[0], arcIDs[1], primary.x, primary.y, arcPos[0].x, arcPos[0].y, arcPos[1].x, arcPos[1].y, crimson);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(StormKnightEffect), nameof(RPCA_Strike), tid, arcIDs[0], arcIDs[1], primary.x, primary.y, arcPos[0].x, arcPos[0].y, arcPos[1].x, arcPos[1].y, crimson);

            // Wrathbolt: the owner heals from the unblocked strike damage.
            if (crimson) WrathboltEffect.OwnerLifesteal(player, owed, extra);
        }

        private static bool IsBlocking(Player p)
        {
            return p != null && p.data != null && p.data.block != null && p.data.block.IsBlocking();
        }

        private bool IsValidEnemy(Player p)
        {
            return p != null && p != player && p.teamID != player.teamID && p.data != null && !p.data.dead && p.gameObject.activeInHierarchy;
        }

        private List<Player> NearestOtherEnemies(Player struck, Vector2 from, float range, int max)
        {
            var found = new List<Player>();
            if (PlayerManager.instance == null || range <= 0f || max <= 0) return found;
            float r2 = range * range;
            foreach (Player cand in PlayerManager.instance.players)
            {
                // The struck player is excluded even when still alive, so arcs only go to other
                // enemies.
                if (cand == struck || !IsValidEnemy(cand)) continue;
                if (((Vector2)cand.transform.position - from).sqrMagnitude <= r2) found.Add(cand);
            }
            found.Sort((a, b) => ((Vector2)a.transform.position - from).sqrMagnitude.CompareTo(((Vector2)b.transform.position - from).sqrMagnitude));
            // Keeps the closest entries after sorting by squared distance.
            if (found.Count > max) found.RemoveRange(max, found.Count - max);
            return found;
        }

        /// <summary>Synced lightning visuals (main bolt + the arcs): drawn at the struck player's
        /// current position when still present, otherwise at the sent point.</summary>
        [UnboundRPC]
        public static void RPCA_Strike(int targetID, int arcID, int arc2ID, float tx, float ty, float ax, float ay, float bx, float by, bool crimson)
        {
            try
            {
                Vector2 at = new Vector2(tx, ty);
                Player struck = targetID >= 0 ? Players.ById(targetID) : null;
                // Prefers the player's current position on each client, since it may have moved
                // after the owner sent.
                if (struck != null && struck.gameObject.activeInHierarchy) at = struck.transform.position;

                LightningFx.Bolt(at, crimson);
                DrawArc(at, arcID, new Vector2(ax, ay), crimson);
                DrawArc(at, arc2ID, new Vector2(bx, by), crimson);

                Sfx.Play("thunder", 0.9f, crimson ? Random.Range(0.8f, 0.9f) : Random.Range(0.92f, 1.06f));
                GamefeelManager.GameFeel(Vector2.down * 0.6f);
            }
            catch (Exception e) { Plugin.Log?.LogWarning("Storm Knight strike visuals failed: " + e.Message); }
        }

        private static void DrawArc(Vector2 from, int id, Vector2 fallback, bool crimson)
        {
            if (id < 0) return;
            Vector2 to = fallback;
            Player p = Players.ById(id);
            if (p != null && p.gameObject.activeInHierarchy) to = p.transform.position;
            LightningFx.Arc(from, to, crimson);
        }
    }

    /// <summary>
    /// Lightning drawn in sprites: a zig-zag main stroke with a couple of short forks, bright core
    /// over a colored glow, plus a flash, fading out over its short life.
    /// </summary>
    public class LightningFx : MonoBehaviour
    {
        private static readonly Color Glow = new Color(0.45f, 0.75f, 1f, 1f);
        private static readonly Color Core = new Color(0.92f, 0.97f, 1f, 1f);
        private static readonly Color WrathGlow = new Color(1f, 0.16f, 0.1f, 1f);
        private static readonly Color WrathCore = new Color(1f, 0.86f, 0.8f, 1f);

        private readonly List<SpriteRenderer> parts = new List<SpriteRenderer>();
        private readonly List<float> alphas = new List<float>();
        private SpriteRenderer flash;
        private float flashSize;
        private float age, life;

        internal static void Bolt(Vector2 target, bool crimson = false)
        {
            Color glow = crimson ? WrathGlow : Glow;
            Color core = crimson ? WrathCore : Core;
            LightningFx fx = Create(crimson ? 0.4f : 0.34f);
            // Starts 18 units above the target with a little sideways offset, so the bolt comes
            // from the sky.
            var main = Jagged(target + new Vector2(Random.Range(-2.5f, 2.5f), 18f), target, 12, 1.3f);
            fx.Polyline(main, 1.1f, glow, 0.6f, 40);
            fx.Polyline(main, 0.28f, core, 1.0f, 41);
            // a couple of short, thinner forks
            for (int i = 0; i < 2; i++)
            {
                // Fork starts avoid the first and last three points; with 12 segments, points 3 to
                // 9 (the upper bound is exclusive).
                int split = Random.Range(3, main.Count - 3);
                Vector2 o = main[split];
                Vector2 end = o + new Vector2(Random.Range(-3.5f, 3.5f), -Random.Range(2f, 4.5f));
                var fork = Jagged(o, end, 4, 0.6f);
                fx.Polyline(fork, 0.5f, glow, 0.4f, 40);
                fx.Polyline(fork, 0.13f, core, 0.8f, 41);
            }
            fx.Flash(target, crimson ? 4.2f : 3.6f, core);
        }

        internal static void Arc(Vector2 from, Vector2 to, bool crimson = false)
        {
            Color glow = crimson ? WrathGlow : Glow;
            Color core = crimson ? WrathCore : Core;
            LightningFx fx = Create(0.3f);
            float d = Vector2.Distance(from, to);
            // Segment count and jitter scale with arc length: a 4-unit arc gets 6 segments and
            // 0.48 jitter.
            var pts = Jagged(from, to, Mathf.Clamp(Mathf.RoundToInt(d * 1.5f), 4, 10), Mathf.Clamp(d * 0.12f, 0.2f, 0.8f));
            fx.Polyline(pts, 0.8f, glow, 0.55f, 40);
            fx.Polyline(pts, 0.2f, core, 1f, 41);
            fx.Flash(to, 2.2f, core);
        }

        private static LightningFx Create(float life)
        {
            var fx = new GameObject("RR_Lightning").AddComponent<LightningFx>();
            // Life floored at 0.05 s so the fade never divides by zero.
            fx.life = Mathf.Max(0.05f, life);
            return fx;
        }

        /// <summary>Jagged line from a to b: sideways jitter strongest mid-way, both ends land exactly.</summary>
        private static List<Vector2> Jagged(Vector2 a, Vector2 b, int segments, float jitter)
        {
            var pts = new List<Vector2>(segments + 1);
            Vector2 d = b - a;
            Vector2 n = d.sqrMagnitude > 0.0001f ? new Vector2(-d.y, d.x).normalized : Vector2.right;
            pts.Add(a);
            for (int i = 1; i < segments; i++)
            {
                float t = i / (float)segments;
                // Jitter weight runs from 0.3 at the ends to 1.0 mid-way.
                float fall = Mathf.Sin(t * Mathf.PI) * 0.7f + 0.3f;
                pts.Add(a + d * t + n * (Random.Range(-jitter, jitter) * fall));
            }
            pts.Add(b);
            return pts;
        }

        private void Polyline(List<Vector2> pts, float thickness, Color color, float alpha, int order)
        {
            Sprite beam = Visuals.BeamSprite;
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                Vector2 a = pts[i];
                Vector2 d = pts[i + 1] - a;
                float len = d.magnitude;
                if (len < 0.001f) continue;
                Vector2 dir = d / len;
                float over = thickness * 0.3f;
                Vector2 at = a - dir * over; // slight overlap so segments never gap at the joints
                var sr = Visuals.MakeWorldSprite("RR_Bolt", transform, beam, color, 0, order);
                var t = sr.transform;
                t.position = new Vector3(at.x, at.y, 0f);
                t.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
                // Height is four times thickness, and length adds the overlap on both ends.
                t.localScale = new Vector3(len + over * 2f, thickness * 4f, 1f);
                parts.Add(sr);
                // Kept parallel to parts so Apply can scale each segment's own base alpha.
                alphas.Add(alpha);
            }
        }

        private void Flash(Vector2 at, float size, Color color)
        {
            flash = Visuals.MakeWorldSprite("RR_BoltFlash", transform, Visuals.GlowSprite, color, 0, 42);
            flash.transform.position = new Vector3(at.x, at.y, 0f);
            flashSize = size;
        }

        /// <summary>
        /// Applied once before the first frame so segments never show at full alpha.
        /// </summary>
        private void Start() { Apply(); }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= life) { Destroy(gameObject); return; }
            Apply();
        }

        // Fast fade with a flicker; the flash grows while it fades.
        private void Apply()
        {
            float u = Mathf.Clamp01(age / life);
            // Alpha falls fastest early: at half life it is about 0.35 of the base before the
            // flicker.
            float fade = Mathf.Pow(1f - u, 1.5f);
            float flicker = 0.7f + 0.3f * Mathf.Sin(age * 95f);
            for (int i = 0; i < parts.Count; i++)
            {
                var sr = parts[i];
                if (sr == null) continue;
                Color c = sr.color;
                c.a = alphas[i] * fade * flicker;
                sr.color = c;
            }
            if (flash != null)
            {
                // The flash grows from 0.6 to 1.2 times its size, with most of the growth early.
                float s = flashSize * Mathf.Lerp(0.6f, 1.2f, Mathf.Sqrt(u));
                flash.transform.localScale = new Vector3(s, s, 1f);
                Color c = flash.color;
                c.a = 0.95f * (1f - u);
                flash.color = c;
            }
        }
    }
}
