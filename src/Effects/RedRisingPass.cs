using UnboundLib;
using UnityEngine;

namespace RedRisingCards.Effects
{
    // Shared gun reload used by several cards.
    internal static class GunPass
    {
        private static bool loggedReload;

        // Refill the holder's gun.
        internal static void Reload(Player p, string why)
        {
            // Only the local client reloads, since ammo is client-side and the reload should
            // happen once per holder.
            if (p == null || p.data == null || !Util.Players.IsLocal(p.data) || p.data.weaponHandler == null)
            {
                return;
            }
            Gun gun = p.data.weaponHandler.gun;
            GunAmmo ammo = gun != null ? gun.GetComponentInChildren<GunAmmo>() : null;
            if (ammo == null)
            {
                return;
            }
            ammo.ReloadAmmo(true);
            if (!loggedReload)
            {
                loggedReload = true;
                Plugin.Log?.LogInfo("Gun pass: " + why + " reloaded the gun for the first time.");
            }
        }
    }

    // ---- Helldiver: the drilling round ----
    // A dive arms it; the next shot within the window is a Drill Round that ignores walls and glows.
    // Multi-shot guns let the whole volley drill.
    internal static class DrillRound
    {
        /// <summary>
        /// Bullets from one trigger pull that arrive within 0.06 s of the first all drill; a later
        /// shot needs a new arm.
        /// </summary>
        private const float VolleyWindow = 0.06f; // a multi-shot gun's bullets spawn together; this folds the volley into one charge

        // playerID -> expiry time of the dive's charge
        private static readonly System.Collections.Generic.Dictionary<int, float> ArmedUntil =
            new System.Collections.Generic.Dictionary<int, float>();
        // playerID -> expiry time of the current firing burst
        private static readonly System.Collections.Generic.Dictionary<int, float> VolleyUntil =
            new System.Collections.Generic.Dictionary<int, float>();

        private static bool loggedArm;
        private static bool loggedShot;

        internal static void Arm(Player p)
        {
            float window = Plugin.DiveDrillRoundWindow.Value;
            if (p == null || p.data == null || p.data.dead || window <= 0f || !Util.Players.IsLocal(p.data))
            {
                return;
            }
            // The window is capped at 6 s; re-arming replaces the expiry instead of extending it.
            ArmedUntil[p.playerID] = Time.time + Mathf.Min(window, 6f); // refreshable: each new dive re-arms
            if (!loggedArm)
            {
                loggedArm = true;
                Plugin.Log?.LogInfo("Helldiver: drill round armed for the first time (" + window.ToString("0.#") + "s window).");
            }
        }

        internal static void ClearAll()
        {
            ArmedUntil.Clear();
            VolleyUntil.Clear();
        }

        // Called for each bullet as the gun sets it up: the first bullet fired while armed spends the charge
        // and opens a short volley window, so the rest of that volley drills as well.
        internal static bool Take(Player p)
        {
            float now = Time.time;
            float until;
            // An open volley is checked before the charge, so later bullets of the same pull drill
            // without a charge left.
            if (VolleyUntil.TryGetValue(p.playerID, out until) && now <= until)
            {
                return true; // this volley is already charged
            }
            float expiry;
            if (!ArmedUntil.TryGetValue(p.playerID, out expiry))
            {
                return false;
            }
            // The charge is removed even when expired, so a stale entry is spent by the first shot
            // after it.
            ArmedUntil.Remove(p.playerID);
            if (now > expiry)
            {
                return false;
            }
            VolleyUntil[p.playerID] = now + VolleyWindow;
            return true;
        }

        // Phases the bullet through walls and terrain by swapping it to its trail's wall-ignoring mask.
        internal static void Apply(GameObject bullet)
        {
            RayCastTrail trail = bullet.GetComponent<RayCastTrail>();
            if (trail == null)
            {
                return;
            }
            // Only the hit mask changes; bullets without a RayCastTrail fire normally even though
            // the charge is spent.
            trail.mask = trail.ignoreWallsMask;
            if (bullet.GetComponent<DrillRoundGlow>() == null)
            {
                bullet.AddComponent<DrillRoundGlow>();
            }
            if (!loggedShot)
            {
                loggedShot = true;
                Plugin.Log?.LogInfo("Helldiver: first drill round fired (flies through walls).");
            }
        }
    }

    // The visible tell on a drill round: a hot core plus flying sparks.
    public class DrillRoundGlow : MonoBehaviour
    {
        private static readonly Color Hot = new Color(1f, 0.6f, 0.15f, 0.9f);

        private SpriteRenderer glow;
        private ParticleSystem sparks;

        private void Start()
        {
            glow = Util.Visuals.MakeWorldSprite("RR_DrillRound", transform, Util.Visuals.StarSprite, Hot, gameObject.layer, 22);
            sparks = Util.Visuals.MakeEmitter(transform, "RR_DrillRoundSparks",
                new Color(1f, 0.85f, 0.4f), new Color(1f, 0.4f, 0.1f),
                2f, 6f, 0.08f, 0.18f, 0.25f, 60f, 180f);
            if (sparks != null)
            {
                sparks.Play(true); // follows the bullet as it flies
            }
        }

        private void Update()
        {
            if (glow == null)
            {
                return;
            }
            // Cancel the bullet's scale so the core keeps a fixed size, with a twinkle on top.
            Vector3 ls = transform.lossyScale;
            // Below 0.001 scale the inverse is skipped to avoid a huge or infinite core.
            float invS = Mathf.Abs(ls.x) > 0.001f ? 1f / Mathf.Abs(ls.x) : 1f;
            float twinkle = (0.75f + 0.15f * Mathf.Sin(Time.time * 40f)) * invS;
            glow.transform.localScale = new Vector3(twinkle, twinkle, 1f);
            glow.transform.Rotate(0f, 0f, 900f * Time.deltaTime, Space.Self);
        }
    }

    // Hooked on the gun's projectile setup so each bullet the local Helldiver holder fires can take the drill charge.
    [HarmonyLib.HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class DrillRoundBulletPatch
    {
        private static bool warned;

        private static void Postfix(Gun __instance, GameObject obj)
        {
            if (obj == null || __instance == null)
            {
                return;
            }
            try
            {
                Player holder = __instance.player;
                // Bullets run this on every client; only the local holder's client takes the
                // charge, so each charge is spent once.
                if (holder == null || holder.data == null || !Util.Players.IsLocal(holder.data))
                {
                    return;
                }
                if (holder.GetComponent<HelldiverEffect>() == null)
                {
                    return;
                }
                // holders of the direct-hit cards don't fire drill rounds
                if (holder.GetComponent<RazorEffect>() != null || holder.GetComponent<PulseFistEffect>() != null)
                {
                    return;
                }
                if (!DrillRound.Take(holder))
                {
                    return;
                }
                DrillRound.Apply(obj);
            }
            catch (System.Exception e)
            {
                // Only the first failure is logged, since this runs for every bullet and would
                // flood the log.
                if (warned)
                {
                    return;
                }
                warned = true;
                Plugin.Log?.LogWarning("Helldiver drill round failed (further errors hidden): " + e);
            }
        }
    }
}
