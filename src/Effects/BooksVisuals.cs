/*
 * Draws two short-lived effects for the Books cards, both built from world sprites made by
 * Visuals. BooksLineFx is created first, filled by Polyline with one beam sprite per edge, then
 * fades all its segments together and destroys its own object when its life runs out.
 * BooksShotGlow rides as a child of a bullet and rescales itself each LateUpdate so its halo and
 * core keep the same world size whatever the bullet's scale or rotation.
 */
using System.Collections.Generic;
using System.Linq;
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Effects
{
    /// A polyline beam: one beam-sprite segment per edge, fading out over its life.
    public class BooksLineFx : MonoBehaviour
    {
        /// <summary>
        /// Parallel lists: alphas[i] is the starting opacity of parts[i], so both must always be
        /// added together.
        /// </summary>
        private readonly List<SpriteRenderer> parts = new List<SpriteRenderer>();
        private readonly List<float> alphas = new List<float>();
        private float age;
        private float life;

        /// <summary>
        /// Life is floored at 0.04s so Apply never divides by zero.
        /// </summary>
        internal static BooksLineFx Create(string name, float life)
        {
            var fx = new GameObject(name).AddComponent<BooksLineFx>();
            fx.life = Mathf.Max(0.04f, life);
            return fx;
        }

        /// <summary>
        /// Fewer than two points draws nothing, and zero-length edges are skipped. For thickness
        /// 0.2 the overlap is 0.06, so a 2-unit edge gets a sprite starting 0.06 before its first
        /// point and stretched to 2 + 0.12 = 2.12 long.
        /// </summary>
        internal void Polyline(List<Vector2> pts, float thickness, Color color, float alpha, int order)
        {
            for (var i = 0; i + 1 < pts.Count; i++)
            {
                var a = pts[i];
                var d = pts[i + 1] - a;
                var len = d.magnitude;
                if (len < 0.001f) continue;
                var u = d / len;
                var ov = thickness * 0.3f;                     // slight overlap hides the corners
                var start = a - u * ov;
                var sprite = Visuals.MakeWorldSprite("RR_BooksLine", transform, Visuals.BeamSprite, color, 0, order);
                var tr = sprite.transform;
                tr.position = new Vector3(start.x, start.y, 0f);
                tr.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(u.y, u.x) * Mathf.Rad2Deg);
                tr.localScale = new Vector3(len + ov * 2f, thickness * 4f, 1f);
                parts.Add(sprite);
                alphas.Add(alpha);
            }
        }

        private void Start() { Apply(); }

        private void Update()
        {
            age += Time.deltaTime;
            if (age >= life) { Destroy(gameObject); return; }
            Apply();
        }

        private void Apply()
        {
            var k = Mathf.Clamp01(age / life);
            // Opacity eases out rather than linearly: halfway through, (1 - 0.5)^1.4 ≈ 0.38 of the
            // starting alpha remains.
            var fade = Mathf.Pow(1f - k, 1.4f);
            for (var i = 0; i < parts.Count; i++)
            {
                var sp = parts[i];
                if (sp == null) continue;
                var c = sp.color;
                c.a = alphas[i] * fade;
                sp.color = c;
            }
        }
    }

    /// Glow attached to a bullet: a pulsing colored halo, a white core and, optionally, a
    /// particle trail.
    public class BooksShotGlow : MonoBehaviour
    {
        private SpriteRenderer glow, core;
        private float size, pulseSpeed;
        private Color color;

        internal static void Attach(GameObject bullet, Color color, float size, float pulseSpeed, bool trail)
        {
            if (bullet == null) return;
            try
            {
                var go = new GameObject("RR_BooksShotGlow");
                go.transform.SetParent(bullet.transform, false);      // child of the bullet: dies with it
                var fx = go.AddComponent<BooksShotGlow>();
                fx.color = color;
                fx.size = size;
                fx.pulseSpeed = pulseSpeed;
                fx.glow = Visuals.MakeWorldSprite("RR_BooksShotHalo", go.transform, Visuals.GlowSprite, color, 0, 26);
                fx.core = Visuals.MakeWorldSprite("RR_BooksShotCore", go.transform, Visuals.GlowSprite, Color.white, 0, 27);
                if (trail)
                {
                    var p = Visuals.MakeEmitter(go.transform, "RR_BooksShotTrail", color, Color.white,
                        0.2f, 1.2f, 0.12f, 0.3f, 0.35f, 70f, 10f);
                    if (p != null) p.Play(true);
                }
                fx.Apply();
            }
            catch (System.Exception e) { Plugin.Log?.LogWarning($"Books shot glow failed: {e.Message}"); }
        }

        /// <summary>
        /// Runs after the Update calls of that frame, so it corrects the transform after the bullet
        /// has already moved and turned.
        /// </summary>
        private void LateUpdate() { Apply(); }

        /// The sprites' scale is relative to the PARENT's scale, so divide by it.
        private void Apply()
        {
            var pulse = 1f + 0.18f * Mathf.Sin(Time.time * pulseSpeed);
            // Cancels the bullet's rotation so the glow does not turn with it.
            transform.rotation = Quaternion.identity;
            var p = transform.parent != null ? transform.parent.lossyScale : Vector3.one;
            // Only the x scale is compensated: a bullet scaled by 2 gives inv = 0.5, so a size of
            // 1 stays 1 world unit wide. A near-zero scale leaves inv at 1.
            var inv = Mathf.Abs(p.x) > 0.0001f ? 1f / Mathf.Abs(p.x) : 1f;
            if (glow != null)
            {
                glow.transform.localScale = Vector3.one * size * pulse * inv;
                var c = color;
                c.a = 0.75f;
                glow.color = c;
            }
            if (core != null)
                core.transform.localScale = Vector3.one * size * 0.42f * inv;
        }
    }
}
