/*
 * Gives a player a timed dread that cuts the damage multiplier returned by DamageFactor and
 * multiplies their movement speed, and shows an aura, a spinning ring and wisps while it lasts.
 * The RPC finds the target, reuses or adds the component and calls Apply. Update ends the dread
 * once its deadline passes or the bearer dies. End divides the stored speed multiplier back out
 * once, and hides the visuals whenever GhostCloakEffect reports the bearer hidden on this client.
 * A static list holds each live instance so ClearAll can end them together.
 */
using System;
using System.Collections.Generic;
using UnboundLib.Networking;
using UnityEngine;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// Fear Knight dread: while active, its bearer deals less damage (a cut) and moves slower.
    /// Lasts a few seconds, then ends on its own (or when the bearer dies).
    /// </summary>
    public class BooksDread : MonoBehaviour
    {
        /// <summary>Damage factor applied to a hit the (possibly) dreaded player dealt: 1 = full, lower = cut.</summary>
        internal static float DamageFactor(Player p)
        {
            if (p == null) return 1f;
            var dread = p.GetComponent<BooksDread>();
            // Example: an active cut of 0.3 gives 0.7, while a player with no dread component, or
            // an expired one, gives 1.
            return dread != null && dread.Active ? 1f - dread.Cut : 1f;
        }

        private Player player;
        private CharacterData data;
        /// <summary>
        /// A value of 1 means no slow is in force; any other value is the exact multiplier End must
        /// divide movementSpeed by.
        /// </summary>
        private float slowApplied = 1f;
        /// <summary>
        /// An absolute Time.time deadline; End sets it to 0 so Active becomes false.
        /// </summary>
        private float until;

        internal float Cut { get; private set; }
        internal float Remaining => Mathf.Max(0f, until - Time.time);
        internal bool Active => Time.time < until;

        internal static void ClearAll()
        {
            // Works on a copy of the list and skips instances Unity has already destroyed.
            foreach (var f in All.ToArray()) if (f != null) f.End();
        }

        [UnboundRPC]
        public static void RPCA_BooksDread(int playerID, float seconds, float cut, float slow)
        {
            Player target = RedRisingCards.Util.Players.ById(playerID);
            if (target == null || target.data == null || target.data.dead) return;
            try
            {
                // Reusing an existing component means repeat hits refresh one dread instead of
                // stacking several.
                var dread = target.GetComponent<BooksDread>() ?? target.gameObject.AddComponent<BooksDread>();
                dread.Apply(seconds, cut, slow);
            }
            catch (Exception ex) { Plugin.Log?.LogWarning($"Fear Knight dread failed: {ex.Message}"); }
        }

        private static readonly List<BooksDread> All = new List<BooksDread>();

        private SpriteRenderer aura;
        private SpriteRenderer ring;
        private ParticleSystem wisps;
        internal static readonly Color Shadow = new Color(0.5f, 0.2f, 0.85f, 1f);

        private void Awake()
        {
            player = GetComponent<Player>();
            data = GetComponent<CharacterData>();
            All.Add(this);
            aura = RedRisingCards.Util.Visuals.MakeWorldSprite("RR_BooksDreadAura", transform,
                RedRisingCards.Util.Visuals.GlowSprite, Shadow, gameObject.layer, 17);
            aura.transform.localScale = Vector3.one * 2.5f;
            aura.enabled = false;
            ring = RedRisingCards.Util.Visuals.MakeWorldSprite("RR_BooksDreadRing", transform,
                RedRisingCards.Util.Visuals.RingSprite, new Color(0.25f, 0.05f, 0.4f, 1f), gameObject.layer, 18);
            ring.transform.localScale = Vector3.one * 2.1f;
            ring.enabled = false;
            // Shrouded wisps drifting off the bearer.
            wisps = RedRisingCards.Util.Visuals.MakeEmitter(transform, "RR_BooksDreadWisps",
                new Color(0.35f, 0.1f, 0.6f, 1f), new Color(0.1f, 0.02f, 0.18f, 1f),
                0.8f, 2f, 0.15f, 0.35f, 0.9f, 18f, 25f);
            if (wisps != null)
            {
                wisps.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
                wisps.transform.localPosition = new Vector3(0f, -0.2f, 0f);
            }
        }

        private void Apply(float seconds, float cut, float slow)
        {
            bool fresh = !Active;
            // A refresh only ever extends the deadline. For example, with 2 s left, a new 1 s
            // dread keeps the 2 s, and seconds is capped at 6.
            until = Mathf.Max(until, Time.time + Mathf.Clamp(seconds, 0f, 6f));
            // A fresh dread takes the new cut, while an active one keeps the larger cut. The 0.9
            // cap keeps DamageFactor at 0.1 or above.
            Cut = fresh ? Mathf.Clamp(cut, 0f, 0.9f) : Mathf.Max(Cut, Mathf.Clamp(cut, 0f, 0.9f));
            // The slow is applied once per dread, so later slows are ignored until End. For
            // example, a slow of 0.7 multiplies speed by 0.7, and End later divides by 0.7.
            if (slowApplied == 1f && data != null && data.stats != null && !Mathf.Approximately(slow, 1f))
            {
                slowApplied = Mathf.Clamp(slow, 0.2f, 1f);
                data.stats.movementSpeed *= slowApplied;
            }
            if (fresh && !GhostCloakEffect.IsHiddenHere(player))
            {
                UnlockFx.Ring(transform.position, 0.3f, 2.4f, Shadow, 0.3f, 30);
                RedRisingCards.Util.Sfx.Play("books_dread", 0.7f, UnityEngine.Random.Range(0.92f, 1.04f));
            }
        }

        private void Update()
        {
            // Ending here also restores movement speed on death or expiry.
            if (!Active || data == null || data.dead) { End(); return; }
            bool visible = !GhostCloakEffect.IsHiddenHere(player);
            if (aura != null && aura.enabled != visible) aura.enabled = visible;
            if (ring != null && ring.enabled != visible) ring.enabled = visible;
            if (wisps != null)
            {
                if (visible && !wisps.isPlaying) wisps.Play(true);
                else if (!visible && wisps.isPlaying) wisps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            if (!visible) return;
            // Alpha stays full until the last 0.4 s. For example, with 0.2 s remaining the fade is
            // 0.5.
            float fade = Mathf.Clamp01(Remaining / 0.4f);
            // Oscillates between 0 and 1 to drive the aura alpha and ring scale.
            float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * 5f);
            if (aura != null) { var c = Shadow; c.a = (0.3f + 0.2f * pulse) * fade; aura.color = c; }
            if (ring != null)
            {
                ring.transform.localRotation = Quaternion.Euler(0f, 0f, -Time.time * 120f);
                ring.transform.localScale = Vector3.one * (2.1f + 0.25f * pulse);
                var c = ring.color; c.a = 0.8f * fade; ring.color = c;
            }
        }

        private void End()
        {
            until = 0f;
            Cut = 0f;
            // Dividing by the same multiplier undoes only this dread's share of any other speed
            // changes.
            if (slowApplied != 1f)
            {
                if (data != null && data.stats != null) data.stats.movementSpeed /= slowApplied;
                slowApplied = 1f;
            }
            if (aura != null && aura.enabled) aura.enabled = false;
            if (ring != null && ring.enabled) ring.enabled = false;
            if (wisps != null && wisps.isPlaying) wisps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        /// <summary>
        /// Disabling the component ends the dread, so the slow cannot outlive it.
        /// </summary>
        private void OnDisable() => End();

        private void OnDestroy()
        {
            End();
            // Removing the instance keeps ClearAll from reaching it after destruction.
            All.Remove(this);
            if (aura != null) Destroy(aura.gameObject);
            if (ring != null) Destroy(ring.gameObject);
            if (wisps != null) Destroy(wisps.gameObject);
        }
    }
}
