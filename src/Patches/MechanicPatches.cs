/*
 * Harmony patches hook gun, trail, projectile, movement and health methods to run card effects
 * that live in the effect classes, and Slots decides whether a card may be taken given the cards
 * already held. Most patches first look in a shared static collection on an effect class (ByGun,
 * Guarding, Cutters, Slamming) and leave the game's method alone when it is empty or has no entry.
 * A prefix that returns false skips the original method; AureateArmorPatch passes its prefix
 * result to its postfix through __state. Patches catch their own exceptions and mostly log only
 * the first through a warned flag.
 */
using HarmonyLib;
using UnityEngine;
using Photon.Pun;
using RedRisingCards.Effects;

namespace RedRisingCards.Patches
{

    /// <summary>
    /// Runs after ApplyProjectileStats has set up a freshly fired bullet object, so the changes
    /// here act on that one projectile.
    /// </summary>
    [HarmonyPatch(typeof(Gun), nameof(Gun.ApplyProjectileStats))]
    internal static class GunApplyProjectileStatsPatch
    {
        /// <summary>
        /// Set on the first failure, so later failures of this postfix are swallowed without
        /// logging.
        /// </summary>
        private static bool warned;

        private static void Postfix(Gun __instance, GameObject obj, float damageM)
        {
            if (obj == null || __instance == null) return;
            try
            {
                Apply(__instance, obj, damageM);
            }
            catch (System.Exception ex)
            {
                if (warned)
                    return;
                warned = true;
                Plugin.Log?.LogWarning("Bullet setup (Rage Knight / Razor javelin / Pulse Fist) failed (further errors hidden): " + ex);
            }
        }

        /// <summary>
        /// Applies the rage multiplier first, then branches: javelin shots go to their RazorEffect
        /// and stop there, so only the other shots reach the charged-fist adjustments.
        /// </summary>
        private static void Apply(Gun gun, GameObject obj, float damageM)
        {

            float rageMul = RageKnightEffect.DamageMultiplier(gun.player);
            // A multiplier of exactly 1 leaves the bullet alone; otherwise, for example, 1.5 turns
            // 20 damage into 30.
            if (rageMul != 1f)
            {
                ProjectileHit bulletHit = obj.GetComponent<ProjectileHit>();
                if (bulletHit != null)
                    bulletHit.damage *= rageMul;
            }

            // The shot is recognised from damageM alone; when no owning RazorEffect is registered
            // for this gun, the shot is still returned from without fist handling.
            if (RazorEffect.IsJavelin(damageM))
            {

                if (RazorEffect.ByGun.TryGetValue(gun, out RazorEffect owner) && owner != null)
                    owner.OnJavelinSpawned(obj);
                return;
            }



            // Fist changes apply only to guns registered in PulseFistEffect.ByGun, and a damageM
            // of about 1 is left as an uncharged shot.
            if (!PulseFistEffect.ByGun.ContainsKey(gun))
                return;
            if (Mathf.Approximately(damageM, 1f))
                return;

            float charge = PulseFistEffect.ChargeFromDamageMultiplier(damageM);

            RayCastTrail trail = obj.GetComponent<RayCastTrail>();
            // Trail size grows linearly with charge, adding FistChargedSize times the charge.
            if (trail != null)
                trail.extraSize += charge * Plugin.FistChargedSize.Value;
            ProjectileHit proj = obj.GetComponent<ProjectileHit>();
            // Mathf.Lerp clamps charge to 0..1, so force is scaled from 0.75 at no charge up to
            // FistChargedKnockback at full charge: with a setting of 2, charge 0.5 gives 0.75 +
            // 0.5 × 1.25 = 1.375.
            if (proj != null)
                proj.force *= Mathf.Lerp(0.75f, Plugin.FistChargedKnockback.Value, charge);

            // A charge of 0.97 or more, with PulseOverchargeEffect on the firing player, tags the
            // bullet with PulseBlastShot for UnlockHitPatch to detonate; the component check stops
            // a second tag on the same bullet.
            if (charge >= 0.97f && gun.player != null
                && gun.player.GetComponent<PulseOverchargeEffect>() != null
                && obj.GetComponent<PulseBlastShot>() == null)
                obj.AddComponent<PulseBlastShot>();
        }
    }

    /// <summary>
    /// Prefix on RayCastTrail's private Update; ___lastPos and ___ignoredRig are the trail's
    /// private fields, and lastPos is passed by reference so the guard code can change it.
    /// </summary>
    [HarmonyPatch(typeof(RayCastTrail), "Update")]
    internal static class RazorTrailPatch
    {
        private static bool warnedCut;
        private static bool warnedGuard;

