/*
 * Holds the tunable numbers for the Books cards as static BepInEx config entries, grouped by
 * section so each card's settings sit together in the config file. Bind creates or loads every
 * entry from the given ConfigFile and must run before any card reads a .Value, because every field
 * stays null until then. A default applies only when the file has no saved value for that section
 * and key, so renaming a section or key string leaves a player's edited value behind under the old
 * name.
 */
using BepInEx.Configuration;

namespace RedRisingCards.Effects
{
    /// All knobs for the Books cards.
    internal static class BooksConfig
    {
        /// <summary>
        /// Drop-pod settings. With the defaults, three copies counted as two extras give a cooldown
        /// of 3 - 0.5 × 2 = 2s, landing exactly on the 2s floor the description promises, and pod
        /// damage of 40 + 10 × 2 = 60 before falloff.
        /// </summary>
        internal static ConfigEntry<float> RainCooldown, RainCooldownCut,
            RainDamage, RainExtraDamage, RainRadius, RainFallTime, RainLaunch;

        /// <summary>
        /// Discharge and overload settings. With the defaults and two counted extras the charge
        /// fraction is 0.4 - 0.08 × 2 = 0.24, still above the stated 0.15 floor; the three shot
        /// values describe bullets fired during the OverloadSeconds window after each discharge.
        /// </summary>
        internal static ConfigEntry<float> PulseChargeFraction, PulseChargeCut, PulseMinGap,
            PulseNovaDamage, PulseNovaRadius, PulseNovaLaunch, PulseOverloadSeconds,
            PulseShotDamage, PulseShotSpeed, PulseShotSize;

        /// <summary>
        /// Dread settings. DreadDamageCut and DreadSlow are different kinds of number: the first is
        /// a fraction removed (0.3 leaves 70%), the second a multiplier kept (0.8 leaves 80%). Two
        /// counted extras give a cut of 0.3 + 0.1 × 2 = 0.5, below the 0.6 cap.
        /// </summary>
        internal static ConfigEntry<float> DreadSeconds, DreadDamageCut, DreadExtraCut, DreadMaxCut, DreadSlow;

        /// <summary>
        /// Lance settings: the first three shape the lance bullet itself, the Burst trio the area
        /// hit at its impact. Two counted extras give a recharge of 4 - 0.75 × 2 = 2.5s.
        /// </summary>
        internal static ConfigEntry<float> LanceRecharge, LanceRechargeCut,
            LanceDamage, LanceSpeed, LanceSize,
            LanceBurstDamage, LanceBurstRadius, LanceBurstLaunch;

        /// <summary>
        /// Berserk settings. Duration grows with copies (3 + 0.5 × 2 = 4s with two counted extras)
        /// while Cooldown is measured from the start, so with defaults at least 2s of each 6s pass
        /// outside the berserk. ReloadTimeMultiplier scales a time, so values below 1 are faster,
        /// the opposite of FireRateMultiplier.
        /// </summary>
        internal static ConfigEntry<float> BerserkHealth, BerserkSeconds, BerserkExtraSeconds,
            BerserkCooldown, BerserkFireRate, BerserkReload, BerserkMoveSpeed;
        /// <summary>
        /// A ConfigEntry is typed by its value, so this on/off switch needs its own bool
        /// declaration beside the float entries.
        /// </summary>
        internal static ConfigEntry<bool> BerserkRefill;

        /// <summary>
        /// Dive settings. With the defaults a full 8-unit dive at 55 units per second takes about 8
        /// / 55 ≈ 0.15s.
        /// </summary>
        internal static ConfigEntry<float> DiveDistance, DiveSpeed, DiveCooldown, DiveRamDamage, DiveRamLaunch;

        /// <summary>
        /// Lash settings. Reach and damage are multipliers of the current Razor form's values
        /// rather than absolute numbers, so 1 means the same as the cut itself; PullSpeed is an
        /// absolute speed.
        /// </summary>
        internal static ConfigEntry<float> LashReach, LashDamage, LashCooldown, LashPull;

