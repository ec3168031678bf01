/*
 * Checks card picks, dealt hands and drawn card text on a loaded match: picks change the player's
 * stats and effects, hands are sampled to test which cards wait on others, and card faces are
 * drawn to test description sizing. Each test starts from a fresh arena, and World.Advance moves
 * simulated time so that shots land.
 */
using System.Collections.Generic;
using System.Linq;
using RedRisingCards.Effects;
using RedRisingCards.Host;
using UnboundLib.Cards;
using UnityEngine;
using Xunit;

namespace RedRisingCards.Tests
{
    public class CardTests
    {
        /// <summary>
        /// Unlike Game.Duel, no cards or aim are set and the foe keeps 100 health; the half-second
        /// advance lets both players settle.
        /// </summary>
        private static (Match match, Player me, Player foe) Duel()
        {
            Match match = Game.Arena();
            match.AddGround(0f, -2f, 30f, 1f);
            Player me = match.AddPlayer(-4f, 0f);
            Player foe = match.AddPlayer(4f, 0f);
            World.Advance(0.5f);
            return (match, me, foe);
        }

        [Fact]
        public void PickingCarvedAppliesItsStatsAndAStackingCardStacks()
        {
            var (match, me, foe) = Duel();
            match.Pick(me, "Carved");
            Assert.Equal(170f, me.data.maxHealth, 3);
            Assert.Equal(170f, me.data.health, 3);
            Assert.Equal(0.9f, me.data.stats.movementSpeed, 3);
            Assert.Equal("Carved", me.data.currentCards.Single().cardName);
            match.Aim(me, 1f, 0f);
            match.Fire(me);
            World.Advance(0.4f);
            // One shot given 0.4 s to cross the 8 units leaves the foe 25.75 of its 100.
            Assert.Equal(100f - 74.25f, foe.data.health, 2);

            match.Pick(foe, "Ghost Cloak");
            match.Pick(foe, "Ghost Cloak");
            // A second pick adds no second component: the one effect counts 2 stacks.
            Assert.Single(foe.GetComponents<GhostCloakEffect>());
            Assert.Equal(2, foe.GetComponent<GhostCloakEffect>().Stacks);
            Assert.Equal(5f, foe.data.block.Cooldown(), 3);
        }

        private static List<string> Hands(Match match, Player p, int hands) =>
            Enumerable.Range(0, hands).SelectMany(_ => match.Offer(p)).ToList();

        [Fact]
        public void HandsFollowTheCardGate()
        {
            var (match, me, _) = Duel();
            // Thirty hands give a wide sample, both for the cards that must stay absent and for
            // the one that must appear.
            List<string> dealt = Hands(match, me, 30);
            Assert.DoesNotContain("Reaper Scythe", dealt);
            Assert.DoesNotContain("Twin Razors", dealt);
            Assert.DoesNotContain("Iron Rain", dealt);
            Assert.Contains("Gravity Boots", dealt);

            // Once held, Gravity Boots is no longer dealt, and Iron Rain now is.
            match.Pick(me, "Gravity Boots");
            dealt = Hands(match, me, 30);
            Assert.DoesNotContain("Gravity Boots", dealt);
            Assert.Contains("Iron Rain", dealt);
        }

        [Fact]
        public void RazorGuaranteesReaperScytheWithinTwoHands()
        {
            var (match, me, _) = Duel();
            match.Pick(me, "Razor");
            List<string> dealt = Hands(match, me, 2);
            Assert.Contains("Reaper Scythe", dealt);
            Assert.DoesNotContain("Pulse Fist", dealt);
        }

        /// <summary>
        /// A card from outside this mod, with a description too long for its box, to show that text
        /// fitting touches only this mod's cards.
        /// </summary>
        private class OtherModCard : CustomCard
        {
            public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block) { }
            public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
            protected override string GetTitle() => "Other Mod Card";
            protected override string GetDescription() => LongText;
            protected override GameObject GetCardArt() => null;
            protected override CardInfo.Rarity GetRarity() => CardInfo.Rarity.Common;
            protected override CardInfoStat[] GetStats() => new CardInfoStat[0];
            protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
        }

        private const string LongText = "A very long description that runs on and on, well past what three lines of the card's text box can hold at its size.";

        [Fact]
        public void DrawnTextOfTheModsCardsIsFittedAndOtherCardsAreLeftAlone()
        {
            Match match = Game.Arena();
            string description = match.Draw("Carved")[1];
            // The last word of the description is its font size, parsed with the invariant
            // culture.
            float size = float.Parse(description.Substring(description.LastIndexOf(' ') + 1), System.Globalization.CultureInfo.InvariantCulture);
            // The size is shrunk below the default 26, but to no less than 55 percent of it, about
            // 14.3.
            Assert.InRange(size, 26f * 0.55f, 25.99f);

            // BuildCard adds the card to the shared CardChoice list, so the finally block removes
            // it for later tests.
            CustomCard.BuildCard<OtherModCard>();
            try
            {
                Assert.EndsWith("size 26", match.Draw("Other Mod Card")[1]);
            }
            finally
            {
                CardChoice.instance.cards.RemoveAll(c => c.cardName == "Other Mod Card");
            }
        }
    }
}