        private static bool Prefix(RayCastTrail __instance, ref Vector3 ___lastPos, Rigidbody2D ___ignoredRig)
        {
            if (__instance == null) return true;

            // Guard zones are tested first; when TryGuardZone returns true, the prefix returns
            // false and the trail's own Update is skipped for that frame. After an error the trail
            // falls through to the javelin check.
            if (RazorEffect.Guarding.Count > 0)
            {
                try
                {
                    if (RazorEffect.TryGuardZone(__instance, ref ___lastPos))
                        return false;
                }
                catch (System.Exception ex)
                {
                    if (!warnedGuard) { warnedGuard = true; Plugin.Log?.LogWarning("Razor blade guard (reach) failed (further errors hidden): " + ex); }
                }
            }

            if (RazorJavelin.Cutters.Count == 0) return true;
            try
            {
                if (!RazorJavelin.Cutters.TryGetValue(__instance, out RazorJavelin effect)) return true;
                // An entry whose RazorJavelin compares equal to null, as a destroyed Unity
                // component does, is dropped from Cutters rather than used.
                if (effect == null) { RazorJavelin.Cutters.Remove(__instance); return true; }
                // CutAhead runs before the original Update, which still runs afterwards, since
                // every path after the guard check returns true.
                effect.CutAhead(__instance, ___lastPos, ___ignoredRig);
            }
            catch (System.Exception ex)
            {
                if (warnedCut) return true;
                warnedCut = true;
                Plugin.Log?.LogWarning("Razor javelin cut failed (further errors hidden): " + ex);
            }
            return true;
        }
    }

    /// <summary>
    /// Targets the Hit overload taking HitInfo and bool. High priority runs it ahead of
    /// normal-priority prefixes, and __runOriginal lets it stand aside when an earlier prefix has
    /// already cancelled the hit.
    /// </summary>
    [HarmonyPatch(typeof(ProjectileHit), "Hit", new[] { typeof(HitInfo), typeof(bool) })]
    internal static class RazorGuardHitPatch
    {
        private static bool warned;

        [HarmonyPriority(Priority.High)]
        private static bool Prefix(ProjectileHit __instance, HitInfo hit, bool __runOriginal)
        {
            if (RazorEffect.Guarding.Count == 0 || !__runOriginal || __instance == null)
                return true;
            try
            {
                // A true result from TryGuardHit means the guard took the hit, so Hit is skipped;
                // on error the hit goes through unchanged.
                return !RazorEffect.TryGuardHit(__instance, hit);
            }
            catch (System.Exception ex)
            {
                if (!warned) { warned = true; Plugin.Log?.LogWarning("Razor blade guard (hit) failed (further errors hidden): " + ex); }
                return true;
            }
        }
    }

    internal static class Slots
    {
        /// <summary>
        /// Lists the six slot labels in the same order as Table's six slot tables.
        /// </summary>
        internal static readonly string[] Names = { "MELEE", "FLIGHT", "AIRJUMP", "DOUBLETAP", "CHEATDEATH", "EVADE" };