        /// <summary>
        /// Call once with the plugin's ConfigFile before any entry is read. Entries are identified
        /// by section and key together, which is why the key "Cooldown" can appear in several
        /// sections as separate values.
        /// </summary>
        internal static void Bind(ConfigFile config)
        {
            // Section strings such as "Mercury Rain" are part of each entry's identity in the
            // config file, so every entry of one card must use exactly the same spelling.
            RainCooldown = config.Bind("Mercury Rain", "Cooldown", 3f,
                "Seconds between drop pods. A bullet hit (enemy or wall) while it is ready calls a pod down onto that spot.");
            RainCooldownCut = config.Bind("Mercury Rain", "ExtraCopyCooldownCut", 0.5f,
                "Each extra copy takes this many seconds off the cooldown (counted up to 3 copies; never below 2s).");
            RainDamage = config.Bind("Mercury Rain", "PodDamage", 40f,
                "Impact damage to every enemy inside the radius (less toward the edge; a blocking enemy takes none). Rage Knight scales it.");
            RainExtraDamage = config.Bind("Mercury Rain", "ExtraCopyPodDamage", 10f,
                "Each extra copy adds this much pod damage (counted up to 3 copies).");
            RainRadius = config.Bind("Mercury Rain", "PodRadius", 3.2f,
                "Impact radius in world units (the player is ~1.3 wide).");
            RainFallTime = config.Bind("Mercury Rain", "FallSeconds", 0.5f,
                "Seconds the pod takes to fall. When the bullet hit an enemy, the pod follows them until the last 0.15s.");
            RainLaunch = config.Bind("Mercury Rain", "LaunchSpeed", 24f,
                "Speed the impact throws enemies up and away at (less toward the edge).");

            PulseChargeFraction = config.Bind("PulseArmor Overload", "ChargeHealthFraction", 0.4f,
                "The armor discharges once you have lost this fraction of your max health since the last discharge (healing does not drain it).");
            PulseChargeCut = config.Bind("PulseArmor Overload", "ExtraCopyChargeCut", 0.08f,
                "Each extra copy lowers ChargeHealthFraction by this much (counted up to 3 copies; never below 0.15).");
            PulseMinGap = config.Bind("PulseArmor Overload", "MinSecondsBetween", 3f,
                "Minimum seconds between two discharges.");
            PulseNovaDamage = config.Bind("PulseArmor Overload", "NovaDamage", 35f,
                "Pulse nova damage to every enemy in range (less toward the edge; a blocking enemy takes none).");
            PulseNovaRadius = config.Bind("PulseArmor Overload", "NovaRadius", 4.5f,
                "Pulse nova radius in world units.");
            PulseNovaLaunch = config.Bind("PulseArmor Overload", "NovaLaunchSpeed", 28f,
                "Speed the nova throws enemies away at (less toward the edge).");
            PulseOverloadSeconds = config.Bind("PulseArmor Overload", "OverloadSeconds", 3f,
                "Seconds of overloaded shots after each discharge.");
            PulseShotDamage = config.Bind("PulseArmor Overload", "OverloadDamageMultiplier", 1.5f,
                "Bullet damage multiplier while overloaded.");
            PulseShotSpeed = config.Bind("PulseArmor Overload", "OverloadSpeedMultiplier", 1.3f,
                "Bullet speed multiplier while overloaded.");
            PulseShotSize = config.Bind("PulseArmor Overload", "OverloadExtraSize", 0.2f,
                "Bullet radius added while overloaded (Big Bullet is ~0.25).");

            DreadSeconds = config.Bind("Fear Knight", "DreadSeconds", 2f,
                "Your bullet hits fill the enemy with Dread for this long (each hit refreshes it).");
            DreadDamageCut = config.Bind("Fear Knight", "DreadDamageCut", 0.3f,
                "A dreaded enemy's bullets deal this much less damage (0.3 = -30%).");
            DreadExtraCut = config.Bind("Fear Knight", "ExtraCopyDamageCut", 0.1f,
                "Each extra copy adds this much to DreadDamageCut (counted up to 3 copies).");
            DreadMaxCut = config.Bind("Fear Knight", "MaxDamageCut", 0.6f,
                "Cap on the damage cut from copies.");
            DreadSlow = config.Bind("Fear Knight", "DreadMoveSpeed", 0.8f,
                "Movement speed multiplier of a dreaded enemy (0.8 = -20%).");

            LanceRecharge = config.Bind("Lightbringer", "RechargeSeconds", 4f,
                "Seconds from one lance until your next shot is a lance again.");
            LanceRechargeCut = config.Bind("Lightbringer", "ExtraCopyRechargeCut", 0.75f,
                "Each extra copy takes this many seconds off the recharge (counted up to 3 copies; never below 2s).");
            LanceDamage = config.Bind("Lightbringer", "LanceDamageMultiplier", 2f,
                "Damage multiplier of the lance (every bullet of that volley).");
            LanceSpeed = config.Bind("Lightbringer", "LanceSpeedMultiplier", 1.7f,
                "Speed multiplier of the lance.");
            LanceSize = config.Bind("Lightbringer", "LanceExtraSize", 0.25f,
                "Bullet radius added to the lance.");
            LanceBurstDamage = config.Bind("Lightbringer", "BurstDamage", 30f,
                "The lance bursts where it hits (enemy or wall): damage to every enemy in range (less toward the edge). Rage Knight scales it.");
            LanceBurstRadius = config.Bind("Lightbringer", "BurstRadius", 2.8f,
                "Burst radius in world units.");
            LanceBurstLaunch = config.Bind("Lightbringer", "BurstLaunchSpeed", 18f,
                "Speed the burst throws enemies away at.");

            BerserkHealth = config.Bind("Ascomanni Berserk", "HealthThreshold", 0.5f,
                "Taking damage while at or below this fraction of your max health sends you berserk.");
            BerserkSeconds = config.Bind("Ascomanni Berserk", "Duration", 3f,
                "Seconds the berserk lasts.");
            BerserkExtraSeconds = config.Bind("Ascomanni Berserk", "ExtraCopyDuration", 0.5f,
                "Each extra copy adds this many seconds (counted up to 3 copies).");
            BerserkCooldown = config.Bind("Ascomanni Berserk", "Cooldown", 6f,
                "Seconds from one berserk starting until the next can start.");
            BerserkFireRate = config.Bind("Ascomanni Berserk", "FireRateMultiplier", 1.6f,
                "Fire rate multiplier while berserk (1.6 = +60%; Razor cuts read the same stat).");
            BerserkReload = config.Bind("Ascomanni Berserk", "ReloadTimeMultiplier", 0.5f,
                "Reload time multiplier while berserk (0.5 = reloads twice as fast).");
            BerserkMoveSpeed = config.Bind("Ascomanni Berserk", "MoveSpeedMultiplier", 1.3f,
                "Movement speed multiplier while berserk.");
            BerserkRefill = config.Bind("Ascomanni Berserk", "RefillAmmo", true,
                "Going berserk refills your ammo at once.");

            DiveDistance = config.Bind("Gravboot Dive", "DiveDistance", 8f,
                "Jump in mid-air with no jumps left: you dive this far along your aim (world units; the player is ~1.3 wide). Walls still stop you.");
            DiveSpeed = config.Bind("Gravboot Dive", "DiveSpeed", 55f,
                "Dive speed in units/second.");
            DiveCooldown = config.Bind("Gravboot Dive", "Cooldown", 2.5f,
                "Seconds between dives.");
            DiveRamDamage = config.Bind("Gravboot Dive", "RamDamage", 35f,
                "Damage to every enemy the dive passes through (once each per dive; a blocking enemy takes none). Rage Knight scales it.");
            DiveRamLaunch = config.Bind("Gravboot Dive", "RamLaunchSpeed", 26f,
                "Speed a ram throws the enemy at, along your dive.");

            LashReach = config.Bind("Razor Lash", "LashReachMultiplier", 2.3f,
                "A lash reaches this many times your current Razor form's reach, in a thin line along your aim.");
            LashDamage = config.Bind("Razor Lash", "LashDamageMultiplier", 1f,
                "Lash damage x your current Razor form's cut damage. Only enemies beyond the cut's own reach are lashed (no double hits).");
            LashCooldown = config.Bind("Razor Lash", "Cooldown", 2f,
                "Seconds between lashes: the first cut after this lashes.");
            LashPull = config.Bind("Razor Lash", "PullSpeed", 22f,
                "Speed a lashed enemy is dragged toward you at (a blocking enemy is neither hurt nor pulled).");
        }
    }
}
