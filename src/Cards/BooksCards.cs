/*
 * Registers seven cards with UnboundLib, restricts Razor Lash to holders of a Razor card, and
 * clears shared effect state through Books.ResetAll at game end and battle start. It then checks
 * that this mod's Harmony patches are attached to five game methods and logs the result. Each card
 * class pairs with an effect type through StackingEffectCard and supplies its title, text, art,
 * rarity, theme and stat rows. The text reads BooksConfig values, or effect helpers such as
 * CooldownFor(0), each time a getter runs, so it follows the current config.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RedRisingCards.Effects;
using RedRisingCards.Patches;
using RedRisingCards.Util;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnityEngine;

namespace RedRisingCards.Cards
{
    /// <summary>
    /// The later-books cards: the orbital bombardment, the charge-and-overload gun, the dread
    /// knight, the light lance, the berserk, the Dive, and the upgraded Razor.
    /// </summary>
    internal static class BooksCards
    {
        /// <summary>
        /// These hold the same strings the card classes return from GetTitle. RazorLash is the only
        /// one used in this file, as the key under which CardGate.Unlocks stores its required
        /// cards.
        /// </summary>
        internal const string MercuryRain = "Mercury Rain";
        internal const string PulseArmorOverload = "PulseArmor Overload";
        internal const string FearKnight = "Fear Knight";
        internal const string Lightbringer = "Lightbringer";
        internal const string AscomanniBerserk = "Ascomanni Berserk";
        internal const string GravbootDive = "Gravboot Dive";
        internal const string RazorLash = "Razor Lash";

        /// <summary>
        /// Sets the Razor Lash gate, builds the seven cards in a fixed order, hooks the reset, and
        /// logs the patch check last. That check only reads Harmony state and catches its own
        /// errors, so it cannot stop the registration above it.
        /// </summary>
        internal static void Register()
        {
            // Razor Lash is only offered to players that hold one of the Razor cards
            CardGate.Unlocks[RazorLash] = new[] { CardGate.Razor, CardGate.ReaperScythe, CardGate.TwinRazors };

            CustomCard.BuildCard<MercuryRainCard>();
            CustomCard.BuildCard<PulseArmorOverloadCard>();
            CustomCard.BuildCard<FearKnightCard>();
            CustomCard.BuildCard<LightbringerCard>();
            CustomCard.BuildCard<AscomanniBerserkCard>();
            CustomCard.BuildCard<GravbootDiveCard>();
            CustomCard.BuildCard<RazorLashCard>();

            // One handler at two points means Books.ResetAll runs when a game ends and again as
            // each battle starts, so state from one round is gone before the next.
            GameModeManager.AddHook(GameModeHooks.HookPointEnd, ResetHook);
            GameModeManager.AddHook(GameModeHooks.HookBattleStart, ResetHook);

            // Log whether the later-books patches are applied.
            LogPatchStatus();
        }

        /// <summary>
        /// The hook must be an IEnumerator to fit GameModeManager's signature. Its work runs on the
        /// first MoveNext, and yield break ends it at once, so the game mode waits no frames on it.
        /// </summary>
        private static IEnumerator ResetHook(IGameModeHandler gm)
        {
            Books.ResetAll();
            yield break;
        }

        /// <summary>
        /// For each (label, target method, patch class) entry, asks Harmony for the patches on the
        /// target. A target counts as patched only if one of its prefixes or postfixes belongs to
        /// Plugin.ModId and is declared on the expected patch class. Transpilers and finalizers are
        /// not examined. Each entry becomes "label OK" or "label MISSING".
        /// </summary>
        private static void LogPatchStatus()
        {
            try
            {
                var checks = new (string name, System.Reflection.MethodInfo method, Type owner)[]
                {
                    ("Gun.ApplyProjectileStats (overload/lance/dread shots)", AccessTools.Method(typeof(Gun), "ApplyProjectileStats"), typeof(BooksBulletPatch)),
                    ("ProjectileHit.RPCA_DoHit (pods/bursts/dread)", AccessTools.Method(typeof(ProjectileHit), "RPCA_DoHit"), typeof(BooksHitPatch)),
                    ("PlayerVelocity.FixedUpdate (Gravboot Dive)", AccessTools.Method(typeof(PlayerVelocity), "FixedUpdate"), typeof(BooksDivePatch)),
                    ("Gravity.FixedUpdate (Gravboot Dive)", AccessTools.Method(typeof(Gravity), "FixedUpdate"), typeof(BooksDiveGravityPatch)),
                    ("RazorEffect.OwnerSwing (Razor Lash)", AccessTools.Method(typeof(RazorEffect), "OwnerSwing"), typeof(BooksLashPatch)),
                };
                var results = new List<string>();
                foreach (var check in checks)
                {
                    bool patched = false;
                    var info = check.method != null ? Harmony.GetPatchInfo(check.method) : null;
                    if (info != null)
                    {
                        foreach (var p in info.Prefixes.Concat(info.Postfixes))
                        {
                            // Both tests are needed. A patch from another Harmony instance, or
                            // from a different patch class of this mod, on the same method does
                            // not mark the entry OK.
                            if (p.owner == Plugin.ModId && p.PatchMethod.DeclaringType == check.owner)
                                patched = true;
                        }
                    }
                    results.Add($"{check.name} {(patched ? "OK" : "MISSING")}");
                }
                // The "7" is literal text that matches the seven BuildCard calls above. Because of
                // the null-conditional, nothing is written if Plugin.Log is null.
                Plugin.Log?.LogInfo($"[RR BOOKS] 7 later-books cards registered. Patches: {string.Join(", ", results)}");
            }
            catch (Exception e)
            {
                // Any exception during the check, for example from a type lookup, is reduced to a
                // warning, so Register still finishes.
                Plugin.Log?.LogWarning($"[RR BOOKS] Couldn't check the later-books patches: {e.Message}");
            }
        }

        /// <summary>
        /// Shared builder for the stat rows of the cards below. Every row it makes has its simple
        /// amount set to notAssigned, and only the positive flag, label and amount text change.
        /// </summary>
        internal static CardInfoStat Row(bool positive, string stat, string amount) =>
            new CardInfoStat { positive = positive, stat = stat, amount = amount, simepleAmount = CardInfoStat.SimpleAmount.notAssigned };
    }

    public class MercuryRainCard : StackingEffectCard<MercuryRainEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Copies are allowed; the text gives the bonus damage and the cooldown cut per copy.
            cardInfo.allowMultiple = true;
        }
        protected override string GetTitle() => "Mercury Rain";
        protected override string GetDescription() => $"Bullet hits call an orbital drop pod onto the spot. +{BooksConfig.RainExtraDamage.Value:0} dmg per copy.";
        protected override GameObject GetCardArt() => CardArt.Get("mercury_rain");
        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);
        protected override CardInfoStat[] GetStats() => new[]
        {
            BooksCards.Row(true, "Drop pod", $"{BooksConfig.RainDamage.Value:0} dmg"),
            BooksCards.Row(true, "Cooldown", $"{MercuryRainEffect.CooldownFor(0):0.#}s"),
            BooksCards.Row(true, "Cooldown/copy", $"-{BooksConfig.RainCooldownCut.Value:0.##}s"),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    public class PulseArmorOverloadCard : StackingEffectCard<PulseArmorEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
        }
        protected override string GetTitle() => "PulseArmor Overload";
        protected override string GetDescription() =>
            $"Lose {PulseArmorEffect.ChargeFractionFor(0) * 100f:0}% HP (-{BooksConfig.PulseChargeCut.Value * 100f:0}% per copy): pulse nova, then {BooksConfig.PulseOverloadSeconds.Value:0.#}s of overloaded shots.";
        protected override GameObject GetCardArt() => CardArt.Get("pulsearmor_overload");
        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);
        protected override CardInfoStat[] GetStats() => new[]
        {
            BooksCards.Row(true, "Pulse nova", $"{BooksConfig.PulseNovaDamage.Value:0} dmg"),
            BooksCards.Row(true, "Shot damage", $"+{(BooksConfig.PulseShotDamage.Value - 1f) * 100f:0}%"),
            BooksCards.Row(true, "Shot speed", $"+{(BooksConfig.PulseShotSpeed.Value - 1f) * 100f:0}%"),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    public class FearKnightCard : StackingEffectCard<FearKnightEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
        }
        protected override string GetTitle() => "Fear Knight";
        protected override string GetDescription() => $"Your hits fill enemies with Dread. Each extra copy: -{BooksConfig.DreadExtraCut.Value * 100f:0}% more.";
        protected override GameObject GetCardArt() => CardArt.Get("fear_knight");
        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);
        protected override CardInfoStat[] GetStats() => new[]
        {
            BooksCards.Row(true, "Dread", $"{BooksConfig.DreadSeconds.Value:0.#}s"),
            BooksCards.Row(true, "Their damage", $"-{FearKnightEffect.CutFor(0) * 100f:0}%"),
            BooksCards.Row(true, "Their speed", $"-{(1f - Mathf.Clamp(BooksConfig.DreadSlow.Value, 0.2f, 1f)) * 100f:0}%"),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    public class LightbringerCard : StackingEffectCard<LightbringerEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
        }
        protected override string GetTitle() => "Lightbringer";
        protected override string GetDescription() =>
            $"Every {LightbringerEffect.RechargeFor(0):0.#}s your next shot is a lance of light. -{BooksConfig.LanceRechargeCut.Value:0.##}s per extra copy.";
        protected override GameObject GetCardArt() => CardArt.Get("lightbringer");
        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);
        protected override CardInfoStat[] GetStats() => new[]
        {
            BooksCards.Row(true, "Lance damage", $"x{BooksConfig.LanceDamage.Value:0.#}"),
            BooksCards.Row(true, "Light burst", $"{BooksConfig.LanceBurstDamage.Value:0} dmg"),
            BooksCards.Row(true, "Lance speed", $"+{(BooksConfig.LanceSpeed.Value - 1f) * 100f:0}%"),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    public class AscomanniBerserkCard : StackingEffectCard<AscomanniBerserkEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            cardInfo.allowMultiple = true;
        }
        protected override string GetTitle() => "Ascomanni Berserk";
        protected override string GetDescription() =>
            $"Hurt below {Mathf.Clamp01(BooksConfig.BerserkHealth.Value) * 100f:0}% health: berserk for {AscomanniBerserkEffect.DurationFor(0):0.#}s (+{BooksConfig.BerserkExtraSeconds.Value:0.#}s per copy). {BooksConfig.BerserkCooldown.Value:0.#}s cooldown.";
        protected override GameObject GetCardArt() => CardArt.Get("ascomanni_berserk");
        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);
        protected override CardInfoStat[] GetStats() => new[]
        {
            BooksCards.Row(true, "Fire rate", $"+{(Mathf.Clamp(BooksConfig.BerserkFireRate.Value, 1f, 3f) - 1f) * 100f:0}%"),
            BooksCards.Row(true, "Reload time", $"-{(1f - Mathf.Clamp(BooksConfig.BerserkReload.Value, 0.1f, 1f)) * 100f:0}%"),
            BooksCards.Row(true, "Move speed", $"+{(Mathf.Clamp(BooksConfig.BerserkMoveSpeed.Value, 0.5f, 3f) - 1f) * 100f:0}%"),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DestructiveRed;
    }

    public class GravbootDiveCard : StackingEffectCard<GravbootDiveEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Only one copy may be taken, so the description and stat rows state no per-copy
            // change.
            cardInfo.allowMultiple = false;
        }
        protected override string GetTitle() => "Gravboot Dive";
        protected override string GetDescription() => "Jump in mid-air: your gravBoots hurl you along your aim, ramming.";
        protected override GameObject GetCardArt() => CardArt.Get("gravboot_dive");
        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);
        protected override CardInfoStat[] GetStats() => new[]
        {
            BooksCards.Row(true, "Dive length", $"{BooksConfig.DiveDistance.Value:0.#}"),
            BooksCards.Row(true, "Ram damage", $"{BooksConfig.DiveRamDamage.Value:0}"),
            BooksCards.Row(true, "Cooldown", $"{BooksConfig.DiveCooldown.Value:0.#}s"),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }

    public class RazorLashCard : StackingEffectCard<RazorLashEffect>
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
            // Only one copy may be taken. The Razor requirement in the text is enforced through
            // the CardGate entry set in Register.
            cardInfo.allowMultiple = false;
        }
        protected override string GetTitle() => "Razor Lash";
        protected override string GetDescription() =>
            $"Requires Razor. Every {Mathf.Max(0.3f, BooksConfig.LashCooldown.Value):0.#}s a cut lashes far out and drags foes in.";
        protected override GameObject GetCardArt() => CardArt.Get("razor_lash");
        protected override CardInfo.Rarity GetRarity() => Plugin.Rarity(CardInfo.Rarity.Uncommon);
        protected override CardInfoStat[] GetStats() => new[]
        {
            BooksCards.Row(true, "Lash reach", $"x{Mathf.Clamp(BooksConfig.LashReach.Value, 1f, 5f):0.#}"),
            BooksCards.Row(true, "Lash damage", $"x{BooksConfig.LashDamage.Value:0.##}"),
            BooksCards.Row(true, "Lash pull", $"{BooksConfig.LashPull.Value:0}"),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }
}
