/*
 * Decides whether each card drawn by CardChoice.GetRanomCard may be offered to the picking player,
 * and can force one armed card into a later hand. The patch's prefix counts spawns per hand and
 * calls OnNewHand at a hand's first spawn. Its postfix redraws through the original method until
 * Allowed accepts the card. Then, in the outermost call only, it lets ApplyGuarantee swap in the
 * armed card. Nothing is forced until OnNewHand has rolled a slot for the hand.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RedRisingCards.Util;
using UnboundLib.Cards;
using UnityEngine;

namespace RedRisingCards.Patches
{
    /// <summary>
    /// Name-based card gating for the whole bundle: hard limits (Razor is exclusive with the other
    /// gun-replacers; Reaper Scythe needs Razor; Twin Razors needs Reaper Scythe), unlock gates that
    /// need prerequisite cards, the Slots inventory gate, and armed guaranteed spawns.
    /// </summary>
    internal static class CardGate
    {
        internal const string Razor = "Razor";
        internal const string ReaperScythe = "Reaper Scythe";
        internal const string TwinRazors = "Twin Razors";
        internal static readonly string[] GunReplacers = { Razor, "Pulse Fist", "Black Bird", "Energy Discharge", "Azazel's Soul" };
        internal const string IronRain = "Iron Rain";
        internal const string Overcharge = "Overcharge";
        internal const string HowlerAmbush = "Howler Ambush";
        internal const string Clawdrill = "Clawdrill";

        internal const string ParasiteBrood = "Parasite Brood";
        internal const string AureateArmor = "Aureate Armor";
        internal const string ObsidianFrame = "Obsidian Frame";
        internal const string WillowWay = "Willow Way";
        internal const string Tempest = "Tempest";
        internal const string BloodFury = "Blood Fury";
        internal const string Planetfall = "Planetfall";
        internal const string Thunderhead = "Thunderhead";
        internal const string ReapingStroke = "Reaping Stroke";
        internal const string ImperatorPlate = "Imperator Plate";
        internal const string Ripwing = "Ripwing";
        internal const string Wrathbolt = "Wrathbolt";
        internal const string PhantomDrill = "Phantom Drill";
        internal const string GildedSeeker = "Gilded Seeker";
        internal const string CometGauntlet = "Comet Gauntlet";

        /// <summary>Cards that are only offered once the player holds any of the listed cards.</summary>
        internal static readonly Dictionary<string, string[]> Unlocks = new Dictionary<string, string[]>
        {
            { IronRain, new[] { "Gravity Boots" } },
            { Overcharge, new[] { "Pulse Fist" } },
            { HowlerAmbush, new[] { "Ghost Cloak" } },
            { Clawdrill, new[] { "Helldiver" } },
            { ParasiteBrood, new[] { "Parasite" } },
            { AureateArmor, new[] { "Peerless Scarred" } },
            { ObsidianFrame, new[] { "Carved" } },
            { WillowWay, new[] { Razor, ReaperScythe, TwinRazors } },
            { Tempest, new[] { "Storm Knight" } },
            { BloodFury, new[] { "Rage Knight" } },
            { Planetfall, new[] { IronRain } },
            { Thunderhead, new[] { Tempest } },
            { ReapingStroke, new[] { WillowWay } },
            { ImperatorPlate, new[] { AureateArmor } },
        };

        /// <summary>Cards that are only offered once the player holds all of the listed cards.</summary>
        internal static readonly Dictionary<string, string[]> UnlocksAll = new Dictionary<string, string[]>
        {
            { Ripwing, new[] { "Gravity Boots", "Helldiver" } },
            { Wrathbolt, new[] { "Storm Knight", "Rage Knight" } },
            { PhantomDrill, new[] { "Ghost Cloak", "Helldiver" } },
            { GildedSeeker, new[] { "Parasite", "Peerless Scarred" } },
            { CometGauntlet, new[] { "Gravity Boots", "Pulse Fist" } },
        };

        /// <summary>
        /// Holds at most one pending guarantee per playerID, since Arm overwrites. An entry leaves
        /// when a copy appears, when Disarm or an empty Arm runs, or when ApplyGuarantee reaches
        /// the rolled slot.
        /// </summary>
        private static readonly Dictionary<int, Pending> Guarantees = new Dictionary<int, Pending>();

        private static bool OwnsAll(Player p, string[] cardNames)
        {
            foreach (string n in cardNames)
            {
                if (!Owns(p, n)) return false;
            }
            return true;
        }

        private static bool OwnsAny(Player p, string[] cardNames)
        {
            foreach (string n in cardNames)
            {
                if (Owns(p, n)) return true;
            }
            return false;
        }

        internal static bool Owns(Player p, string cardName)
        {
            if (p == null || p.data == null || p.data.currentCards == null)
            {
                return false;
            }

            foreach (CardInfo info in p.data.currentCards)
            {
                if (info != null && info.cardName == cardName)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsReplacer(string cardName) => Array.IndexOf(GunReplacers, cardName) >= 0;

        // Cards declared in this bundle's Cards namespace.
        private static bool IsOurs(CardInfo card)
        {
            // The expected namespace is this class's with ".Patches" replaced by ".Cards", so only
            // card classes declared directly in that namespace count; a card without a CustomCard
            // component never does.
            CustomCard cc = card.GetComponent<CustomCard>();
            return cc != null && cc.GetType().Namespace == typeof(CardGate).Namespace.Replace(".Patches", ".Cards");
        }

        internal static bool Allowed(CardInfo card, Player p)
        {
            // A null card or player passes, so the reroll loop stops instead of drawing again.
            if (card == null || p == null)
            {
                return true;
            }

            // Slots inventory gate.
            if (!Slots.Allowed(card, p))
            {
                return false;
            }

            string name = card.cardName;

            if (!card.allowMultiple && IsOurs(card) && Owns(p, name))
            {
                return false; // mirrors the stock unique-card filter for our single-pick cards
            }

            // Hard limits: gun replacers are mutually exclusive; Reaper Scythe follows Razor; Twin Razors needs Reaper Scythe.
            if (name == ReaperScythe)
            {
                // Returns before any later rule: e.g. holding Razor only gives true, holding Razor
                // and Scythe gives false, and holding neither gives false.
                return Owns(p, Razor) && !Owns(p, ReaperScythe);
            }

            if (name == TwinRazors)
            {
                return Owns(p, ReaperScythe) && !Owns(p, TwinRazors);
            }

            // Unlock gates: these cards only appear once a prerequisite card is held.
            string[] any;
            // Unlock entries also return here, so chains form: Planetfall needs Iron Rain held,
            // and Iron Rain is offered only with Gravity Boots. Cards here may repeat when
            // allowMultiple is set.
            if (Unlocks.TryGetValue(name, out any))
            {
                return OwnsAny(p, any) && (card.allowMultiple || !Owns(p, name));
            }

            string[] all;
            if (UnlocksAll.TryGetValue(name, out all))
            {
                // Every listed card must be held, and the card is never repeated whatever
                // allowMultiple says; e.g. Ripwing with only Gravity Boots gives false.
                return OwnsAll(p, all) && !Owns(p, name);
            }

            // A replacer is refused once any replacer is held, itself included, so this gate never
            // offers a second one.
            if (IsReplacer(name))
            {
                foreach (string repl in GunReplacers)
                {
                    if (Owns(p, repl))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Arms a guaranteed spawn of the card for the player: on the next hand or, by a 50/50 roll,
        /// the one after, one random slot is forced to it. An empty card name clears the guarantee.
        /// </summary>
        internal static void Arm(Player p, string nextCard)
        {
            if (p == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(nextCard))
            {
                Guarantees.Remove(p.playerID);
                return;
            }

            // A wait of 0 forces a slot on the next hand, and 1 skips one hand first; re-arming
            // replaces the card and rerolls the wait.
            Guarantees[p.playerID] = new Pending { Card = nextCard, HandsToWait = UnityEngine.Random.value < 0.5f ? 0 : 1 };
        }

        internal static void Disarm(Player p)
        {
            if (p != null)
            {
                Guarantees.Remove(p.playerID);
            }
        }

        /// <summary>Called at the first spawn of a new hand: counts down the wait or rolls the forced slot.</summary>
        internal static void OnNewHand(Player picker)
        {
            Pending pend;
            if (picker == null || !Guarantees.TryGetValue(picker.playerID, out pend))
            {
                return;
            }

            // A waiting hand is burned and Slot reset, so nothing is forced in it; e.g. a wait of
            // 1 gives no force on the next hand and a rolled slot on the one after.
            if (pend.HandsToWait > 0)
            {
                pend.HandsToWait--;
                pend.Slot = -1;
                return;
            }

            // Integer Range excludes the upper bound, so Slot is 0, 1 or 2; it is rerolled on
            // every new hand until the guarantee is spent.
            pend.Slot = UnityEngine.Random.Range(0, 3);
        }

        /// <summary>Replaces the first spawn at or after the rolled slot with the guaranteed card;
        /// a naturally rolled copy spends the guarantee.</summary>
        internal static void ApplyGuarantee(Player picker, int spawnIndex, ref GameObject result)
        {
            Pending pend;
            if (picker == null || result == null || !Guarantees.TryGetValue(picker.playerID, out pend))
            {
                return;
            }

            // This check runs before the slot test, so a natural copy spends the guarantee at any
            // index, even during a waiting hand.
            CardInfo ci = result.GetComponent<CardInfo>();
            if (ci != null && ci.cardName == pend.Card)
            {
                Guarantees.Remove(picker.playerID); // it came up on its own: guarantee spent
                return;
            }

            // A spawn another mod already forced this frame is left alone.
            if (pend.Slot < 0 || spawnIndex < pend.Slot || CrossModForce.TakenByOther(result))
            {
                return;
            }

            // Removed before the lookup, so the guarantee is spent even if the card is missing or
            // not Allowed. E.g. with Slot 1, spawn 0 passes and spawn 1 is replaced, or spawn 2 if
            // another mod took spawn 1.
            Guarantees.Remove(picker.playerID);
            CardInfo forced = FindCard(pend.Card);
            if (forced == null || !Allowed(forced, picker))
            {
                return;
            }

            result = forced.gameObject;
            // Marks this card object for the current frame, so any code checking the shared marker
            // in this frame leaves it in place.
            CrossModForce.Mark(result);
        }

        /// <summary>
        /// Returns the first card in CardChoice.instance.cards with the exact name, or null when
        /// there is no such card or no CardChoice yet.
        /// </summary>
        private static CardInfo FindCard(string cardName)
        {
            CardChoice cc = CardChoice.instance;
            if (cc == null || cc.cards == null)
            {
                return null;
            }

            foreach (CardInfo c in cc.cards)
            {
                if (c != null && c.cardName == cardName)
                {
                    return c;
                }
            }

            return null;
        }

        /// <summary>
        /// A class, not a struct, so OnNewHand's changes to a fetched entry stay in the dictionary.
        /// </summary>
        private sealed class Pending
        {
            public string Card;
            public int HandsToWait;
            /// <summary>
            /// A value of -1 means no slot has been rolled for the current hand; ApplyGuarantee
            /// then only watches for natural copies.
            /// </summary>
            public int Slot = -1;
        }
    }

    [HarmonyPatch(typeof(CardChoice), "GetRanomCard")]
    internal static class CardGatePatch
    {
        /// <summary>
        /// True while the postfix redraws; the nested call's own postfix sees it and returns,
        /// leaving the judgement to the outer loop.
        /// </summary>
        private static bool rerolling;
        // Nesting depth of GetRanomCard calls; only the outermost call tracks hands.
        private static int depth;
        private static int spawnIndex;

        private static readonly MethodInfo Original = AccessTools.Method(typeof(CardChoice), "GetRanomCard");
        private static readonly FieldInfo PickerTypeField = AccessTools.Field(typeof(CardChoice), "pickerType");
        private static int lastPickr = int.MinValue;
        private static float lastCallTime = -99f;

        private static void Prefix(CardChoice __instance)
        {
            // Nested calls, such as the postfix's redraws, only raise depth, so they never advance
            // spawnIndex or start a hand.
            if (depth++ > 0)
            {
                return;
            }

            try
            {
                float now = Time.realtimeSinceStartup;
                // A new hand starts when the pickrID changed or a real-time second has passed;
                // e.g. three draws 0.05 s apart for one picker get spawnIndex 0, 1 and 2.
                bool fresh = __instance.pickrID != lastPickr || now - lastCallTime >= 1f;
                lastPickr = __instance.pickrID;
                lastCallTime = now;
                if (fresh)
                {
                    spawnIndex = 0;
                    CardGate.OnNewHand(Picker(__instance));
                }
                else
                {
                    spawnIndex++;
                }
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning($"Card gate hand tracking failed: {e.Message}");
            }
        }

        private static void Postfix(CardChoice __instance, ref GameObject __result)
        {
            // With Original null no redraw is possible, so the drawn card is kept and no guarantee
            // applies.
            if (rerolling || __result == null || Original == null)
            {
                return;
            }

            Player picker;
            try
            {
                picker = Picker(__instance);
            }
            catch
            {
                return;
            }

            if (picker == null)
            {
                return;
            }

            rerolling = true;
            try
            {
                // At most 60 redraws are made; if none is Allowed the last draw stands, and a null
                // draw ends the loop keeping the previous card.
                for (int i = 0; i < 60; i++)
                {
                    CardInfo info = __result != null ? __result.GetComponent<CardInfo>() : null;
                    if (CardGate.Allowed(info, picker))
                    {
                        break;
                    }

                    // Invoking the patched method runs its prefix and finalizer too, taking depth
                    // to 2 and back.
                    var next = Original.Invoke(__instance, null) as GameObject;
                    if (next == null)
                    {
                        break;
                    }

                    __result = next;
                }
            }
            catch (Exception e)
            {
                // Exceptions from Invoke arrive wrapped in a TargetInvocationException, so the
                // inner message is logged when present.
                Plugin.Log?.LogWarning($"Card gate reroll failed: {(e.InnerException ?? e).Message}");
            }
            finally
            {
                rerolling = false;
            }

            // only the outermost call applies the guarantee
            if (depth != 1)
            {
                return;
            }

            try
            {
                CardGate.ApplyGuarantee(picker, spawnIndex, ref __result);
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning($"Card gate guarantee failed: {e.Message}");
            }
        }

        /// <summary>
        /// A Harmony finalizer runs whether or not the call threw, keeping depth balanced with the
        /// prefix's increment; the clamp stops it going below zero.
        /// </summary>
        private static void Finalizer()
        {
            depth = Mathf.Max(0, depth - 1);
        }

        /// <summary>
        /// A pickerType of 0 treats pickrID as a team ID and takes that team's first player.
        /// Otherwise pickrID indexes PlayerManager.players, falling back to Players.ById. Negative
        /// IDs give null.
        /// </summary>
        private static Player Picker(CardChoice cc)
        {
            PlayerManager pm = PlayerManager.instance;
            if (cc == null || pm == null || pm.players == null)
            {
                return null;
            }

            int pickr = cc.pickrID;
            if (pickr < 0)
            {
                return null;
            }

            object pickerType = PickerTypeField != null ? PickerTypeField.GetValue(cc) : null;
            if (pickerType != null && Convert.ToInt32(pickerType) == 0)
            {
                Player[] team = pm.GetPlayersInTeam(pickr);
                return team != null && team.Length > 0 ? team[0] : null;
            }

            if (pickr < pm.players.Count && pm.players[pickr] != null)
            {
                return pm.players[pickr];
            }

            return Players.ById(pickr);
        }
    }
}
