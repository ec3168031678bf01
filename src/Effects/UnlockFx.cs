/*
 * Spawns a standalone GameObject with one sprite that grows from a start size to an end size with
 * a quadratic ease-out while fading. It destroys itself once its lifetime passes. Ring, Flash and
 * Star differ only in sprite, start-size ratio, peak alpha and sort order, and all go through
 * Make.
 */
using System;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// Short-lived world FX: expanding ring, flash disc and star burst.
    /// Self-destructs; no collider.
    /// </summary>
    public class UnlockFx : MonoBehaviour
    {
        private SpriteRenderer sr;
        private float age;
        private float life;
        private float from;
        private float to;
        private float alpha;
        private Color color;

        /// <summary>Expanding ring (quad ease-out) between the two radii.</summary>
        internal static void Ring(Vector2 at, float startRadius, float radius, Color color, float life, int order = 30)
        {
            // The radii are doubled into the scale sizes Make works with.
            Make(Visuals.RingSprite, at, startRadius * 2, radius * 2, color, life, 0.95f, order);
        }

        /// <summary>Bright disc that grows and fades.</summary>
        internal static void Flash(Vector2 at, float size, Color color, float life, int order = 31)
        {
            // The disc starts at half its final size.
            Make(Visuals.GlowSprite, at, size * 0.5f, size, color, life, 0.9f, order);
        }

        /// <summary>Star that grows at a random angle and fades.</summary>
        internal static void Star(Vector2 at, float size, Color color, float life)
        {
            // Make returns null on failure, hence the check.
            UnlockFx fx = Make(Visuals.StarSprite, at, size * 0.4f, size, color, life, 1f, 33);
            if (fx != null)
            {
                fx.transform.rotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 90f));
            }
        }

        private static UnlockFx Make(Sprite sprite, Vector2 at, float fromSize, float toSize, Color color, float life, float alpha, int order)
        {
            try
            {
                GameObject go = new GameObject("RR_UnlockFx");
                go.transform.position = new Vector3(at.x, at.y, 0f);
                UnlockFx fx = go.AddComponent<UnlockFx>();
                fx.sr = Visuals.MakeWorldSprite("RR_UnlockFxSprite", go.transform, sprite, color, 0, order);
                // Life is floored at 0.03s so that age / life in Apply never divides by zero.
                fx.life = Mathf.Max(0.03f, life);
                fx.from = fromSize;
                fx.to = toSize;
                fx.color = color;
                fx.alpha = alpha;
                // Applying at once gives the first rendered frame the start size and colour
                // instead of the sprite's default scale.
                fx.Apply();
                return fx;
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning($"Unlock FX failed: {e.Message}");
                return null;
            }
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= life)
            {
                Destroy(gameObject);
                return;
            }

            Apply();
        }

        private void Apply()
        {
            if (sr == null)
            {
                return;
            }

            // Example at t = 0.5: eased is 0.75, so the size is three quarters of the way from
            // start to end, and alpha is 0.5 × 0.85 = 0.425 of the peak.
            float t = Mathf.Clamp01(age / life);
            float eased = 1f - (1f - t) * (1f - t);
            float s = Mathf.Lerp(from, to, eased);
            sr.transform.localScale = new Vector3(s, s, 1f);
            Color c = color;
            c.a = alpha * (1f - t) * (1f - t * 0.3f);
            sr.color = c;
        }
    }
}
