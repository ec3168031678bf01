/*
 * Amplifies flight for its holder and turns fast Gravity Boots flight into a contact ram.
 * ThrustMultiplier and ExtraFlight return neutral values (1 and 0) for anything without this
 * component. Update and FixedUpdate both go through FlyingFast, which reads the player's velocity
 * by reflection. Update uses it to show or hide the nose and wake sprites. FixedUpdate, on the
 * local owner only, tests distance to each enemy and calls Ram under a per-target cooldown. Ram
 * applies damage and a launch unless the target blocks, then draws the burst locally and sends it
 * to other clients by RPC.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RedRisingCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// The Ripwing Ram: while flying with Gravity Boots, the owner's thrust is amplified
    /// (movement code reads ThrustMultiplier and ExtraFlight), and on contact with an enemy at
    /// ram speed the owner hits them: damage and a launch; a blocking target takes neither.
    /// Per-target ram cooldown; own-team and own contact ignored.
    /// </summary>
    public class RipwingEffect : StackingEffect
    {
        private static bool logged = false;
        /// <summary>
        /// Reflection handle to PlayerVelocity's private "velocity" field; if the lookup fails it
        /// is null and Velocity returns zero.
        /// </summary>
        private static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");
        private static readonly Color Nose = new Color(1f, 0.72f, 0.3f, 1f);

        internal static float ThrustMultiplier(Component c)
        {
            if (c == null || c.GetComponent<RipwingEffect>() == null) return 1f;
            // The config value is clamped, so a setting of 5 yields 3 and a setting of 0.2 yields
            // 0.5.
            return Mathf.Clamp(Plugin.RipwingSpeed.Value, 0.5f, 3f);
        }

        internal static float ExtraFlight(Component c)
        {
            if (c == null || c.GetComponent<RipwingEffect>() == null) return 0f;
            return Mathf.Max(0f, Plugin.RipwingExtraFlight.Value);
        }

        /// <summary>
        /// Maps target playerID to the Time.time of its last ram; entries are overwritten, never
        /// removed.
        /// </summary>
        private readonly Dictionary<int, float> lastRam = new Dictionary<int, float>();
        private GravityBootsEffect boots;
        private SpriteRenderer nose;
        private SpriteRenderer wake;

        private void Start()
        {
            nose = Visuals.MakeWorldSprite("RR_RipwingNose", transform, Visuals.GlowSprite, Nose, gameObject.layer, 19);
            nose.enabled = false;
            wake = Visuals.MakeWorldSprite("RR_RipwingWake", transform, Visuals.BeamSprite, new Color(1f, 0.85f, 0.55f, 0.5f), gameObject.layer, 6);
            wake.enabled = false;
        }

        private void OnDestroy()
        {
            if (nose != null) Destroy(nose.gameObject);
            if (wake != null) Destroy(wake.gameObject);
        }

        private Vector2 Velocity()
        {
            if (data == null || data.playerVel == null || VelocityField == null) return Vector2.zero;
            try { return (Vector2)VelocityField.GetValue(data.playerVel); } catch { return Vector2.zero; }
        }

        private bool FlyingFast(out Vector2 v)
        {
            v = Vector2.zero;
            // The boots component is cached once found and looked up again on each call until
            // then.
            if (boots == null) boots = GetComponent<GravityBootsEffect>();
            if (boots == null || !boots.Flying || data == null || data.dead || !data.isPlaying) return false;
            v = Velocity();
            return v.magnitude >= Mathf.Max(0f, Plugin.RipwingMinSpeed.Value);
        }

        // Cosmetics: golden nose cone + heat wake while flying fast.
        private void Update()
        {
            if (nose == null) return;
            Vector2 v;
            bool show = FlyingFast(out v) && !GhostCloakEffect.IsHiddenHere(player);
            if (nose.enabled != show) { nose.enabled = show; wake.enabled = show; }
            if (!show) return;

            Vector2 n = v.normalized;
            // The sprites are children and inherit the player's scale, so local lengths are
            // divided by the absolute x scale (floored at 0.1) to keep world size steady; at scale
            // 2, local lengths are halved.
            float used = Mathf.Max(0.1f, Mathf.Abs(transform.lossyScale.x));
            float flicker = 0.85f + 0.15f * Mathf.Sin(Time.time * 47f);
            nose.transform.localPosition = n * 0.75f;
            nose.transform.localScale = new Vector3(1.6f * flicker, 1.6f * flicker, 1f);

            wake.transform.localPosition = -n * 0.1f;
            // Rotates the wake to point opposite the travel direction.
            wake.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(-n.y, -n.x) * Mathf.Rad2Deg);
            // Wake length grows with speed: at 20 units/s it is 20 × 0.12 = 2.4, inside the
            // 0.8–3.5 clamp.
            float clen = Mathf.Clamp(v.magnitude * 0.12f, 0.8f, 3.5f) / used;
            wake.transform.localScale = new Vector3(clen, 2.8f / used, 1f);
        }

        // Owner-side ram detection.
        private void FixedUpdate()
        {
            Vector2 v;
            // Ram detection runs only where Players.IsLocal(data) holds; other clients see only
            // the RPCA_Ram visuals.
            if (data == null || !Players.IsLocal(data) || !FlyingFast(out v) || PlayerManager.instance == null) return;
            float now = Time.time;
            float cd = Mathf.Max(0.1f, Plugin.RipwingRamCooldown.Value);
            Vector2 myC = transform.position;
            float myR = Players.Radius(player);

            foreach (Player other in PlayerManager.instance.players)
            {
                if (other == null || other == player || other.data == null || other.data.dead) continue;
                if (other.teamID == player.teamID) continue;
                if (!other.gameObject.activeInHierarchy) continue;
                // Contact means the centers are within both radii plus 0.35 of slack.
                if (((Vector2)other.transform.position - myC).magnitude > myR + Players.Radius(other) + 0.35f) continue;
                float last;
                if (lastRam.TryGetValue(other.playerID, out last) && now - last < cd) continue;
                // The timestamp is written before Ram, so a ram into a blocking target still
                // starts that target's cooldown.
                lastRam[other.playerID] = now;
                Ram(other, v);
            }
        }

        private void Ram(Player other, Vector2 v)
        {
            Vector2 otherPos = other.transform.position;
            // When squared speed is at most 0.01 (speed 0.1), the direction falls back to pointing
            // from this player toward the target.
            Vector2 dir = v.sqrMagnitude > 0.01f ? v.normalized : (otherPos - (Vector2)transform.position).normalized;
            // Tilts the launch upward: a horizontal dir of (1,0) becomes (1,0.35), normalized to
            // about (0.94, 0.33).
            Vector2 launchDir = (dir + Vector2.up * 0.35f).normalized;

            bool blocked = other.data.block != null && other.data.block.IsBlocking();
            if (!blocked)
            {
                float dmg = Mathf.Max(0f, Plugin.RipwingRamDamage.Value);
                HealthHandler h = other.data.healthHandler;
                if (h != null && dmg > 0f) h.CallTakeDamage(dir * dmg, otherPos, null, player, true);
                float launch = Mathf.Max(0f, Plugin.RipwingRamLaunch.Value);
                if (launch > 0f) Launch.Send(other, launchDir * launch, 0.6f);
            }

            // The burst is placed halfway between the two player centers.
            Vector2 at = Vector2.Lerp((Vector2)transform.position, otherPos, 0.5f);
            // The local call draws for this client and RPC_Others covers every other client, so
            // each client draws the burst once.
            RPCA_Ram(player.playerID, at.x, at.y, dir.x, dir.y, blocked);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(RipwingEffect), nameof(RPCA_Ram), player.playerID, at.x, at.y, dir.x, dir.y, blocked);

            if (!logged)
            {
                logged = true;
                Plugin.Log?.LogInfo($"Ripwing: first ram (speed {v.magnitude:0.#}, target {other.playerID}, blocked {blocked}).");
            }
        }

        /// <summary>Synced white-hot burst at the contact point: flash + ring + streak + thud.</summary>
        [UnboundRPC]
        public static void RPCA_Ram(int ownerID, float x, float y, float dx, float dy, bool blocked)
        {
            try
            {
                Vector2 at = new Vector2(x, y);
                float ang = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
                // A blocked ram gets a smaller flash and ring, skips the slashes and plays
                // quieter.
                UnlockFx.Flash(at, blocked ? 2f : 3.4f, new Color(1f, 0.85f, 0.55f, 1f), 0.2f);
                UnlockFx.Ring(at, 0.3f, blocked ? 1.6f : 2.8f, Nose, 0.3f);
                if (!blocked)
                {
                    RazorFx.Slash(at, ang + 25f, 2.4f, Nose);
                    RazorFx.Slash(at, ang - 25f, 2.4f, Nose, 0.03f);
                }
                Sfx.Play("ram", blocked ? 0.5f : 0.95f, Random.Range(0.93f, 1.07f));
                GamefeelManager.GameFeel(new Vector2(dx, dy) * 1.2f);
            }
            catch (Exception e) { Plugin.Log?.LogWarning("Ripwing ram visuals failed: " + e.Message); }
        }
    }
}