        // Each table is one exclusive slot. A card of a slot is refused while the player holds a card
        // from another group of the same slot; cards of one inner group may be held together.
        // A card without allowMultiple is also refused while the player already holds it.
        internal static readonly string[][][] Table = new[]
        {
            // MELEE (26)
            new[]
            {
                new[] {"Razor"}, new[] {"Scissor Blade"},
                new[] {"Mantis Blades", "Gorilla Arms", "Monowire"}, new[] {"Lightsaber"}, new[] {"Kung Fu Download"},
                new[] {"Water Breathing", "Flame Breathing", "Thunder Breathing", "Beast Breathing", "Nichirin Blade"},
                new[] {"Chainsaw Heart"}, new[] {"Katana Arm"}, new[] {"Inverted Spear"}, new[] {"Adamantium Claws"}, new[] {"Mom's Knife"},
                new[] {"Sister Blades"}, new[] {"Moonstone Axe"}, new[] {"Playful Cloud"}, new[] {"Mea Culpa", "Mea Culpa Lunge", "Mea Culpa Throw", "Apodictic Heart"}, new[] {"Ruego al Alba"}, new[] {"Veredicto"}, new[] {"Sarmiento & Centella"},
                new[] {"Exalted Blade", "Chromatic Blade"},
                new[] {"Charge N Slam", "Winch Claw"}, new[] {"Knuckleblaster"}, new[] {"Crucible"},
                new[] {"Crazy Diamond"}, new[] {"Muda Muda Muda"}, new[] {"Ari Ari Ari"}, new[] {"Star Platinum"},
            },
            // FLIGHT (7)
            new[]
            {
                new[] {"Gravity Boots"}, new[] {"Azazel's Soul"}, new[] {"Kamui Shippu"}, new[] {"Jetpack"},
                new[] {"Rooftop Leap", "The One"}, new[] {"Archwing"}, new[] {"The Fool"},
            },
            // AIRJUMP (16)
            new[]
            {
                new[] {"Mana Burst"}, new[] {"Special Beam Cannon"}, new[] {"Web Shooters", "Monowire Web"}, new[] {"Bomb Devil"}, new[] {"Replication"},
                new[] {"Midair Clap"}, new[] {"Bladestorm"}, new[] {"Jump Pad"}, new[] {"Power Within"}, new[] {"Lion's Claw"}, new[] {"Whiplash"},
                new[] {"Gravboot Dive"},
                new[] {"Moon Dragon Ringtail"}, new[] {"Silver Chariot", "Road Roller", "Kyber Rapier"},
                new[] {"Sunlight Overdrive"}, new[] {"Fixed Footing", "Fixed Bullet Hail"},
            },
            // DOUBLETAP (9)
            new[]
            {
                new[] {"Instant Transmission"}, new[] {"Space Stone"}, new[] {"Max Elephant"}, new[] {"Moon Water", "Total Eclipse", "Wolf Howl"},
                new[] {"Switch Teleport", "Fatal Teleport"}, new[] {"Infinity Castle"}, new[] {"Dorarara"}, new[] {"Mandom"}, new[] {"Divine Sandstorm"},
            },
            // CHEATDEATH (10)
            new[]
            {
                new[] {"Miracle", "Lucky Streak"}, new[] {"Aureate Armor"}, new[] {"Second Heart"}, new[] {"Starter Cord"},
                new[] { "Causal Loop" }, new[] { "Big Brother" }, new[] { "Death" }, new[] { "Hellpod Reinforce" }, new[] { "Defibrillator" }, new[] {"Bites the Dust"},
            },
            // EVADE (16)
            new[]
            {
                new[] {"Future Devil"}, new[] {"Mist Breathing", "Transparent World"},
                new[] {"Ultra Instinct", "Mastered Instinct"}, new[] {"Deja Vu"},
                new[] {"Bullet Dodge", "Bullet Time", "Stop Bullets"}, new[] {"Spider-Sense"}, new[] {"Transference"},
                new[] {"Bloodhound Step"}, new[] {"Stamina Dash"}, new[] {"Slayer Dash"},
                new[] {"King Crimson"}, new[] {"Gold Experience Requiem"}, new[] {"D4C Love Train"}, new[] {"String Barrier"}, new[] {"Gently Weeps", "Absolute Zero"}, new[] {"Iron Camouflage", "Razor Ambush"},
            },
        };

        /// <summary>
        /// A null card, player, data or card list counts as allowed. Names are compared as exact
        /// strings, so a card whose cardName differs from every table entry is never limited by a
        /// slot.
        /// </summary>
        internal static bool Allowed(CardInfo card, Player p)
        {
            if (card == null || p == null || p.data == null || p.data.currentCards == null) return true;
            string n = card.cardName;

            if (!card.allowMultiple)
                foreach (CardInfo held in p.data.currentCards)
                    if (held != null && held.cardName == n)
                        return false;

            // For each slot, own is the index of the first group holding the offered card, and a
            // card absent from a slot skips it. Any held card found in another group of that slot
            // refuses the offer: holding a card of the third MELEE group allows another card of
            // that group but refuses one from the first group.
            for (int t = 0; t < Table.Length; t++)
            {
                int own = -1;
                for (int s = 0; s < Table[t].Length && own < 0; s++)
                    if (System.Array.IndexOf(Table[t][s], n) >= 0) own = s;
                if (own < 0) continue;
                foreach (CardInfo held in p.data.currentCards)
                {
                    if (held == null) continue;
                    for (int s = 0; s < Table[t].Length; s++)
                        if (s != own && System.Array.IndexOf(Table[t][s], held.cardName) >= 0) return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Runs before every physics step of PlayerVelocity; only players found in
    /// IronRainEffect.Slamming get TickSlam, so all others stop at the count or lookup.
    /// </summary>
    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class IronRainSlamPatch
    {
        private static bool warned;

        private static void Prefix(PlayerVelocity __instance)
        {
            if (IronRainEffect.Slamming.Count == 0 || __instance == null)
                return;
            try
            {
                if (!IronRainEffect.Slamming.TryGetValue(__instance, out IronRainEffect effect))
                    return;
                if (effect == null) { IronRainEffect.Slamming.Remove(__instance); return; }
                effect.TickSlam(__instance);
            }
            catch (System.Exception ex)
            {
                // The failing player is removed first, so one error is not repeated on every later
                // physics step; only the first error is logged.
                IronRainEffect.Slamming.Remove(__instance);
                if (warned) return;
                warned = true;
                Plugin.Log?.LogWarning("Iron Rain dive failed (further errors hidden): " + ex);
            }
        }
    }

    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class UnlockHitPatch
    {
        private static bool warned;

        /// <summary>
        /// Reads the private hasControl field, so work is done only where that flag is set, and
        /// blocked hits do nothing at all.
        /// </summary>
        private static void Prefix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint, int viewID, bool wasBlocked)
        {
            if (!___hasControl || __instance == null || wasBlocked)
                return;

            Player firer = __instance.ownPlayer;
            if (firer == null)
                return;

            try
            {

                PulseBlastShot boom = __instance.GetComponent<PulseBlastShot>();
                // Used marks the blast as spent, so one bullet detonates at most once at its hit
                // point even if RPCA_DoHit runs again for it.
                if (boom != null && !boom.Used)
                {
                    boom.Used = true;
                    PulseOverchargeEffect.Detonate(firer, hitPoint);
                }

                // The blast above runs before this check, so it fires even when viewID is -1 or
                // the bullet deals no damage; only infestation needs a target view and positive
                // damage.
                if (viewID == -1 || __instance.damage <= 0f)
                    return;
                ParasiteBroodEffect brood = firer.GetComponent<ParasiteBroodEffect>();
                if (brood == null)
                    return;

                PhotonView view = PhotonView.Find(viewID);
                if (view == null) return;
                Player victim = view.GetComponent<Player>();
                // Only a living, non-blocking player of another team is infested; hits on the
                // firer, teammates or views without a Player stop here.
                if (victim == null || victim == firer || victim.teamID == firer.teamID)
                    return;
                if (victim.data == null || victim.data.dead)
                    return;
                if (victim.data.block != null && victim.data.block.IsBlocking())
                    return;

                brood.Infest(victim);
            }
            catch (System.Exception ex)
            {
                if (warned) return;
                warned = true;
                Plugin.Log?.LogWarning("Unlock hit effect failed (further errors hidden): " + ex);
            }
        }
    }

    /// <summary>
    /// VeryLow priority lets other prefixes run first; __state carries the armor effect from prefix
    /// to postfix only when a lethal hit was reduced.
    /// </summary>
    [HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.DoDamage))]
    internal static class AureateArmorPatch
    {
        private static bool warned;

