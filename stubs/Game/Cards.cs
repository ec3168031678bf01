// Stand-in for the game's card classes: CardInfo and its stats, the card themes, CardChoice
// (the pool and the dealing of hands, one GetRanomCard call per slot), the pick path that applies
// a card to a player, and CardInfoDisplayer (the card's face with its texts and stat rows).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardInfo : MonoBehaviour {
    public enum Rarity { Common, Uncommon, Rare }
    public string cardName = "";
    public string cardDestription = "";
    public Rarity rarity;
    public CardInfoStat[] cardStats = new CardInfoStat[0];
    public CardThemeColor.CardThemeColorType colorTheme;
    public GameObject cardArt;
    public bool allowMultiple = true;
    public CardInfo sourceCard;
    public string modName = "";
}

public class CardInfoStat {
    public enum SimpleAmount { notAssigned, aLittleBitOf, Some, aLotOf, aHugeAmountOf, slightlyLower, lower, aLotLower, slightlySmaller, smaller }
    public bool positive;
    public string stat = "";
    public string amount = "";
    public SimpleAmount simepleAmount;
}

public class CardThemeColor {
    public enum CardThemeColorType { DestructiveRed, FirepowerYellow, DefensiveBlue, TechWhite, EvilPurple, PoisonGreen, NatureBrown, ColdBlue, MagicPink }
}

public class ApplyCardStats : MonoBehaviour { }

public class CardChoice : MonoBehaviour {
    public static CardChoice instance;
    public List<CardInfo> cards = new List<CardInfo>();
    public int pickrID = -1;
    // 0: a team picks (pickrID is a team id); 1: a player picks (pickrID is a player id).
    private int pickerType;

    private void Awake() { instance = this; }

    /// <summary>Deals a hand of the given size to the picker, one GetRanomCard call per slot.</summary>
    public List<GameObject> DealHand(int pickerID, int pickerKind, int count) {
        pickrID = pickerID;
        pickerType = pickerKind;
        var hand = new List<GameObject>();
        for (int i = 0; i < count; i++) hand.Add(GetRanomCard());
        return hand;
    }

    // A random card of the pool (its prefab's object, which the game then spawns).
    [MethodImpl(MethodImplOptions.NoInlining)]
    private GameObject GetRanomCard() {
        if (cards.Count == 0) return null;
        return cards[UnityEngine.Random.Range(0, cards.Count)].gameObject;
    }

    /// <summary>
    /// The game's pick path: the card's template stats go onto the player, the card joins the
    /// player's cards, then the card's own OnAddCard runs with the player's components.
    /// </summary>
    public static void Pick(Player player, CardInfo card) {
        CharacterData data = player.data;
        Gun gun = data.weaponHandler.gun;
        GunAmmo ammo = gun.GetComponentInChildren<GunAmmo>();
        var custom = card.GetComponent<UnboundLib.Cards.CustomCard>();
        Gun tg = card.GetComponent<Gun>();
        if (tg != null) {
            gun.damage *= tg.damage;
            gun.gravity *= tg.gravity;
            gun.projectileSpeed *= tg.projectileSpeed;
            gun.knockback *= tg.knockback;
            gun.attackSpeed *= tg.attackSpeed;
            gun.bulletDamageMultiplier *= tg.bulletDamageMultiplier;
            gun.size += tg.size;
            gun.reflects += tg.reflects;
            gun.bursts += tg.bursts;
            if (tg.projectileColor != Color.black) gun.projectileColor = tg.projectileColor;
        }
        CharacterStatModifiers ts = card.GetComponent<CharacterStatModifiers>();
        if (ts != null) {
            data.stats.health *= ts.health;
            data.stats.movementSpeed *= ts.movementSpeed;
            data.stats.sizeMultiplier *= ts.sizeMultiplier;
            float oldMax = data.maxHealth;
            data.maxHealth *= ts.health;
            data.health = data.health / oldMax * data.maxHealth;
            data.ApplySize();
        }
        Block tb = card.GetComponent<Block>();
        if (tb != null) data.block.cdAdd += tb.cdAdd;
        data.currentCards.Add(card);
        custom?.OnAddCard(player, gun, ammo, data, data.healthHandler, data.GetComponent<Gravity>(), data.block, data.stats);
    }
}

/// <summary>A card's face: title, description and one stat row (label, amount) per stat under grid.</summary>
public class CardInfoDisplayer : MonoBehaviour {
    public TextMeshProUGUI nameText, effectText;
    public GameObject grid, statObject, chargeObj;

    /// <summary>Spawns a copy of the card with its face laid out as the game's card prefab.</summary>
    public static CardInfoDisplayer Create(CardInfo card) {
        var spawned = new GameObject(card.cardName + "(Clone)");
        CardInfo info = spawned.AddComponent<CardInfo>();
        info.cardName = card.cardName;
        info.sourceCard = card.sourceCard ?? card;
        var root = new GameObject("CardBase", typeof(RectTransform));
        root.transform.SetParent(spawned.transform, false);
        var d = root.AddComponent<CardInfoDisplayer>();
        d.nameText = Text(root.transform, "Name", 300f, 60f, 36f);
        d.nameText.enableWordWrapping = false;
        d.grid = new GameObject("Grid", typeof(RectTransform));
        d.grid.transform.SetParent(root.transform, false);
        ((RectTransform)d.grid.transform).sizeDelta = new Vector2(300f, 300f);
        var vlg = d.grid.AddComponent<VerticalLayoutGroup>();
        vlg.padding = new RectOffset(10, 10, 0, 0);
        vlg.childControlWidth = true;
        d.effectText = Text(d.grid.transform, "EffectText", 280f, 110f, 26f);
        d.statObject = new GameObject("StatObject", typeof(RectTransform));
        d.statObject.transform.SetParent(root.transform, false);
        d.statObject.SetActive(false);
        Text(d.statObject.transform, "Stat", 168f, 30f, 24f);
        Text(d.statObject.transform, "Amount", 112f, 30f, 24f);
        return d;
    }

    private static TextMeshProUGUI Text(Transform parent, string name, float w, float h, float size) {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        ((RectTransform)go.transform).sizeDelta = new Vector2(w, h);
        var t = go.AddComponent<TextMeshProUGUI>();
        t.fontSize = size;
        t.fontSizeMax = size;
        t.fontSizeMin = size / 2f;
        return t;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DrawCard(CardInfoStat[] stats, string cardName, string description = "", Sprite image = null, bool charge = false) {
        nameText.text = cardName.ToUpper();
        effectText.text = description;
        effectText.gameObject.SetActive(!string.IsNullOrEmpty(description));
        foreach (Transform row in grid.transform.Cast<Transform>().ToList())
            if (row != effectText.transform) UnityEngine.Object.DestroyImmediate(row.gameObject);
        foreach (CardInfoStat stat in stats ?? new CardInfoStat[0]) {
            var row = new GameObject("StatObject(Clone)", typeof(RectTransform));
            row.transform.SetParent(grid.transform, false);
            ((RectTransform)row.transform).sizeDelta = new Vector2(280f, 30f);
            var label = Text(row.transform, "Stat", 168f, 30f, 24f);
            var amount = Text(row.transform, "Amount", 112f, 30f, 24f);
            label.text = stat.stat;
            amount.text = stat.amount;
        }
    }
}
