/*
 * Turns missing health into a damage bonus and shows a red aura, core glow and embers whose
 * strength follows it. Bonus scales MaxBonus by how far health has fallen, or returns all of it
 * while Blood Fury is active; DamageMultiplier and BonusOf read it by player and also give the
 * base cap to a Blood Fury player without this component. Start records the body's renderers and
 * builds the visuals, Update eases them toward the bonus ratio each frame, and Hide, OnDisable and
 * OnDestroy switch them off or remove them.
 */
using System;
using System.Collections.Generic;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// Rage Knight: the lower the player's health, the more damage he deals, up to the card's
    /// maximum bonus (reached at a configurable health fraction, or at once while Blood Fury is
    /// active). A red aura, core glow and embers show how much of the bonus is live.
    /// </summary>
    public class RageKnightEffect : StackingEffect
    {
        private SpriteRenderer aura;
        private SpriteRenderer core;
        private ParticleSystem embers;
        /// <summary>
        /// Countdown that limits the body-visibility scan to once every 0.1 seconds.
        /// </summary>
        private float bodyCheck;
        /// <summary>
        /// Holds a 0..1 fraction of MaxBonus rather than the bonus itself, moving at most 2 per
        /// second.
        /// </summary>
        private float shown;      // eased toward the live bonus

        /// <summary>
        /// Enabled body renderers captured at Start; they decide whether the player is drawn at
        /// all.
        /// </summary>
        private readonly List<Renderer> bodyRenderers = new List<Renderer>();
        private bool bodyVisible = true;
        private static readonly Color AuraColor = new Color(1f, 0.16f, 0.08f, 1f);

        /// <summary>Card cap plus the bonus from extra copies.</summary>
        internal float MaxBonus =>
            Mathf.Max(0f, Plugin.RageMaxBonus.Value
                + Mathf.Max(0f, Plugin.RageExtraCopyBonus.Value)
                * Extra(3));

        /// <summary>The live damage bonus, growing as health drops.</summary>
        internal float Bonus
        {
            get
            {
                if (BloodFuryEffect.IsActive(player)) return MaxBonus;
                if (data == null || data.maxHealth <= 0f) return 0f;
                float healthFraction = Mathf.Clamp01(data.health / data.maxHealth);
                float fullAt = Mathf.Clamp(Plugin.RageFullAtHealth.Value, 0f, 0.99f);
                // Example with fullAt 0.3 and health 65 of 100: fraction 0.65 gives level 0.35 /
                // 0.7 = 0.5, half of MaxBonus; at 30 % health or less the level clamps to 1.
                // Capping fullAt at 0.99 keeps the divisor at least 0.01.
                float level = Mathf.Clamp01((1f - healthFraction) / (1f - fullAt));
                return MaxBonus * level;
            }
        }

        internal static float BonusOf(Player p) =>
            Mathf.Max(0f, DamageMultiplier(p) - 1f);

        /// <summary>
        /// A knight component wins, since its Bonus already covers Blood Fury; without one, Blood
        /// Fury alone grants the base cap, without the extra-copy bonus.
        /// </summary>
        internal static float DamageMultiplier(Player p)
        {
            if (p == null) return 1f;
            RageKnightEffect knight = p.GetComponent<RageKnightEffect>();
            if (knight != null) return 1f + knight.Bonus;
            if (!BloodFuryEffect.IsActive(p)) return 1f;
            return 1f + Mathf.Max(0f, Plugin.RageMaxBonus.Value);
        }

        private void Start()
        {
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            {
                // Renderers already disabled and any RR_-prefixed objects are skipped, so none of
                // the mod's own sprites are taken for the body.
                if (r == null || !r.enabled || r.name.StartsWith("RR_")) continue;
                bodyRenderers.Add(r);
            }

            aura = Visuals.MakeWorldSprite("RR_RageAura", transform, Visuals.GlowSprite, AuraColor, gameObject.layer, 18);
            aura.transform.localScale = Vector3.one * 2.6f;
            aura.enabled = false;

            core = Visuals.MakeWorldSprite("RR_RageCore", transform, Visuals.GlowSprite, new Color(1f, 0.55f, 0.3f, 1f), gameObject.layer, 19);
            core.transform.localScale = Vector3.one * 1.5f;
            core.enabled = false;

            embers = Visuals.MakeEmitter(transform, "RR_RageEmbers", new Color(1f, 0.35f, 0.1f, 1f), new Color(1f, 0.75f, 0.3f, 1f),
                1.5f, 3.5f, 0.08f, 0.18f, 0.7f, 0f, 30f);
            if (embers != null)
            {
                // Turning the emitter's forward axis to point up makes the embers rise from just
                // below the body.
                embers.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
                embers.transform.localPosition = new Vector3(0f, -0.3f, 0f);
                ParticleSystem.ShapeModule shape = embers.shape;
                shape.radius = 0.5f;
            }
        }

        private void OnDisable()
        {
            Hide();
        }

        private void OnDestroy()
        {
            if (aura != null) Destroy(aura.gameObject);
            if (core != null) Destroy(core.gameObject);
            if (embers != null) Destroy(embers.gameObject);
        }

        private void Update()
        {
            if (aura == null || data == null) return;

            bodyCheck -= Time.deltaTime;
            if (bodyCheck <= 0f)
            {
                bodyCheck = 0.1f;
                bodyVisible = BodyVisible();
            }

            // The floor avoids a division by zero when MaxBonus is 0; target then clamps to 0.
            float max = Mathf.Max(0.0001f, MaxBonus);
            float target = Mathf.Clamp01(Bonus / max);
            shown = Mathf.MoveTowards(shown, target, Time.deltaTime * 2f);

            // The 0.02 threshold hides the effects once the eased fraction has nearly faded out.
            bool visible = shown > 0.02f && !data.dead && bodyVisible && !GhostCloakEffect.IsHiddenHere(player);
            if (!visible)
            {
                Hide();
                return;
            }

            float pulseSpeed = Mathf.Lerp(3f, 10f, shown);
            float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * pulseSpeed);

            if (!aura.enabled) aura.enabled = true;
            if (!core.enabled) core.enabled = true;

            aura.transform.localScale = Vector3.one * (2.3f + 0.5f * shown + 0.2f * pulse);
            Color auraColor = AuraColor;
            auraColor.a = (0.12f + 0.38f * shown) * (0.8f + 0.2f * pulse);
            aura.color = auraColor;

            core.transform.localScale = Vector3.one * (1.3f + 0.3f * shown * pulse);
            Color coreColor = core.color;
            coreColor.a = 0.25f * shown * shown;
            core.color = coreColor;

            if (embers != null)
            {
                ParticleSystem.EmissionModule emission = embers.emission;
                emission.rateOverTime = 28f * shown;
                if (!embers.isPlaying) embers.Play();
            }
        }

        private bool BodyVisible()
        {
            // With no body renderers recorded, the body counts as visible so the aura is not
            // suppressed for good.
            if (bodyRenderers.Count == 0) return true;
            foreach (Renderer r in bodyRenderers)
            {
                if (r != null && r.enabled) return true;
            }
            return false;
        }

        private void Hide()
        {
            if (aura != null && aura.enabled) aura.enabled = false;
            if (core != null && core.enabled) core.enabled = false;
            // StopEmittingAndClear also removes embers already in flight, so none linger after
            // hiding.
            if (embers != null && embers.isPlaying) embers.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }
}
