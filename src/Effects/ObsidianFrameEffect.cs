using RedRisingCards.Cards;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// Obsidian Frame: while the carrier is alive and playing, health regenerates at a fixed rate toward
    /// max health. Reads the values live so extra stacks apply immediately.
    /// </summary>
    public class ObsidianFrameEffect : StackingEffect
    {
        private static bool logged;

        private void Update()
        {
            // Regen stops at full health and never revives: a carrier at zero or below stays down.
            if (data == null || data.dead || !data.isPlaying || data.health >= data.maxHealth || data.health <= 0f) return;
            // Extra(3) scales the base rate; with a base of 4 and Extra(3) at 0.5 the rate is 6
            // per second.
            float rate = Mathf.Max(0f, Plugin.ObsidianRegen.Value) * (1f + Extra(3));
            if (rate <= 0f) return;
            // TimeHandler.deltaTime is used rather than Time.deltaTime, so regen follows the
            // game's own time scale.
            data.health = Mathf.Min(data.maxHealth, data.health + rate * TimeHandler.deltaTime);
            // Static, so the line is logged once per session across all carriers.
            if (!logged) { logged = true; Plugin.Log?.LogInfo($"Obsidian Frame: regenerating {rate:0.#}/s."); }
        }
    }

    /// <summary>
    /// Parasite Brood: an infested target is drained for a few seconds, and the carrier heals per tick
    /// from what was drained. The heal and the infestation visuals are sent to every peer.
    /// </summary>
    public class ParasiteBroodEffect : StackingEffect
    {
        private const float TickInterval = 0.5f;

        /// <summary>Per-target infestation state.</summary>
        private sealed class Infestation
        {
            public Player Target;
            public float Until;
            public float NextTick;
        }

        private readonly System.Collections.Generic.Dictionary<int, Infestation> infested
            = new System.Collections.Generic.Dictionary<int, Infestation>();
        private readonly System.Collections.Generic.List<int> scratch = new System.Collections.Generic.List<int>();
        private static bool logged;

        internal float DrainPerSecond
            => Mathf.Max(0f, Plugin.BroodDrainPerSecond.Value + Mathf.Max(0f, Plugin.BroodExtraDrain.Value) * Extra(3));

        internal void Infest(Player target)
        {
            if (target == null || player == null || data == null || data.dead || !isActiveAndEnabled) return;
            float duration = Mathf.Max(0f, Plugin.BroodDuration.Value);
            if (duration <= 0f) return;

            float now = Time.time;
            // Keyed by playerID, so infesting the same target again only pushes Until out and
            // keeps the tick schedule.
            if (!infested.TryGetValue(target.playerID, out Infestation inf))
            {
                // The first tick lands half a second after infestation, not on the hit.
                inf = new Infestation { Target = target, NextTick = now + TickInterval };
                infested[target.playerID] = inf;
            }
            inf.Until = now + duration;
            // The FX plays locally and on every other peer.
            RPCA_Infest(target.playerID, duration);
            if (Players.Networked)
                UnboundLib.NetworkingManager.RPC_Others(typeof(ParasiteBroodEffect), nameof(RPCA_Infest), target.playerID, duration);
            if (!logged) { logged = true; Plugin.Log?.LogInfo($"Parasite Brood: first infestation ({DrainPerSecond:0}/s for {duration:0.#}s)."); }
        }

        /// <summary>
        /// Disabling the effect drops every infestation, so nothing resumes when it is re-enabled.
        /// </summary>
        private void OnDisable() => infested.Clear();

        private void Update()
        {
            if (infested.Count == 0) return;
            if (player == null || data == null || data.dead) { infested.Clear(); return; }
            float now = Time.time;
            scratch.Clear();
            // Keys are copied first because entries are removed while iterating; removing from the
            // dictionary itself would break its enumerator.
            scratch.AddRange(infested.Keys);
            foreach (int id in scratch)
            {
                Infestation inf = infested[id];
                Player target = inf.Target;
                if (target == null || target.data == null || target.data.dead || !target.gameObject.activeInHierarchy)
                {
                    infested.Remove(id);
                    continue;
                }
                // The 0.01 s slack lets a tick landing exactly on Until still fire. With 3 s
                // duration, ticks fall at 0.5, 1.0 … 3.0, six in all.
                if (now >= inf.NextTick && inf.NextTick <= inf.Until + 0.01f)
                {
                    inf.NextTick += TickInterval;
                    // After a long frame gap the schedule restarts from now rather than firing a
                    // burst of catch-up ticks.
                    if (inf.NextTick < now) inf.NextTick = now + TickInterval;
                    Tick(target);
                }
                if (now > inf.Until) infested.Remove(id);
            }
        }

        private void Tick(Player target)
        {
            // A blocking target skips the tick entirely, so neither damage nor heal happens, but
            // the tick time is still used up.
            if (target.data.block != null && target.data.block.IsBlocking()) return;
            float drain = DrainPerSecond * TickInterval;
            if (drain <= 0f) return;
            HealthHandler hh = target.data.healthHandler;
            // Damage is dealt only by the peer running this Update; only the heal is broadcast.
            if (hh != null) hh.CallTakeDamage(Vector2.down * drain, target.transform.position, null, player, true);
            // The heal is a fraction of the nominal drain, not of the damage actually taken after
            // reductions.
            float heal = drain * Mathf.Max(0f, Plugin.BroodHealFraction.Value);
            if (heal <= 0f) return;
            // The heal is applied locally and sent to every other peer.
            RPCA_BroodHeal(player.playerID, heal);
            if (Players.Networked)
                UnboundLib.NetworkingManager.RPC_Others(typeof(ParasiteBroodEffect), nameof(RPCA_BroodHeal), player.playerID, heal);
        }

        /// <summary>Every peer heals the carrier by the same amount and, unless the carrier is hidden here,
        /// shows a short green flash.</summary>
        [UnboundLib.Networking.UnboundRPC]
        public static void RPCA_BroodHeal(int playerID, float amount)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead || amount <= 0f) return;
            // Each peer applies the same amount, clamped to max health, so health stays in step
            // without sending a total.
            p.data.health = Mathf.Min(p.data.maxHealth, p.data.health + amount);
            // The flash only shows if the carrier has the component on this peer and is not hidden
            // by Ghost Cloak here.
            if (p.GetComponent<ParasiteBroodEffect>() != null && !GhostCloakEffect.IsHiddenHere(p))
                UnlockFx.Flash(p.transform.position, 1.6f, new Color(0.55f, 1f, 0.4f, 0.6f), 0.2f, 31);
        }

        /// <summary>Every peer: the target's infestation visuals for the given duration, plus a sound.</summary>
        [UnboundLib.Networking.UnboundRPC]
        public static void RPCA_Infest(int targetID, float duration)
        {
            // Exceptions are logged and swallowed so a visuals failure inside a network callback
            // does not propagate.
            try
            {
                Player target = Players.ById(targetID);
                if (target == null || target.data == null || target.data.dead) return;
                InfestFx fx = target.GetComponent<InfestFx>();
                if (fx == null) fx = target.gameObject.AddComponent<InfestFx>();
                fx.Refresh(duration);
                Sfx.Play("infest", 0.7f, Random.Range(0.9f, 1.1f));
            }
            catch (System.Exception e) { Plugin.Log?.LogWarning($"Parasite Brood FX failed: {e.Message}"); }
        }
    }

    /// <summary>The Brood's infestation visuals on a target: a swarm of green motes over the body and a
    /// pulsing tint under it. Per-peer and self-expiring.</summary>
    public class InfestFx : MonoBehaviour
    {
        private float until;
        private ParticleSystem swarm;
        private SpriteRenderer tint;
        private Player player;

        /// <summary>
        /// Refresh only ever extends the end time, never shortens it, and any duration gives at
        /// least 0.1 s.
        /// </summary>
        internal void Refresh(float duration) => until = Mathf.Max(until, Time.time + Mathf.Max(0.1f, duration));

        private void Start()
        {
            player = GetComponent<Player>();
            swarm = Visuals.MakeEmitter(transform, "RR_InfestSwarm", new Color(0.55f, 1f, 0.35f), new Color(0.2f, 0.7f, 0.15f),
                0.6f, 1.6f, 0.12f, 0.26f, 0.6f, 26f, 180f);
            if (swarm != null)
            {
                ParticleSystem.ShapeModule shape = swarm.shape;
                shape.shapeType = ParticleSystemShapeType.Circle;
                shape.radius = 0.55f;
                swarm.Play(true);
            }
            tint = Visuals.MakeWorldSprite("RR_InfestTint", transform, Visuals.GlowSprite,
                new Color(0.45f, 1f, 0.3f, 0.3f), gameObject.layer, 16);
            tint.transform.localScale = Vector3.one * 2.2f;
        }

        private void Update()
        {
            // Ghost Cloak hides the swarm too, so the visuals don't give away a hidden target's position.
            bool hidden = GhostCloakEffect.IsHiddenHere(player);
            // Destroying the component runs OnDestroy, which removes the swarm and tint objects it
            // created.
            if (Time.time >= until) { Destroy(this); return; }
            if (tint != null)
            {
                tint.enabled = !hidden;
                Color c = tint.color; c.a = 0.18f + 0.12f * Mathf.Sin(Time.time * 9f); tint.color = c;
            }
            if (swarm != null)
            {
                // Clearing, not just stopping, removes motes already in flight that would
                // otherwise still mark the position.
                if (hidden && swarm.isPlaying) swarm.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                else if (!hidden && !swarm.isPlaying) swarm.Play(true);
            }
        }

        /// <summary>
        /// Disabling ends the visuals for good; a later infestation adds a fresh component.
        /// </summary>
        private void OnDisable() => Destroy(this);

        private void OnDestroy()
        {
            if (swarm != null) Destroy(swarm.gameObject);
            if (tint != null) Destroy(tint.gameObject);
        }
    }
}