        [HarmonyPriority(Priority.VeryLow)]
        private static bool Prefix(HealthHandler __instance, ref Vector2 damage, bool lethal, bool ignoreBlock, bool __runOriginal, out AureateArmorEffect __state)
        {
            __state = null;
            // If an earlier prefix has already cancelled DoDamage, this one keeps it cancelled and
            // does nothing else.
            if (!__runOriginal) return false;
            if (__instance == null) return true;
            AureateArmorEffect aureate = __instance.GetComponent<AureateArmorEffect>();
            if (aureate == null) return true;
            try
            {
                CharacterData cd = __instance.GetComponent<CharacterData>();
                // Zero damage, a character not playing, dead or respawning, a block in progress
                // (unless ignoreBlock), and an active HelldiverEffect dash all let the original
                // damage through untouched.
                if (cd == null || damage == Vector2.zero || !cd.isPlaying || cd.dead || __instance.isRespawning)
                    return true;
                if (!ignoreBlock && cd.block != null && cd.block.IsBlocking())
                    return true;
                HelldiverEffect helldiver = __instance.GetComponent<HelldiverEffect>();
                if (helldiver != null && helldiver.Dashing)
                    return true;

                // While Invulnerable, every hit that gets past the checks above is cancelled
                // outright.
                if (aureate.Invulnerable)
                    return false;

                // Only hits flagged lethal while the armor is Available can be saved, and only if
                // they would leave health at 0 or below.
                if (!aureate.Available || !lethal)
                    return true;

                if (cd.health - damage.magnitude > 0f)
                    return true;

                // The damage keeps its direction but is shortened to leave 1 health: health 40 and
                // damage (0, -100) become (0, -39); with health at or below 1 the cap is 0.
                float cap = Mathf.Max(0f, cd.health - 1f);
                damage = damage.normalized * cap;
                // Trigger runs before the original DoDamage applies the shortened damage, and
                // AfterSave only runs after it, in the postfix.
                aureate.Trigger();
                __state = aureate;
            }
            catch (System.Exception ex)
            {
                if (!warned)
                {
                    warned = true;
                    Plugin.Log?.LogWarning("Aureate Armor check failed (further errors hidden): " + ex);
                }
            }
            return true;
        }

        /// <summary>
        /// Does work only when the prefix saved a lethal hit; errors from AfterSave are logged
        /// every time, as the message only.
        /// </summary>
        private static void Postfix(AureateArmorEffect __state)
        {
            if (__state == null) return;
            try { __state.AfterSave(); }
            catch (System.Exception ex) { Plugin.Log?.LogWarning("Aureate Armor heal failed: " + ex.Message); }
        }
    }
}
