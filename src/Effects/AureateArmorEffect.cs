/*
 * Keeps one lethal-hit save per player that can recharge. Every instance is held in a static list
 * so RearmAll can reset them all at once. Trigger marks the save as spent and opens the
 * invulnerability window, and AfterSave applies the heal, the effects and the plate nova. Update
 * recharges a spent save once invulnerability has ended and the recharge time has passed. It also
 * drives the pulsing shell shown while invulnerable and the pip shown while a save is ready.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using RedRisingCards.Util;

namespace RedRisingCards.Effects
{
    // Aureate Armor: a save against a lethal hit. When it triggers, the player gets a short
    // window of invulnerability and a heal of a fraction of max health, and the Imperator
    // Plate effect (if present) fires its nova. The save recharges after the time given by
    // ImperatorPlateEffect.RechargeFor, and RearmAll makes every save available again.
    public class AureateArmorEffect : StackingEffect
    {
        /// <summary>
        /// Filled in Awake and emptied in OnDestroy; RearmAll skips null entries.
        /// </summary>
        private static readonly List<AureateArmorEffect> All = new List<AureateArmorEffect>();
        private static readonly Color Gold = new Color(1f, 0.82f, 0.3f, 1f);
        private static bool logged;

        internal bool Available = true;
        /// <summary>
        /// -1 sentinels: no active window and no save pending recharge.
        /// </summary>
        private float invulnerableUntil = -1f;
        private float savedAt = -1f;
        private SpriteRenderer shell;
        private SpriteRenderer pip;

        internal bool Invulnerable => Time.time < invulnerableUntil;

        internal static void RearmAll()
        {
            foreach (AureateArmorEffect e in All)
            {
                if (e == null)
                {
                    continue;
                }
                // Clearing savedAt as well stops Update from running a recharge on a save that is
                // already available.
                e.Available = true;
                e.invulnerableUntil = -1f;
                e.savedAt = -1f;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        private void Start()
        {
            shell = Visuals.MakeWorldSprite("RR_AureateShell", transform, Visuals.RingSprite, Gold,
                gameObject.layer, 24);
            shell.transform.localScale = Vector3.one * 2.4f;
            shell.enabled = false;
            pip = Visuals.MakeWorldSprite("RR_AureatePip", transform, Visuals.DotSprite, Gold,
                gameObject.layer, 24);
            pip.transform.localPosition = new Vector3(0f, -1.05f, 0f);
            pip.transform.localScale = new Vector3(0.5f, 0.14f, 1f);
        }

        private void OnDestroy()
        {
            All.Remove(this);
            if (shell != null)
            {
                UnityEngine.Object.Destroy(shell.gameObject);
            }
            if (pip != null)
            {
                UnityEngine.Object.Destroy(pip.gameObject);
            }
        }

        internal void Trigger()
        {
            Available = false;
            savedAt = Time.time;
            // Time is clamped to 0–10; at 0 the window is empty because Time.time < Time.time is
            // false.
            invulnerableUntil = Time.time + Mathf.Clamp(Plugin.ArmorInvulnerableTime.Value, 0f, 10f);
        }

        internal void AfterSave()
        {
            if (data == null)
            {
                return;
            }
            // E.g. maxHealth 100, fraction 0.5, health 10 → 60; the result never exceeds
            // maxHealth, and a fraction of 0 skips the heal.
            float heal = data.maxHealth * Mathf.Clamp01(Plugin.ArmorHealFraction.Value);
            if (heal > 0f)
            {
                data.health = Mathf.Min(data.maxHealth, data.health + heal);
            }
            if (!GhostCloakEffect.IsHiddenHere(player))
            {
                UnlockFx.Flash(transform.position, 4f, new Color(1f, 0.93f, 0.7f, 1f), 0.3f, 31);
                UnlockFx.Ring(transform.position, 0.5f, 3.2f, Gold, 0.45f, 30);
            }
            Sfx.Play("armor", 1f, 1f);
            ImperatorPlateEffect plate = GetComponent<ImperatorPlateEffect>();
            if (plate != null)
            {
                plate.Nova();
            }
            if (!logged)
            {
                logged = true;
                Plugin.Log?.LogInfo(string.Format(
                    "Aureate Armor: first save (healed {0:0}, invulnerable {1:0.#}s).",
                    heal, Plugin.ArmorInvulnerableTime.Value));
            }
        }

        private void Update()
        {
            if (shell == null || data == null)
            {
                return;
            }
            // The recharge clock is measured from the save but only checked after invulnerability
            // ends.
            if (!Available && savedAt >= 0f && !Invulnerable)
            {
                float recharge = ImperatorPlateEffect.RechargeFor(this);
                // A recharge of 0 or less never restores the save here, and dead players wait
                // until alive; e.g. savedAt 20 and recharge 15 → available at 35 at the earliest.
                if (recharge > 0f && Time.time - savedAt >= recharge && !data.dead)
                {
                    Available = true;
                    savedAt = -1f;
                    if (!GhostCloakEffect.IsHiddenHere(player))
                    {
                        UnlockFx.Ring(transform.position, 2.6f, 0.4f, Gold, 0.35f, 30);
                    }
                    Sfx.Play("armor", 0.35f, 1.4f);
                }
            }
            bool hidden = data.dead || GhostCloakEffect.IsHiddenHere(player);
            bool show = Invulnerable && !hidden;
            if (shell.enabled != show)
            {
                shell.enabled = show;
            }
            if (show)
            {
                // Shell scale pulses between 2.3 and 2.45 and its alpha between 0.55 and 0.9.
                float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * 14f);
                shell.transform.localScale = Vector3.one * (2.3f + 0.15f * pulse);
                Color c = Gold;
                c.a = 0.55f + 0.35f * pulse;
                shell.color = c;
            }
            if (pip != null)
            {
                bool pipShow = Available && !hidden;
                if (pip.enabled != pipShow)
                {
                    pip.enabled = pipShow;
                }
                if (pipShow)
                {
                    Color c = Gold;
                    // Ready pip alpha slowly swings between 0.3 and 0.9.
                    c.a = 0.6f + 0.3f * Mathf.Sin(Time.time * 3f);
                    pip.color = c;
                }
            }
        }
    }
}
