// Stand-in for the card library (UnboundLib): CustomCard builds a card from its overrides
// (CardInfo with cardName from GetTitle and the rest from SetupCard on template Gun,
// CharacterStatModifiers and Block), lists it in CardChoice.instance.cards and hands it to the
// callback. The game's pick path (CardPicks in the game stand-in) calls OnAddCard.
using System;
using UnityEngine;

namespace UnboundLib.Cards {
    public abstract class CustomCard : MonoBehaviour {
        public CardInfo cardInfo;
        public Gun gun;
        public ApplyCardStats cardStats;
        public CharacterStatModifiers statModifiers;
        public Block block;

        public abstract void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block);
        public abstract void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats);
        public virtual void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats) { }
        protected abstract string GetTitle();
        protected abstract string GetDescription();
        protected abstract GameObject GetCardArt();
        protected abstract CardInfo.Rarity GetRarity();
        protected abstract CardInfoStat[] GetStats();
        protected abstract CardThemeColor.CardThemeColorType GetTheme();
        public virtual string GetModName() => "Modded";

        public static void BuildCard<T>() where T : CustomCard => BuildCard<T>(null);

        public static void BuildCard<T>(Action<CardInfo> callback) where T : CustomCard {
            var go = new GameObject("__" + typeof(T).Name);
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.SetActive(false);
            CardInfo info = go.AddComponent<CardInfo>();
            var card = go.AddComponent<T>();
            card.cardInfo = info;
            card.gun = go.AddComponent<Gun>();
            card.cardStats = go.AddComponent<ApplyCardStats>();
            card.statModifiers = go.AddComponent<CharacterStatModifiers>();
            card.block = go.AddComponent<Block>();
            card.gun.ResetToTemplate();
            card.block.ResetToTemplate();
            card.statModifiers.ResetToTemplate();
            info.cardName = card.GetTitle();
            info.cardDestription = card.GetDescription();
            info.rarity = card.GetRarity();
            info.cardStats = card.GetStats() ?? new CardInfoStat[0];
            info.colorTheme = card.GetTheme();
            info.cardArt = card.GetCardArt();
            info.modName = card.GetModName();
            info.sourceCard = info;
            card.SetupCard(info, card.gun, card.cardStats, card.statModifiers, card.block);
            CardChoice.instance.cards.Add(info);
            callback?.Invoke(info);
        }
    }
}
