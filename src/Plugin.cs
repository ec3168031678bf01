/*
 * Boots the card mod under BepInEx. Awake binds the tuning values into static ConfigEntry fields
 * that card and effect code read through Plugin. It then resets those values to defaults when the
 * stored config version is older, applies the Razor settings and initialises MapKit. After that it
 * applies the Harmony patches and logs whether three Razor patch targets carry a prefix from this
 * mod. Order in Awake matters: every entry must be bound before the reset can reach it, and the
 * reset must finish before RazorEffect.ApplyConfig runs. Start, which Unity runs after Awake,
 * builds the cards through UnboundLib and hooks battle start, where OnBattleStart clears per-point
 * state kept by several effect classes.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using RedRisingCards.Cards;
using RedRisingCards.Effects;
using RedRisingCards.Maps;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnityEngine;

namespace RedRisingCards {
    /// <summary>
    /// A hard dependency: BepInEx loads the Unbound library before this plugin and skips this
    /// plugin when that library is missing, so the UnboundLib calls in Start can rely on it being
    /// there.
    /// </summary>
    [BepInDependency("com.willis.rounds.unbound")]
    // Maps Extended is an optional soft dependency: the Sky Citadel map is written next to the mod dll.
    [BepInDependency(MapsExtendedId, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(ModId, ModName, Version)]
    [BepInProcess("Rounds.exe")]
    public class Plugin : BaseUnityPlugin {
        /// <summary>
        /// Serves both as the BepInEx plugin GUID and as the Harmony instance id. BepInEx names
        /// this plugin's config file after the GUID, so changing the string starts a fresh config
        /// file and leaves old values behind. LogPatchStatus compares patch owners against the same
        /// id.
        /// </summary>
        public const string ModId = "com.dalvovik.rounds.redrisingcards";
        public const string ModName = "Red Rising Cards";
        /// <summary>
        /// Shown in the config-reset log line; it is independent of ConfigVersion, so a release
        /// that leaves ConfigVersion alone keeps the user's edited values.
        /// </summary>
        public const string Version = "1.13.0";
        public const string ModInitials = "RR";
        /// <summary>
        /// Looked up in Chainloader.PluginInfos in Awake. The soft dependency only orders loading,
        /// so this plugin still loads without it and WriteMaps is just skipped.
        /// </summary>
        public const string MapsExtendedId = "io.olavim.rounds.mapsextended";
        // When this changes, every Red Rising value in the config resets to the new defaults on
        // next launch (user edits included) and the mod says so in the log. Bump on retunes.
        private const int ConfigVersion = 10;
        // TEST FLAG: flip to false to restore normal rarity balance.
        public const bool AllCommon = true;

        /// <summary>
        /// Maps a card's intended rarity to the one actually used. With AllCommon true, as it is
        /// here, any input, Rare included, comes back as Common; with it false the argument is
        /// returned unchanged.
        /// </summary>
        internal static CardInfo.Rarity Rarity(CardInfo.Rarity normal) {
            return AllCommon ? CardInfo.Rarity.Common : normal;
        }

        /// <summary>
        /// Set in Awake to the component BepInEx creates for this plugin; it stays null until then,
        /// so nothing running earlier can reach through it.
        /// </summary>
        internal static Plugin Instance;
        /// <summary>
        /// Holds this plugin's BepInEx logger so static effect code can log without a Plugin
        /// reference; null before Awake.
        /// </summary>
        internal static ManualLogSource Log;

        // Gravity Boots tuning.
        internal static ConfigEntry<float> BootsDuration;
        /// <summary>
        /// Like every ConfigEntry field here, this is null until Awake binds it. Readers go through
        /// .Value, which reflects later changes made to the entry.
        /// </summary>
        internal static ConfigEntry<float> BootsHorizontalThrust;
        internal static ConfigEntry<float> BootsUpThrust;
        internal static ConfigEntry<float> BootsDownThrust;
        internal static ConfigEntry<float> BootsBlockCooldownAdd;

        // Pulse Fist tuning.
        internal static ConfigEntry<float> FistChargeTime;
        internal static ConfigEntry<float> FistMinDamage;
        internal static ConfigEntry<float> FistMaxDamage;
        internal static ConfigEntry<float> FistKnockback;
        internal static ConfigEntry<float> FistFlatSize;
        internal static ConfigEntry<float> FistChargedSize;
        internal static ConfigEntry<float> FistChargedKnockback;

        // Straight Razor (and form sibling cards) tuning.
        internal static ConfigEntry<float> RazorDamage;
        /// <summary>
        /// Measured from the player's centre. With the player about 1.3 units wide, the default 3.4
        /// reaches roughly 3.4 - 0.65 = 2.75 units past the body's edge.
        /// </summary>
        internal static ConfigEntry<float> RazorReach;
        internal static ConfigEntry<float> RazorArc;
        internal static ConfigEntry<float> RazorCooldown;
        internal static ConfigEntry<float> ScytheDamage;
        internal static ConfigEntry<float> ScytheReach;
        internal static ConfigEntry<float> ScytheArc;
        internal static ConfigEntry<float> ScytheCooldown;
        internal static ConfigEntry<float> ScythePull;
        internal static ConfigEntry<float> TwinDamage;
        internal static ConfigEntry<float> TwinReach;
        internal static ConfigEntry<float> TwinArc;
        internal static ConfigEntry<float> TwinCooldown;
        internal static ConfigEntry<float> RazorKnockback;
        internal static ConfigEntry<float> RazorChargeTime;
        internal static ConfigEntry<float> RazorThrowRecover;
        internal static ConfigEntry<float> RazorJavelinDamage;
        internal static ConfigEntry<float> RazorJavelinSpeed;
        internal static ConfigEntry<float> RazorJavelinGravity;
        internal static ConfigEntry<float> RazorDeflectCooldown;
        internal static ConfigEntry<float> RazorDeflectDamage;
        internal static ConfigEntry<bool> RazorBladeGuard;
        internal static ConfigEntry<bool> TwinDeflects;
        internal static ConfigEntry<float> RazorGuardTime;
        internal static ConfigEntry<float> RazorGuardCone;
        internal static ConfigEntry<float> RazorGuardCooldown;
        internal static ConfigEntry<float> RazorLungeSpeed;
        internal static ConfigEntry<float> RazorLungeDistance;
        internal static ConfigEntry<float> RazorLungeDamage;
        internal static ConfigEntry<int> RazorAirUpLunges;
        internal static ConfigEntry<bool> RazorCutPlatforms;

        // Ghost Cloak tuning.
        internal static ConfigEntry<float> CloakDuration;
        internal static ConfigEntry<float> CloakExtraDurationPerCopy;
        internal static ConfigEntry<float> CloakMaxDuration;
        internal static ConfigEntry<float> CloakBlockCooldownAdd;
        internal static ConfigEntry<float> CloakMoveSpeed;

        // Helldiver tuning.
        internal static ConfigEntry<float> DiveDistance;
        internal static ConfigEntry<float> DiveSpeed;
        internal static ConfigEntry<float> DiveKnockback;
        internal static ConfigEntry<float> DiveSilence;
        internal static ConfigEntry<float> DiveBlockCooldownAdd;
        internal static ConfigEntry<bool> DiveCarveTunnels;
        internal static ConfigEntry<float> DiveTunnelPadding;

        // Sounds (Razor parry, Storm Knight thunder).
        internal static ConfigEntry<float> SoundVolume;

        // Parasite tuning.
        internal static ConfigEntry<float> ParasiteLineLength;
        internal static ConfigEntry<float> ParasiteTurnRate;
        internal static ConfigEntry<float> ParasiteCone;
        internal static ConfigEntry<float> ParasiteRange;
        internal static ConfigEntry<float> ParasiteDamage;
        /// <summary>
        /// A string rather than an enum. Awake limits it to two spellings through
        /// AcceptableValueList, so readers compare against exactly those values.
        /// </summary>
        internal static ConfigEntry<string> ParasiteAimLineMode;

        // Storm Knight tuning.
        internal static ConfigEntry<float> StormBoltDamage;
        internal static ConfigEntry<float> StormArcDamage;
        /// <summary>
        /// An integer count of extra targets. With the default 2, one bolt can hurt up to three
        /// enemies: the struck one plus the two nearest others within ArcRange.
        /// </summary>
        internal static ConfigEntry<int> StormArcTargets;
        internal static ConfigEntry<float> StormArcRange;
        internal static ConfigEntry<float> StormDelay;
        internal static ConfigEntry<float> StormTargetCooldown;
        internal static ConfigEntry<float> StormExtraCopyBonus;

        // Rage Knight tuning.
        internal static ConfigEntry<float> RageMaxBonus;
        internal static ConfigEntry<float> RageFullAtHealth;
        internal static ConfigEntry<float> RageMoveSpeed;
        internal static ConfigEntry<float> RageExtraCopyBonus;

        // Carved tuning.
        internal static ConfigEntry<float> CarvedHealth;
        internal static ConfigEntry<float> CarvedDamage;
        internal static ConfigEntry<float> CarvedSize;
        internal static ConfigEntry<float> CarvedMoveSpeed;

        // Peerless Scarred tuning.
        internal static ConfigEntry<float> PeerlessMultiplier;
        internal static ConfigEntry<float> PeerlessRecharge;
        internal static ConfigEntry<float> PeerlessExtraCopyMultiplier;
        internal static ConfigEntry<float> PeerlessExtraCopyRechargeCut;

        // Unlock-wave tuning (Iron Rain, Overcharge, Howler Ambush, Clawdrill, Parasite Brood,
        // Aureate Armor, Obsidian Frame, Willow Way, Tempest, Blood Fury), bound in BindUnlockConfig.
        internal static ConfigEntry<float> IronRainSlamSpeed;
        internal static ConfigEntry<float> IronRainSteer;
        internal static ConfigEntry<float> IronRainRadius;
        internal static ConfigEntry<float> IronRainDamage;
        internal static ConfigEntry<float> IronRainLaunch;
        internal static ConfigEntry<float> IronRainCrater;
        internal static ConfigEntry<float> IronRainMaxTime;
        internal static ConfigEntry<float> OverchargeRadius;
        internal static ConfigEntry<float> OverchargeDamage;
        internal static ConfigEntry<float> OverchargeLaunch;
        internal static ConfigEntry<float> OverchargeChargeFaster;
        internal static ConfigEntry<float> AmbushDamage;
        internal static ConfigEntry<float> AmbushSilence;
        internal static ConfigEntry<float> AmbushExtraCloak;
        internal static ConfigEntry<float> ClawdrillRamDamage;
        internal static ConfigEntry<float> ClawdrillDistanceBonus;
        internal static ConfigEntry<float> ClawdrillBlockCooldown;
        internal static ConfigEntry<float> BroodDrainPerSecond;
        internal static ConfigEntry<float> BroodDuration;
        internal static ConfigEntry<float> BroodHealFraction;
        internal static ConfigEntry<float> ArmorHealth;
        internal static ConfigEntry<float> ArmorInvulnerableTime;
        internal static ConfigEntry<float> ArmorHealFraction;
        internal static ConfigEntry<float> ObsidianHealth;
        internal static ConfigEntry<float> ObsidianRegen;
        internal static ConfigEntry<float> ObsidianDamage;
        internal static ConfigEntry<float> WillowDamage;
        internal static ConfigEntry<float> WillowReach;
        internal static ConfigEntry<float> WillowGuardTime;
        internal static ConfigEntry<float> TempestDamage;
        internal static ConfigEntry<float> TempestRange;
        /// <summary>
        /// An integer count: each block strikes this many enemies at most, nearest first.
        /// </summary>
        internal static ConfigEntry<int> TempestTargets;
        internal static ConfigEntry<float> FuryDuration;
        internal static ConfigEntry<float> FuryCooldown;
        internal static ConfigEntry<float> FuryMoveSpeed;
        internal static ConfigEntry<float> IronRainExtraDamage;
        internal static ConfigEntry<float> IronRainExtraRadius;
        internal static ConfigEntry<float> OverchargeExtraDamage;
        internal static ConfigEntry<float> AmbushExtraMultiplier;
        internal static ConfigEntry<float> AmbushExtraSilence;
        internal static ConfigEntry<float> ClawdrillExtraRamDamage;
        internal static ConfigEntry<float> BroodExtraDrain;
        internal static ConfigEntry<float> TempestExtraDamage;
        internal static ConfigEntry<float> FuryExtraDuration;
        internal static ConfigEntry<float> FuryExtraCooldownCut;
        internal static ConfigEntry<float> BootsBulletGravity;
        internal static ConfigEntry<float> DiveDrillRoundWindow;
        internal static ConfigEntry<float> TempestBulletSpeed;
        internal static ConfigEntry<float> FuryFireRate;
        internal static ConfigEntry<bool> IronRainReloads;

        // Second-wave tuning (Planetfall, Thunderhead, Reaping Stroke, Imperator Plate, Ripwing),
        // bound in BindSecondWaveConfig.
        internal static ConfigEntry<float> PlanetfallSpeed;
        internal static ConfigEntry<float> PlanetfallRadius;
        internal static ConfigEntry<float> PlanetfallDamage;
        internal static ConfigEntry<float> PlanetfallPoolRadius;
        internal static ConfigEntry<float> PlanetfallPoolSeconds;
        internal static ConfigEntry<float> PlanetfallPoolDps;
        internal static ConfigEntry<float> ThunderheadDamage;
        internal static ConfigEntry<float> ThunderheadInterval;
        internal static ConfigEntry<float> ThunderheadRange;
        internal static ConfigEntry<float> ThunderheadExtraIntervalCut;
        internal static ConfigEntry<float> ReapThreshold;
        internal static ConfigEntry<float> ReapDamage;
        internal static ConfigEntry<float> ReapBlockRefund;
        internal static ConfigEntry<float> PlateHealth;
        internal static ConfigEntry<float> PlateRecharge;
        internal static ConfigEntry<float> PlateNovaDamage;
        internal static ConfigEntry<float> PlateNovaRadius;
        internal static ConfigEntry<float> PlateNovaLaunch;
        internal static ConfigEntry<float> RipwingSpeed;
        internal static ConfigEntry<float> RipwingExtraFlight;
        internal static ConfigEntry<float> RipwingRamDamage;
        internal static ConfigEntry<float> RipwingRamLaunch;
        internal static ConfigEntry<float> RipwingMinSpeed;
        internal static ConfigEntry<float> RipwingRamCooldown;

        // Combo-wave tuning (Wrathbolt, Phantom Drill, Gilded Seeker, Comet Gauntlet),
        // bound in BindComboConfig.
        internal static ConfigEntry<float> WrathRageScale;
        internal static ConfigEntry<float> WrathStrikeDelay;
        internal static ConfigEntry<float> WrathTargetCooldown;
        internal static ConfigEntry<float> WrathLifesteal;
        internal static ConfigEntry<float> PhantomExtraCloak;
        internal static ConfigEntry<float> PhantomDashBonus;
        internal static ConfigEntry<float> PhantomRamDamage;
        internal static ConfigEntry<float> PhantomRamSilence;
        internal static ConfigEntry<float> SeekerTurnRate;
        internal static ConfigEntry<float> SeekerCone;
        internal static ConfigEntry<float> SeekerRange;
        internal static ConfigEntry<float> SeekerSteerTime;
        internal static ConfigEntry<float> SeekerRechargeCut;
        internal static ConfigEntry<float> SeekerSilence;
        internal static ConfigEntry<float> CometDistance;
        internal static ConfigEntry<float> CometSpeed;
        internal static ConfigEntry<float> CometDamage;
        internal static ConfigEntry<float> CometLaunch;
        internal static ConfigEntry<float> CometChargeCut;

        /// <summary>
        /// Unity calls Awake once when BepInEx adds this component, before Start. All binding
        /// happens here, so the values exist before any card is built in Start.
        /// </summary>
        private void Awake() {
            // Set first so that anything called later in Awake can already reach Plugin.Instance
            // and Plugin.Log.
            Instance = this;
            Log = Logger;

            // Config.Bind creates the entry with this default when the file lacks it, and
            // otherwise loads the stored value. The section and key strings identify the entry in
            // the file, so renaming either drops the user's saved value and writes a new default.
            BootsDuration = Config.Bind("Gravity Boots", "Duration", 3f,
                "Seconds of flight after each block. (Gravity Boots is a FLIGHT slot card: one copy only.)");
            // By the description's formula, the defaults give a top air speed of about (2.72 +
            // 2.18) / 0.16 = 30.6 units per second. UpThrust 3.2 gives a climb of about 3.2 / 0.16
            // = 20.
            BootsHorizontalThrust = Config.Bind("Gravity Boots", "HorizontalThrust", 2.18f,
                "Extra sideways push per physics tick. Vanilla air movement is ~2.72, so 2.18 = +80% air speed; top speed is roughly (2.72 + this) / 0.16.");
            BootsUpThrust = Config.Bind("Gravity Boots", "UpThrust", 3.2f,
                "Upward push per physics tick. Top climb speed is roughly this / 0.16.");
            BootsDownThrust = Config.Bind("Gravity Boots", "DownThrust", 0f,
                "Extra downward push per tick (vanilla fast-fall already applies).");
            BootsBlockCooldownAdd = Config.Bind("Gravity Boots", "BlockCooldownAdd", 0.25f,
                "Seconds added to block cooldown by the card (its drawback).");
            // A multiplier on bullet gravity, so 1 leaves bullets untouched and 0.4 keeps 40% of
            // their normal drop.
            BootsBulletGravity = Config.Bind("Gravity Boots", "BulletGravityMultiplier", 0.4f,
                "Gun effect: your bullets' gravity x this (0.4 = 60% less bullet drop, flatter and longer shots; 1 = off).");

            FistChargeTime = Config.Bind("Pulse Fist", "ChargeTime", 1f,
                "Seconds to reach full charge (faster with attack speed).");
            // Tap and full charge bound the damage range: with the defaults a tap hits for 0.5x
            // and a full charge for 2.75x, which is 5.5 times the tap.
            FistMinDamage = Config.Bind("Pulse Fist", "TapDamageMultiplier", 0.5f,
                "Damage multiplier for an uncharged tap shot.");
            FistMaxDamage = Config.Bind("Pulse Fist", "FullChargeDamageMultiplier", 2.75f,
                "Damage multiplier at full charge.");
            FistKnockback = Config.Bind("Pulse Fist", "KnockbackMultiplier", 1.25f,
                "Flat knockback multiplier from the card.");
            // Tap shots use a fixed 0.75x per the description, so with defaults the per-shot
            // knockback spans 0.75x to 1.75x, alongside the flat 1.25x from KnockbackMultiplier.
            FistChargedKnockback = Config.Bind("Pulse Fist", "FullChargeKnockbackMultiplier", 1.75f,
                "Per-shot knockback multiplier at full charge (tap shots get 0.75x).");
            // The radii add: a full charge adds 0.15 + 0.45 = 0.6 to the bullet radius, a bit over
            // twice the ~0.25 the description gives for Big Bullet.
            FistFlatSize = Config.Bind("Pulse Fist", "FlatBulletSize", 0.15f,
                "Bullet radius added at any charge (Big Bullet is ~0.25).");
            FistChargedSize = Config.Bind("Pulse Fist", "ChargedBulletSize", 0.45f,
                "Extra bullet radius added at full charge.");

            // The base for every Razor form. ScytheDamageMultiplier, TwinDamageMultiplier,
            // LungeContactDamage and Willow Way's spin all scale this number, so changing it
            // retunes them all together.
            RazorDamage = Config.Bind("Razor", "CutDamage", 60f,
                "Damage per straight razor cut (vanilla bullet = 55). Reaper Scythe and Twin Razors multiply it. Scales with your damage cards.");
            RazorReach = Config.Bind("Razor", "Reach", 3.4f,
                "Straight razor reach in world units from your centre (player is ~1.3 wide). Grows with your body size.");
            RazorArc = Config.Bind("Razor", "Arc", 140f,
                "Straight razor sweep: degrees of arc in front of you that each cut hits.");
            RazorCooldown = Config.Bind("Razor", "Cooldown", 0.2f,
                "Seconds between straight razor cuts at base attack speed (attack speed cards make it faster).");
            // A multiplier on CutDamage, not a flat value. With defaults a sweep deals 60 x 1.8 =
            // 108, and a Twin Razors cut deals 60 x 0.85 = 51.
            ScytheDamage = Config.Bind("Razor", "ScytheDamageMultiplier", 1.8f,
                "Reaper Scythe: damage per sweep, x CutDamage.");
            ScytheReach = Config.Bind("Razor", "ScytheReach", 4.8f,
                "Reaper Scythe: reach in world units.");
            ScytheArc = Config.Bind("Razor", "ScytheArc", 190f,
                "Reaper Scythe: degrees of arc each sweep hits.");
            // At base attack speed, 0.42 seconds gives about 2.4 scythe sweeps per second.
            // Straight Razor's 0.2 gives 5 cuts per second and Twin's 0.14 about 7.
            ScytheCooldown = Config.Bind("Razor", "ScytheCooldown", 0.42f,
                "Reaper Scythe: seconds between sweeps at base attack speed.");
            ScythePull = Config.Bind("Razor", "ScythePull", 1500f,
                "Reaper Scythe: impulse dragging each enemy hit toward you (and a little up).");
            TwinDamage = Config.Bind("Razor", "TwinDamageMultiplier", 0.85f,
                "Twin Razors: damage per cut, x CutDamage.");
            TwinReach = Config.Bind("Razor", "TwinReach", 3.4f,
                "Twin Razors: reach in world units.");
            TwinArc = Config.Bind("Razor", "TwinArc", 120f,
                "Twin Razors: degrees of arc each cut hits.");
            TwinCooldown = Config.Bind("Razor", "TwinCooldown", 0.14f,
                "Twin Razors: seconds between cuts at base attack speed (the blades alternate).");
            RazorKnockback = Config.Bind("Razor", "Knockback", 1500f,
                "Push on each cut (the scythe pulls instead).");
            // Holding fire longer than this throws instead of cutting. Together with
            // ThrowRecoverTime, a throw takes the blade away for at least 0.4 + 0.7 = 1.1 seconds.
            RazorChargeTime = Config.Bind("Razor", "JavelinChargeTime", 0.4f,
                "Seconds to hold fire before releasing throws the blade.");
            RazorThrowRecover = Config.Bind("Razor", "ThrowRecoverTime", 0.7f,
                "Seconds without a blade after a throw.");
            RazorJavelinDamage = Config.Bind("Razor", "JavelinDamageMultiplier", 3.5f,
                "Thrown blade damage, x your normal bullet damage.");
            RazorJavelinSpeed = Config.Bind("Razor", "JavelinSpeedMultiplier", 2.3f,
                "Thrown blade speed, x a normal bullet.");
            // At 0 the thrown blade neither drops nor lifts; the default 0.05 leaves it 5% of a
            // normal bullet's gravity.
            RazorJavelinGravity = Config.Bind("Razor", "JavelinGravityMultiplier", 0.05f,
                "Thrown blade gravity and lift, x a normal bullet (0 = dead straight).");
            RazorDeflectCooldown = Config.Bind("Razor", "DeflectCooldown", 0.75f,
                "Minimum seconds between parry shots fired back while blocking.");
            // A multiplier on a normal shot, so 0.6 returns 60% damage. DeflectCooldown caps parry
            // shots at one per 0.75 seconds.
            RazorDeflectDamage = Config.Bind("Razor", "DeflectDamage", 0.6f,
                "Damage multiplier of the parry shot fired back when you block a bullet (1 = a normal shot).");
            // The two literals join into one description. This flag gates the guard that
            // BladeGuardTime, BladeGuardCooldown and BladeGuardCone tune, and Willow Way's bullet
            // guard also needs it.
            RazorBladeGuard = Config.Bind("Razor", "BladeGuard", true,
                "A swing guards for BladeGuardTime, at most once per BladeGuardCooldown: enemy bullets that reach the blade (inside its reach) or your body from inside BladeGuardCone of the swing are stopped. " +
                "Razor and Reaper Scythe cut them out of the air; Twin Razors deflect them. Decided on the shooter's client, like a vanilla block, so it works online.");
            RazorGuardTime = Config.Bind("Razor", "BladeGuardTime", 0.15f,
                "Seconds each swing's blade guard lasts.");
            // With 0.15 seconds of guard and a 0.6 second cooldown, at most 0.15 / 0.6 = a quarter
            // of the time is guarded, even while swinging nonstop.
            RazorGuardCooldown = Config.Bind("Razor", "BladeGuardCooldown", 0.6f,
                "Minimum seconds between blade guards: swings inside this window cut enemies but don't guard, so parrying is timed instead of always on.");
            // Measured to either side, so the default 50 covers a 100 degree wedge centred on the
            // swing.
            RazorGuardCone = Config.Bind("Razor", "BladeGuardCone", 50f,
                "Degrees either side of the swing direction the blade guard covers.");
            TwinDeflects = Config.Bind("Razor", "TwinRazorsDeflect", true,
                "Twin Razors send guarded bullets back along your aim at full speed (they become yours and can hit their shooter) instead of just cutting them.");
            // At the default 45 units per second, a 3 unit lunge lasts about 3 / 45 = 0.067
            // seconds.
            RazorLungeDistance = Config.Bind("Razor", "LungeDistance", 3f,
                "Twin Razors: every cut dashes you this far toward your aim, on the ground or in the air (world units; the player is ~1.3 wide).");
            RazorLungeSpeed = Config.Bind("Razor", "LungeSpeed", 45f,
                "Twin Razors: dash speed in units/second.");
            // Scaled from CutDamage: at defaults 0.5 x 60 = 30 per enemy per dash.
            RazorLungeDamage = Config.Bind("Razor", "LungeContactDamage", 0.5f,
                "Twin Razors: the dash itself cuts each enemy it passes through once, for this x CutDamage (0 = off).");
            RazorAirUpLunges = Config.Bind("Razor", "MaxAirUpwardLunges", 5,
                "Twin Razors: how many cuts per airtime may dash you upward (then they dash sideways only until you land or grab a wall), so a flurry can't fly forever.");
            RazorCutPlatforms = Config.Bind("Razor", "CutThinPlatforms", true,
                "Javelin throws (any form) slice a gap through thin platforms (up to 1.3 units thick) and keep flying; thick walls still stop them. Reaper Scythe sweeps cut thin platforms their arc overlaps (at most 2 cuts per swing). The thrower's setting decides.");

            CloakDuration = Config.Bind("Ghost Cloak", "Duration", 2.2f,
                "Seconds invisible after blocking. Firing reveals you early.");
            CloakExtraDurationPerCopy = Config.Bind("Ghost Cloak", "ExtraDurationPerCopy", 0.5f,
                "Extra seconds per additional copy.");
            // Caps the sum. Two Ghost Cloak copies plus Howler Ambush give 2.2 + 0.5 + 0.6 = 3.3
            // seconds. Adding Phantom Drill's extra second would make 4.3, which is held at 4.
            CloakMaxDuration = Config.Bind("Ghost Cloak", "MaxDuration", 4f,
                "Cap on the cloak length from copies, Howler Ambush and Phantom Drill together (points last 5-15s).");
            CloakBlockCooldownAdd = Config.Bind("Ghost Cloak", "BlockCooldownAdd", 0.5f,
                "Seconds added to block cooldown (drawback).");
            CloakMoveSpeed = Config.Bind("Ghost Cloak", "MoveSpeedWhileCloaked", 1.2f,
                "Movement speed multiplier while the cloak lasts (1.2 = +20%).");

            // At 60 units per second, the default 8.5 unit dash takes about 0.14 seconds.
            DiveDistance = Config.Bind("Helldiver", "DashDistance", 8.5f,
                "Dash length in world units (player is ~1.3 wide). Extra copies add 25% each (counted up to 4 copies).");
            DiveSpeed = Config.Bind("Helldiver", "DashSpeed", 60f,
                "Dash speed in units/second.");
            DiveKnockback = Config.Bind("Helldiver", "RamKnockback", 3500f,
                "Impulse on enemies you drill into (no damage).");
            DiveSilence = Config.Bind("Helldiver", "RamSilence", 0.6f,
                "Seconds an enemy you drill into can't shoot or block.");
            // Added per copy, so two copies add 1.5 seconds. Clawdrill's 0.5 per-copy reduction
            // offsets part of it.
            DiveBlockCooldownAdd = Config.Bind("Helldiver", "BlockCooldownAdd", 0.75f,
                "Seconds added to block cooldown (drawback; every copy adds it).");
            DiveCarveTunnels = Config.Bind("Helldiver", "CarveTunnels", true,
                "The dash drills a real tunnel through the walls and platforms it passes (carved the same way on every client; the dasher's setting decides).");
            DiveTunnelPadding = Config.Bind("Helldiver", "TunnelRadiusPadding", 0.35f,
                "Tunnel radius = your body radius + this (world units).");
            // At 0 the drill round is off; otherwise the window starts when the dash ends.
            DiveDrillRoundWindow = Config.Bind("Helldiver", "DrillRoundWindow", 2.5f,
                "Gun effect: after a drill dash ends, your next shot (the whole volley) within this many seconds is a drill round that flies through walls and platforms. 0 = off.");

            // Applies on top of the game's SFX slider, so 0 silences only this mod's sounds.
            SoundVolume = Config.Bind("Sound", "Volume", 1f,
                "Volume of this mod's own sounds (Razor parry, Storm Knight thunder), on top of the game's SFX slider.");

            ParasiteLineLength = Config.Bind("Parasite", "AimLineLength", 28f,
                "Length of the aim line in world units (player is ~1.3 wide). Extra copies add 25%.");
            // With one extra copy the description gives 125 x 1.6 = 200, which is already the cap.
            ParasiteTurnRate = Config.Bind("Parasite", "HomingTurnRate", 125f,
                "Degrees per second a bullet can turn toward an enemy. Extra copies add 60% (capped at 200).");
            // One extra copy widens 30 to 40, which the cap holds at 36.
            ParasiteCone = Config.Bind("Parasite", "HomingCone", 30f,
                "Only visible enemies within this many degrees either side of a bullet's path pull it. Extra copies add 10 (capped at 36). Homing stops 1.5s after the shot.");
            ParasiteRange = Config.Bind("Parasite", "HomingRange", 24f,
                "Only enemies this close to a bullet pull it.");
            ParasiteDamage = Config.Bind("Parasite", "DamageMultiplier", 0.95f,
                "Bullet damage multiplier (the drawback).");
            // BepInEx replaces a value outside the AcceptableValueList with the list's first
            // value, WhileShooting.
            ParasiteAimLineMode = Config.Bind("Parasite", "AimLineMode", "WhileShooting",
                new ConfigDescription(
                    "When your aim line shows. WhileShooting: while you hold fire and for 0.6s after each of your shots. Always: all the time. (With Razor it only shows while lining up a throw.)",
                    new AcceptableValueList<string>("WhileShooting", "Always")));

            StormBoltDamage = Config.Bind("Storm Knight", "BoltDamage", 35f,
                "Damage of the lightning bolt that strikes an enemy your bullet hit.");
            StormArcDamage = Config.Bind("Storm Knight", "ArcDamage", 18f,
                "Damage of each arc that jumps from the struck enemy to a nearby other enemy.");
            StormArcTargets = Config.Bind("Storm Knight", "ArcTargets", 2,
                "How many other enemies (nearest first, within ArcRange) the bolt arcs to.");
            StormArcRange = Config.Bind("Storm Knight", "ArcRange", 6f,
                "How far (world units) the arc can jump. The player is ~1.3 units wide.");
            // Wrathbolt's descriptions name this and TargetCooldown as the Storm Knight-alone
            // values that its own faster settings stand in for.
            StormDelay = Config.Bind("Storm Knight", "StrikeDelay", 0.35f,
                "Seconds between your bullet hitting and the bolt landing.");
            StormTargetCooldown = Config.Bind("Storm Knight", "TargetCooldown", 0.8f,
                "Minimum seconds between bolts on the same enemy.");
            StormExtraCopyBonus = Config.Bind("Storm Knight", "ExtraCopyDamageBonus", 0.4f,
                "Each extra copy multiplies bolt and arc damage by this much more (0.4 = +40%; counted up to 3 copies).");

            // By the description's linear ramp between full health and FullRageHealth, a player at
            // 55% health sits halfway: (1 - 0.55) / (1 - 0.1) = 0.5. The default therefore gives
            // +50% there.
            RageMaxBonus = Config.Bind("Rage Knight", "MaxDamageBonus", 1f,
                "Extra bullet damage at (or below) FullRageHealth. 1 = +100%. It rises linearly from +0% at full health.");
            // The ramp ends here, so a player at 10% health or less gets the whole MaxDamageBonus.
            RageFullAtHealth = Config.Bind("Rage Knight", "FullRageHealth", 0.1f,
                "Health fraction at which the bonus is maxed out (0.1 = 10% health).");
            RageMoveSpeed = Config.Bind("Rage Knight", "MoveSpeedMultiplier", 1.1f,
                "Movement speed multiplier from the card (every copy applies it).");
            // With two copies the cap becomes 1 + 0.5 = 1.5, that is +150% at full rage.
            RageExtraCopyBonus = Config.Bind("Rage Knight", "ExtraCopyMaxBonus", 0.5f,
                "Each extra copy raises MaxDamageBonus by this much (0.5 = +50%; counted up to 3 copies).");

            // All four values are multipliers. With defaults, a 100 health player goes to 170
            // health, shoots 35% harder and moves at 90% speed.
            CarvedHealth = Config.Bind("Carved", "HealthMultiplier", 1.7f,
                "Max health multiplier.");
            CarvedDamage = Config.Bind("Carved", "DamageMultiplier", 1.35f,
                "Bullet damage multiplier.");
            CarvedSize = Config.Bind("Carved", "SizeMultiplier", 1.1f,
                "Body size multiplier (extra health already grows you a little).");
            CarvedMoveSpeed = Config.Bind("Carved", "MoveSpeedMultiplier", 0.9f,
                "Movement speed multiplier.");

            // With two copies the empowered hit is 2.5 + 0.5 = 3x and recharges in 3 - 0.5 = 2.5
            // seconds. OnBattleStart re-arms the star at each battle start.
            PeerlessMultiplier = Config.Bind("Peerless Scarred", "FirstHitDamageMultiplier", 2.5f,
                "Damage multiplier for the empowered hit (your first hit on an enemy each fight, and again after each recharge).");
            PeerlessRecharge = Config.Bind("Peerless Scarred", "RechargeSeconds", 3f,
                "Seconds after the empowered hit lands before it is ready again (0 = once per point).");
            PeerlessExtraCopyMultiplier = Config.Bind("Peerless Scarred", "ExtraCopyMultiplier", 0.5f,
                "Each extra copy adds this to the empowered hit multiplier (counted up to 4 copies).");
            // Floored at 1.5 seconds, so with the defaults three extra copies bring 3 down to
            // exactly 1.5, and further copies change nothing.
            PeerlessExtraCopyRechargeCut = Config.Bind("Peerless Scarred", "ExtraCopyRechargeCut", 0.5f,
                "Each extra copy takes this many seconds off the recharge (never below 1.5s; counted up to 4 copies).");

            // These helpers bind into the same ConfigFile and must run before
            // ResetConfigIfOutdated, which only sees keys that exist when it runs.
            BindUnlockConfig();
            BindSecondWaveConfig();
            BindComboConfig();
            // Binds a further set of entries into this file. It also runs ahead of the reset, so a
            // version bump resets those entries too.
            BooksConfig.Bind(Config);

            // Config.Keys lists only the entries bound so far, so anything bound after this line
            // keeps its stored value across a version bump.
            ResetConfigIfOutdated();
            // Runs after the reset, so RazorEffect starts from this launch's final values.
            RazorEffect.ApplyConfig();
            Log.LogWarning("TEST BUILD: every Red Rising card is Common.");
            // Receives the plugin, its ConfigFile and its logger. It runs before the check below,
            // which reads MapKit.MapsEnabled.
            MapKit.Init(this, Config, Log, "RedRisingCards");
            // Named with ModId, which LogPatchStatus uses to tell this mod's prefixes apart from
            // other mods' prefixes on the same methods.
            Harmony harmony = new Harmony(ModId);
            // PatchAll with no argument applies every [HarmonyPatch] class in the calling
            // assembly.
            harmony.PatchAll();
            LogPatchStatus(harmony);

            // Both conditions are needed: the user's map setting, and the optional plugin actually
            // loaded. The plugin is checked by GUID in the chainloader's table before WriteMaps is
            // ever called.
            if (MapKit.MapsEnabled.Value && Chainloader.PluginInfos.ContainsKey(MapsExtendedId)) {
                WriteMaps();
            }
        }

        // Registers the unlock wave's config entries (Iron Rain, Overcharge, Howler Ambush,
        // Clawdrill, Parasite Brood, Aureate Armor, Obsidian Frame, Willow Way, Tempest, Blood Fury).
        private void BindUnlockConfig() {
            // With the defaults and a second copy, the shockwave deals 50 x 1.25 = 62.5 within 5.5
            // x 1.1 = 6.05 units, per the ExtraCopy entries below.
            IronRainSlamSpeed = Config.Bind("Iron Rain", "SlamSpeed", 60f,
                "Block in midair while holding down: you dive straight down at this speed (units/second) until you land.");
            IronRainSteer = Config.Bind("Iron Rain", "SteerSpeed", 8f,
                "Sideways speed you can steer with during the dive.");
            IronRainRadius = Config.Bind("Iron Rain", "ShockwaveRadius", 5.5f,
                "Landing shockwave radius in world units (the player is ~1.3 wide).");
            IronRainDamage = Config.Bind("Iron Rain", "ShockwaveDamage", 50f,
                "Damage the landing shockwave deals to each enemy in range (a blocking enemy takes none).");
            IronRainLaunch = Config.Bind("Iron Rain", "LaunchSpeed", 38f,
                "Speed the shockwave throws enemies up and away at (less at the edge of the radius).");
            // At 0 there is no crater; the slammer's value is used on every client.
            IronRainCrater = Config.Bind("Iron Rain", "CraterRadius", 1.4f,
                "Radius of the crater the landing punches into the ground (0 = no crater). Carved the same way on every client; the slammer's setting decides.");
            // At the default 60 units per second, a dive gives up after at most about 60 x 2 = 120
            // units of fall.
            IronRainMaxTime = Config.Bind("Iron Rain", "MaxDiveTime", 2f,
                "Seconds a dive may last before it gives up without a shockwave (falling off the map).");
            IronRainExtraDamage = Config.Bind("Iron Rain", "ExtraCopyDamageBonus", 0.25f,
                "Each extra copy: shockwave damage +this fraction (counted up to 3 copies).");
            IronRainExtraRadius = Config.Bind("Iron Rain", "ExtraCopyRadiusBonus", 0.1f,
                "Each extra copy: shockwave radius +this fraction (counted up to 3 copies).");
            IronRainReloads = Config.Bind("Iron Rain", "LandingReloads", true,
                "Gun effect: the landing shockwave instantly refills your ammo.");

            // Only full-charge punches detonate. With a second copy the blast deals 45 + 15 = 60.
            OverchargeRadius = Config.Bind("Overcharge", "BlastRadius", 4f,
                "Full-charge Pulse Fist punches detonate on impact: blast radius in world units.");
            OverchargeDamage = Config.Bind("Overcharge", "BlastDamage", 45f,
                "Blast damage to every enemy in range, on top of the punch itself.");
            OverchargeLaunch = Config.Bind("Overcharge", "BlastLaunchSpeed", 30f,
                "Speed the blast throws enemies away at (less at the edge).");
            // A fraction of charge time: 0.3 turns the default 1 second into 0.7.
            OverchargeChargeFaster = Config.Bind("Overcharge", "ChargeTimeReduction", 0.3f,
                "Pulse Fist charges this much faster (0.3 = 30% less charge time).");
            OverchargeExtraDamage = Config.Bind("Overcharge", "ExtraCopyBlastDamage", 15f,
                "Each extra copy adds this much blast damage (counted up to 3 copies).");

            // Two copies give 2.2 + 0.4 = 2.6x damage and 1 + 0.25 = 1.25 seconds of silence.
            AmbushDamage = Config.Bind("Howler Ambush", "AmbushDamageMultiplier", 2.2f,
                "Damage multiplier for shots fired (or Razor cuts made) out of the Ghost Cloak.");
            AmbushSilence = Config.Bind("Howler Ambush", "AmbushSilence", 1f,
                "Seconds an enemy hit by an ambush can't shoot or block.");
            // Added once to Ghost Cloak: 2.2 + 0.6 = 2.8 seconds before any extra copies, still
            // under MaxDuration.
            AmbushExtraCloak = Config.Bind("Howler Ambush", "ExtraCloakTime", 0.6f,
                "Extra seconds of Ghost Cloak invisibility (once, not per copy).");
            AmbushExtraMultiplier = Config.Bind("Howler Ambush", "ExtraCopyMultiplier", 0.4f,
                "Each extra copy adds this to the ambush damage multiplier (counted up to 3 copies).");
            AmbushExtraSilence = Config.Bind("Howler Ambush", "ExtraCopySilence", 0.25f,
                "Each extra copy adds this many seconds of ambush silence (counted up to 3 copies).");

            // Turns the damageless Helldiver ram into a damaging one. A second copy makes it 55 +
            // 25 = 80, and the dash grows to 8.5 x 1.35 = 11.475 units.
            ClawdrillRamDamage = Config.Bind("Clawdrill", "RamDamage", 55f,
                "Damage your Helldiver drill now deals to each enemy it rams (the knockback and silence stay).");
            ClawdrillDistanceBonus = Config.Bind("Clawdrill", "DashLengthBonus", 0.35f,
                "Helldiver dash length bonus (0.35 = +35%).");
            // Applied per copy, against Helldiver's 0.75 per copy, so one of each leaves a net
            // 0.25 seconds added to block cooldown.
            ClawdrillBlockCooldown = Config.Bind("Clawdrill", "BlockCooldownReduction", 0.5f,
                "Seconds taken off your block cooldown (offsets Helldiver's penalty; every copy applies it).");
            ClawdrillExtraRamDamage = Config.Bind("Clawdrill", "ExtraCopyRamDamage", 25f,
                "Each extra copy adds this much ram damage (counted up to 3 copies).");

            // In half-second ticks, the default 12 per second is 6 per tick. An unrefreshed 3
            // second infestation drains up to 36 and, at HealFraction 1, heals 36; ticks during a
            // block deal nothing.
            BroodDrainPerSecond = Config.Bind("Parasite Brood", "DrainPerSecond", 12f,
                "Bullet hits infest the enemy: they lose this much health per second (dealt in half-second ticks, none while they block).");
            BroodDuration = Config.Bind("Parasite Brood", "InfestSeconds", 3f,
                "How long an infestation lasts; another hit refreshes it.");
            BroodHealFraction = Config.Bind("Parasite Brood", "HealFraction", 1f,
                "You heal this fraction of the drained health (1 = all of it).");
            BroodExtraDrain = Config.Bind("Parasite Brood", "ExtraCopyDrain", 6f,
                "Each extra copy adds this much drain per second (counted up to 3 copies).");

            ArmorHealth = Config.Bind("Aureate Armor", "HealthMultiplier", 1.3f,
                "Max health multiplier.");
            // The save happens once per point unless Imperator Plate's RechargeSeconds re-arms it.
            // OnBattleStart re-arms it at each battle start.
            ArmorInvulnerableTime = Config.Bind("Aureate Armor", "InvulnerableSeconds", 1.5f,
                "Once per point, a killing blow leaves you at 1 health and you take no damage for this long.");
            // A fraction of max health: 0.4 restores 40 for a player with 100 max health.
            ArmorHealFraction = Config.Bind("Aureate Armor", "HealFraction", 0.4f,
                "Fraction of your max health restored when the armor saves you.");

            ObsidianHealth = Config.Bind("Obsidian Frame", "HealthMultiplier", 1.6f,
                "Max health multiplier.");
            // Applied per copy and counted up to 3 copies, so regeneration tops out at 30 per
            // second with the defaults.
            ObsidianRegen = Config.Bind("Obsidian Frame", "Regeneration", 10f,
                "Health regenerated per second, per copy (counted up to 3 copies; health and damage stack like any stat card).");
            ObsidianDamage = Config.Bind("Obsidian Frame", "DamageMultiplier", 1.2f,
                "Bullet damage multiplier.");

            // Scaled from the current Razor form. With Straight Razor defaults, the spin hits for
            // 60 x 1.25 = 75 out to 3.4 x 1.15 = 3.91 units.
            WillowDamage = Config.Bind("Willow Way", "SpinDamageMultiplier", 1.25f,
                "Block: a spinning cut all around you. Damage x your current Razor form's cut damage.");
            WillowReach = Config.Bind("Willow Way", "SpinReachMultiplier", 1.15f,
                "Spin reach x your current Razor form's reach.");
            // Works only with Razor's BladeGuard on. It guards every direction, unlike the swing's
            // BladeGuardCone.
            WillowGuardTime = Config.Bind("Willow Way", "BulletGuardSeconds", 0.4f,
                "The spin cuts enemy bullets from every side for this long (needs Razor BladeGuard on).");

            // A second copy makes each bolt 55 + 20 = 75; invisible enemies are never picked as
            // targets.
            TempestDamage = Config.Bind("Tempest", "BoltDamage", 55f,
                "Block: lightning strikes the nearest enemies for this much (Storm Knight arcs still jump from them).");
            TempestTargets = Config.Bind("Tempest", "Targets", 2,
                "How many enemies (nearest first) each block strikes.");
            TempestRange = Config.Bind("Tempest", "Range", 18f,
                "Only enemies this close (world units) can be struck. Invisible enemies can't be targeted.");
            TempestExtraDamage = Config.Bind("Tempest", "ExtraCopyDamage", 20f,
                "Each extra copy adds this much bolt damage (counted up to 3 copies).");
            // A plain per-copy multiplier, so two copies give 1.2 x 1.2 = 1.44 times bullet speed.
            TempestBulletSpeed = Config.Bind("Tempest", "BulletSpeedMultiplier", 1.2f,
                "Gun effect: bullet speed x this per copy (a normal stat: 1.2 = +20%, every copy applies it again).");

            FuryDuration = Config.Bind("Blood Fury", "Duration", 3f,
                "Block: seconds of blood fury (your Rage Knight bonus counts as maxed out).");
            // The cooldown runs from the start of a fury. The defaults leave 5 - 3 = 2 seconds
            // between one fury ending and the next block that can start one; a second copy makes
            // that 4.5 - 3.5 = 1.
            FuryCooldown = Config.Bind("Blood Fury", "Cooldown", 5f,
                "Seconds from one fury starting until a block can start the next.");
            FuryMoveSpeed = Config.Bind("Blood Fury", "MoveSpeedMultiplier", 1.3f,
                "Movement speed multiplier while the fury lasts.");
            FuryExtraDuration = Config.Bind("Blood Fury", "ExtraCopyDuration", 0.5f,
                "Each extra copy adds this many seconds of fury (counted up to 3 copies).");
            FuryExtraCooldownCut = Config.Bind("Blood Fury", "ExtraCopyCooldownCut", 0.5f,
                "Each extra copy takes this many seconds off the cooldown (counted up to 3 copies).");
            // At 1 the speed-up is off.
            FuryFireRate = Config.Bind("Blood Fury", "FireRateMultiplier", 1.4f,
                "Gun effect: you fire this much faster while the fury lasts (1.4 = +40% fire rate; Razor cuts speed up too). 1 = off.");
        }

        // Registers the second wave's config entries (Planetfall, Thunderhead, Reaping Stroke,
        // Imperator Plate, Ripwing).
        private void BindSecondWaveConfig() {
            // These multiply the Iron Rain values rather than replacing them. With defaults the
            // dive reaches 60 x 1.35 = 81 units per second, and the shockwave covers 5.5 x 1.4 =
            // 7.7 units for 50 x 1.6 = 80 damage.
            PlanetfallSpeed = Config.Bind("Planetfall", "DiveSpeedMultiplier", 1.35f,
                "Iron Rain dive speed multiplier (the meteor falls faster).");
            // Launch grows by the square root: sqrt(1.4) is about 1.18, so the default launch of
            // 38 becomes about 45.
            PlanetfallRadius = Config.Bind("Planetfall", "ImpactRadiusMultiplier", 1.4f,
                "Iron Rain shockwave radius multiplier (the crater grows the same; launch grows with its square root).");
            PlanetfallDamage = Config.Bind("Planetfall", "ImpactDamageMultiplier", 1.6f,
                "Iron Rain shockwave damage multiplier.");
            PlanetfallPoolRadius = Config.Bind("Planetfall", "MoltenRadius", 3.5f,
                "Half-width of the molten pool the impact leaves (world units; the player is ~1.3 wide). 0 = no pool.");
            PlanetfallPoolSeconds = Config.Bind("Planetfall", "MoltenSeconds", 3f,
                "How long the molten pool burns.");
            // Dealt in quarter-second ticks of 7.5. An enemy standing in the pool for all 3
            // seconds takes up to 12 ticks, or 90 damage.
            PlanetfallPoolDps = Config.Bind("Planetfall", "MoltenDamagePerSecond", 30f,
                "Damage per second to enemies standing in the pool (dealt in quarter-second ticks; blocking skips a tick).");

            // The interval shrinks with copies: two copies cut 1.4 to 1.1 seconds, and the result
            // never goes below 0.5.
            ThunderheadDamage = Config.Bind("Thunderhead", "BoltDamage", 35f,
                "Damage of each bolt the storm cloud over your head strikes.");
            // Because a held charge waits for a target, the first enemy to enter Range can be
            // struck at once.
            ThunderheadInterval = Config.Bind("Thunderhead", "Interval", 1.4f,
                "Seconds for the cloud to charge a bolt. With nobody in range it holds the charge and strikes the next enemy who comes close.");
            ThunderheadRange = Config.Bind("Thunderhead", "Range", 10f,
                "Only enemies this close (world units) are struck. Invisible enemies can't be targeted.");
            ThunderheadExtraIntervalCut = Config.Bind("Thunderhead", "ExtraCopyIntervalCut", 0.3f,
                "Each extra copy takes this many seconds off the interval (counted up to 3 copies; never below 0.5s).");

            // A fraction of max health: against a 100 health enemy, cuts at 40 health or lower are
            // reaping strokes.
            ReapThreshold = Config.Bind("Reaping Stroke", "HealthThreshold", 0.4f,
                "Razor cuts (and Willow Way spins) on an enemy at or below this fraction of their max health are reaping strokes.");
            // Stacks on top of the other multipliers: a Straight Razor cut at defaults becomes 60
            // x 2 = 120.
            ReapDamage = Config.Bind("Reaping Stroke", "DamageMultiplier", 2f,
                "Damage multiplier of a reaping stroke (on top of every other Razor multiplier).");
            ReapBlockRefund = Config.Bind("Reaping Stroke", "BlockCooldownRefund", 1.5f,
                "Seconds taken off your block cooldown by each reaping stroke.");

            PlateHealth = Config.Bind("Imperator Plate", "HealthMultiplier", 1.2f,
                "Max health multiplier.");
            // Turns Aureate Armor's once-per-point save into one that re-arms 6 seconds after each
            // save.
            PlateRecharge = Config.Bind("Imperator Plate", "RechargeSeconds", 6f,
                "Seconds after an Aureate Armor save until the save is ready again (without this card it is once per point).");
            PlateNovaDamage = Config.Bind("Imperator Plate", "NovaDamage", 50f,
                "Damage of the golden nova every save releases (less toward the edge).");
            PlateNovaRadius = Config.Bind("Imperator Plate", "NovaRadius", 6f,
                "Radius of the nova (world units).");
            PlateNovaLaunch = Config.Bind("Imperator Plate", "NovaLaunchSpeed", 34f,
                "Speed the nova throws enemies away at (less toward the edge).");

            // Scales Gravity Boots thrust. UpThrust becomes 3.2 x 1.4 = 4.48, roughly 28 units per
            // second of climb by the boots' formula, and flight lasts 3 + 1 = 4 seconds.
            RipwingSpeed = Config.Bind("Ripwing", "FlightThrustMultiplier", 1.4f,
                "Gravity Boots flight thrust multiplier.");
            RipwingExtraFlight = Config.Bind("Ripwing", "ExtraFlightSeconds", 1f,
                "Extra seconds of Gravity Boots flight.");
            RipwingRamDamage = Config.Bind("Ripwing", "RamDamage", 40f,
                "Damage to each enemy you fly into (a blocking enemy takes none).");
            RipwingRamLaunch = Config.Bind("Ripwing", "RamLaunchSpeed", 30f,
                "Speed a ram throws the enemy at, along your flight.");
            // Rams need at least 5 units per second of flight, so drifting slowly into an enemy
            // deals nothing.
            RipwingMinSpeed = Config.Bind("Ripwing", "MinRamSpeed", 5f,
                "You only ram while flying at least this fast (units/second).");
            // Counted per enemy: one flight can ram several enemies, but the same one only once
            // every 0.7 seconds.
            RipwingRamCooldown = Config.Bind("Ripwing", "RamCooldown", 0.7f,
                "Seconds before the same enemy can be rammed again.");
        }

        // Registers the combo wave's config entries (Wrathbolt, Phantom Drill, Gilded Seeker,
        // Comet Gauntlet), all of which build on an earlier card.
        private void BindComboConfig() {
            // At half rage (+50%) the factor is 1 + 1.25 x 0.5 = 1.625, which lifts a 35 damage
            // Storm Knight bolt to about 57.
            WrathRageScale = Config.Bind("Wrathbolt", "RageScale", 1.25f,
                "Storm Knight (and Tempest) bolts and arcs deal x(1 + this x your current Rage Knight bonus). At full rage (+100%) and 1.25 that is x2.25.");
            WrathStrikeDelay = Config.Bind("Wrathbolt", "StrikeDelay", 0.12f,
                "Seconds between your bullet hitting and the bolt landing (Storm Knight alone: StrikeDelay).");
            WrathTargetCooldown = Config.Bind("Wrathbolt", "TargetCooldown", 0.5f,
                "Minimum seconds between bolts on the same enemy (Storm Knight alone: TargetCooldown).");
            // At 0.25, a 57 damage bolt heals about 14.
            WrathLifesteal = Config.Bind("Wrathbolt", "Lifesteal", 0.25f,
                "You heal this fraction of the bolt and arc damage you deal (a blocking enemy gives nothing).");

            // Added to Ghost Cloak's 2.2 for 3.2 seconds. Howler Ambush's 0.6 then makes 3.8,
            // still under the 4 second cap.
            PhantomExtraCloak = Config.Bind("Phantom Drill", "ExtraCloakSeconds", 1f,
                "Block: one merged action, cloak then an unseen drill dash. The cloak lasts this much longer (still capped by Ghost Cloak MaxDuration).");
            // Applied to the Helldiver base: 8.5 x 1.3 = 11.05 units for the phantom dash.
            PhantomDashBonus = Config.Bind("Phantom Drill", "DashLengthBonus", 0.3f,
                "Helldiver dash length bonus for the phantom dash (0.3 = +30%).");
            // Added to Clawdrill's ram damage, so a cloaked ram with one of each deals 55 + 45 =
            // 100.
            PhantomRamDamage = Config.Bind("Phantom Drill", "RamDamage", 45f,
                "Damage of a ram made while still cloaked (added to Clawdrill's).");
            PhantomRamSilence = Config.Bind("Phantom Drill", "RamSilence", 1.2f,
                "Seconds a ram made while cloaked silences (instead of Helldiver RamSilence).");

            // These values apply only while the Peerless star is ready, and they exceed Parasite's
            // own homing, which caps at 200 degrees per second.
            SeekerTurnRate = Config.Bind("Gilded Seeker", "SeekerTurnRate", 420f,
                "While your Peerless star is ready, your shots hunt: homing degrees per second (Parasite alone caps at 200).");
            SeekerCone = Config.Bind("Gilded Seeker", "SeekerCone", 70f,
                "Seeker shots lock on to visible enemies within this many degrees either side of their path.");
            SeekerRange = Config.Bind("Gilded Seeker", "SeekerRange", 32f,
                "Seeker shots only steer toward enemies this close.");
            SeekerSteerTime = Config.Bind("Gilded Seeker", "SeekerSteerTime", 2.5f,
                "Seconds after the shot a seeker keeps steering (Parasite alone: 1.5).");
            // Cutting 40% off the time turns the 3 second Peerless recharge into 1.8 seconds.
            SeekerRechargeCut = Config.Bind("Gilded Seeker", "RechargeReduction", 0.4f,
                "Peerless Scarred recharges this much faster (0.4 = 40% less time).");
            SeekerSilence = Config.Bind("Gilded Seeker", "EmpoweredSilence", 0.5f,
                "Seconds the empowered (Peerless) hit silences the enemy.");

            // At 55 units per second, the 7 unit comet dash takes about 0.13 seconds.
            CometDistance = Config.Bind("Comet Gauntlet", "DashDistance", 7f,
                "While flying with Gravity Boots, a full-charge Pulse Fist punch hurls you this far after it (world units).");
            CometSpeed = Config.Bind("Comet Gauntlet", "DashSpeed", 55f,
                "Comet dash speed (units/second).");
            CometDamage = Config.Bind("Comet Gauntlet", "CometDamage", 40f,
                "Damage to every enemy the comet passes through (once each per dash; a blocking enemy takes none).");
            CometLaunch = Config.Bind("Comet Gauntlet", "CometLaunchSpeed", 32f,
                "Speed the comet throws the enemies it hits at, along the dash.");
            // Applies only while flying: 1 second of charge becomes 0.6.
            CometChargeCut = Config.Bind("Comet Gauntlet", "FlyingChargeReduction", 0.4f,
                "Pulse Fist charges this much faster while you fly (0.4 = 40% less charge time).");
        }

        // Logs whether the Razor patches landed. A silent patch failure means the Razor does
        // nothing in game, so this line is the first thing to check when it does.
        private void LogPatchStatus(Harmony harmony) {
            // The whole check sits in a try so that a reflection or Harmony error only costs the
            // log line, not the rest of Awake.
            try {
                // Found by name through AccessTools, which returns null for a missing method. Hit
                // is matched by its exact parameter list so that an overload can't be picked
                // instead.
                System.Reflection.MethodInfo[] targets = {
                    AccessTools.Method(typeof(PlayerVelocity), "FixedUpdate"),
                    AccessTools.Method(typeof(ProjectileHit), "Hit", new System.Type[] { typeof(HitInfo), typeof(bool) }),
                    AccessTools.Method(typeof(RayCastTrail), "Update")
                };
                // Must keep the same order and length as targets, because entry i labels
                // targets[i].
                string[] names = { "PlayerVelocity.FixedUpdate (Twin Razors lunge)", "ProjectileHit.Hit (blade guard on hits)", "RayCastTrail.Update (blade guard in reach, javelin cuts)" };
                List<string> status = new List<string>();
                for (int i = 0; i < names.Length; i++) {
                    // Reset for each target; it stays false when the method wasn't found or has no
                    // patch info.
                    bool ours = false;
                    if (targets[i] != null) {
                        // Harmony.GetPatchInfo returns null for a method that nobody has patched.
                        HarmonyLib.Patches info = Harmony.GetPatchInfo(targets[i]);
                        if (info != null) {
                            // Only prefixes are checked, so a postfix or transpiler from this mod
                            // on the same method would still read MISSING.
                            foreach (Patch patch in info.Prefixes) {
                                // A patch's owner is the id of the Harmony instance that applied
                                // it, so other mods' prefixes on the same method don't count.
                                if (patch.owner == harmony.Id) {
                                    ours = true;
                                }
                            }
                        }
                    }
                    // Produces entries such as "ProjectileHit.Hit (blade guard on hits) OK".
                    status.Add(names[i] + (ours ? " OK" : " MISSING"));
                }
                // All three results go into one info line so they can be read together in the log.
                Log.LogInfo("Razor patches: " + string.Join(", ", status.ToArray()));
            } catch (System.Exception exception) {
                // The check only reports: a failure here is logged as a warning and Awake carries
                // on.
                Log.LogWarning("Couldn't check Razor patches: " + exception.Message);
            }
        }

        // Reset Red Rising config values when the version changes, so retunes always apply.
        private void ResetConfigIfOutdated() {
            // Defaults to 0, so a first launch, or a config written before versioning, counts as
            // outdated. On a first launch the reset just writes defaults over defaults.
            ConfigEntry<int> version = Config.Bind("Meta", "ConfigVersion", 0, "Internal. Lets updates reset tuned defaults.");
            // Using >= leaves a file already at this version, or one stamped by a build with a
            // higher ConfigVersion, untouched.
            if (version.Value >= ConfigVersion) {
                return;
            }
            // Takes a snapshot of the keys bound so far in this plugin's ConfigFile before any
            // values are rewritten.
            List<ConfigDefinition> keys = new List<ConfigDefinition>(Config.Keys);
            foreach (ConfigDefinition key in keys) {
                // Meta is skipped so the version entry isn't reset to 0. Every other section in
                // the file is reset, including the entries BooksConfig bound.
                if (key.Section != "Meta") {
                    // Writes each entry's Bind default back through BoxedValue, which works the
                    // same for float, int, bool and string entries without knowing their types.
                    Config[key].BoxedValue = Config[key].DefaultValue;
                }
            }
            // Stamped only after every value has been reset, so the next launch returns early.
            version.Value = ConfigVersion;
            // Writes the reset values and the new version stamp to the config file.
            Config.Save();
            Log.LogInfo("Config reset to the " + Version + " defaults (config version " + ConfigVersion + ").");
        }

        // Kept in its own method so the Maps Extended types are only touched when the dependency exists.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteMaps() {
            try {
                // Info.Location is the path of the loaded dll, so this is the directory the dll
                // sits in.
                string folder = System.IO.Path.GetDirectoryName(Info.Location);
                // The folder counts as the mod's own only when its name contains a hyphen. A dll
                // dropped straight into the plugins directory gives "plugins", which has none, so
                // the fixed folder under Paths.PluginPath is used; a null directory takes the same
                // fallback.
                if (folder == null || !System.IO.Path.GetFileName(folder).Contains("-")) {
                    // Loaded without its folder name: use the mod folder itself.
                    folder = System.IO.Path.Combine(Paths.PluginPath, "dalvovik-RedRisingCards");
                }
                // Any exception from writing is caught below, so a failed map write doesn't stop
                // Awake.
                SkyCitadelMap.Write(folder);
            } catch (System.Exception exception) {
                // Logs the whole exception, stack trace included, unlike the Message-only warning
                // in LogPatchStatus.
                Log.LogWarning("Couldn't write the Sky Citadel map: " + exception);
            }
        }

        /// <summary>
        /// Unity calls Start after this component's Awake, so the config entries and patches are
        /// all in place before any card is built.
        /// </summary>
        private void Start() {
            // Only Gravity Boots and Pulse Fist keep their built CardInfo, which the callback
            // stores in a static Card field; the other cards are built without a callback here.
            CustomCard.BuildCard<GravityBootsCard>(card => GravityBootsCard.Card = card);
            CustomCard.BuildCard<PulseFistCard>(card => PulseFistCard.Card = card);
            CustomCard.BuildCard<RazorCard>();
            CustomCard.BuildCard<ReaperScytheCard>();
            CustomCard.BuildCard<TwinRazorsCard>();
            CustomCard.BuildCard<GhostCloakCard>();
            CustomCard.BuildCard<HelldiverCard>();
            CustomCard.BuildCard<ParasiteCard>();
            CustomCard.BuildCard<CarvedCard>();
            CustomCard.BuildCard<PeerlessScarredCard>();
            CustomCard.BuildCard<StormKnightCard>();
            CustomCard.BuildCard<RageKnightCard>();
            CustomCard.BuildCard<IronRainCard>();
            CustomCard.BuildCard<OverchargeCard>();
            CustomCard.BuildCard<HowlerAmbushCard>();
            CustomCard.BuildCard<ClawdrillCard>();
            CustomCard.BuildCard<ParasiteBroodCard>();
            CustomCard.BuildCard<AureateArmorCard>();
            CustomCard.BuildCard<ObsidianFrameCard>();
            CustomCard.BuildCard<WillowWayCard>();
            CustomCard.BuildCard<TempestCard>();
            CustomCard.BuildCard<BloodFuryCard>();
            CustomCard.BuildCard<PlanetfallCard>();
            CustomCard.BuildCard<ThunderheadCard>();
            CustomCard.BuildCard<ReapingStrokeCard>();
            CustomCard.BuildCard<ImperatorPlateCard>();
            CustomCard.BuildCard<RipwingCard>();
            CustomCard.BuildCard<WrathboltCard>();
            CustomCard.BuildCard<PhantomDrillCard>();
            CustomCard.BuildCard<GildedSeekerCard>();
            CustomCard.BuildCard<CometGauntletCard>();
            // Registers the further cards that BooksCards builds, after all the ones above.
            BooksCards.Register();

            // Registered once, here. UnboundLib then runs OnBattleStart at the start of each
            // battle.
            GameModeManager.AddHook(GameModeHooks.HookBattleStart, OnBattleStart);
            // Called last, after the cards and the battle-start hook are set up.
            MapKit.Start();
        }

        // New point: recharge the Peerless Scarred star, the Aureate Armor save, the Blood Fury
        // cooldown, clear leftover molten pools, reset Thunderhead and Comet Gauntlet, and drop
        // pending drill rounds.
        private static System.Collections.IEnumerator OnBattleStart(IGameModeHandler gm) {
            // Each call resets shared static state in an effect class. All seven calls run on the
            // iterator's first step, since yield break ends it there with no frame wait.
            PeerlessScarredEffect.RearmAll();
            AureateArmorEffect.RearmAll();
            BloodFuryEffect.ResetAll();
            MoltenPool.ClearAll();
            ThunderheadEffect.ResetAll();
            CometGauntletEffect.ResetAll();
            DrillRound.ClearAll();
            // Ends the coroutine at once, so the game mode isn't held up by this hook.
            yield break;
        }
    }
}
