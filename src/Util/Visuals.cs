/*
 * Builds procedural white textures in code, each cached in a static field on first access, plus
 * two helpers that put them on screen. Callers tint the textures through renderer or particle
 * color. MakeWorldSprite wraps a sprite in a SpriteRenderer. MakeEmitter builds a particle system
 * whose material is copied from SpriteMaterial and given the GlowSprite texture. That first
 * emitter call therefore depends on SpriteMaterial finding a shader or a fallback. Each later
 * emitter shares that one cached material.
 */
using UnityEngine;

namespace RedRisingCards.Util
{
    // Shared procedural art, so every gun's projectile and muzzle effect matches
    // without bundling any texture assets.
    internal static class Visuals
    {
        /// <summary>
        /// Null until the matching getter first runs. Because Unity's == treats a destroyed object
        /// as null, a destroyed sprite is rebuilt on its next access.
        /// </summary>
        private static Sprite glowSprite;
        private static Sprite dotSprite;
        private static Sprite starSprite;
        private static Sprite ringSprite;
        private static Sprite beamSprite;

        /// <summary>
        /// Built once from the first material SpriteMaterial returns, then shared by every emitter.
        /// </summary>
        private static Material particleMaterial;

        /// <summary>
        /// Cached only when the shader is found. A fallback material is returned uncached, so the
        /// shader lookup is retried on every call.
        /// </summary>
        private static Material spriteMaterial;

        internal static Sprite GlowSprite
        {
            get
            {
                if (glowSprite != null) return glowSprite;

                Texture2D tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
                tex.wrapMode = TextureWrapMode.Clamp;
                tex.filterMode = FilterMode.Bilinear;
                Vector2 center = new Vector2(31.5f, 31.5f);
                for (int y = 0; y < 64; y++)
                {
                    for (int x = 0; x < 64; x++)
                    {
                        // Distance is normalized so 1 means 32 px from the center. The core
                        // reaches zero at 0.45. At dist 0.5 the halo term is (0.5·0.55)²·2 ≈ 0.15,
                        // which becomes the alpha there.
                        float dist = Vector2.Distance(new Vector2(x, y), center) / 32f;
                        // A small bright core fading to a long soft halo.
                        float core = Mathf.Clamp01(1f - dist / 0.45f);
                        float halo = Mathf.Clamp01(1f - dist) * 0.55f;
                        float a = Mathf.Clamp01(Mathf.Max(core, halo * halo * 2f));
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                    }
                }
                tex.Apply();
                // With 64 pixels per unit and a centered pivot, the sprite spans one world unit
                // around its position.
                glowSprite = Sprite.Create(tex, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f), 64f);
                glowSprite.name = "RR_Glow";
                return glowSprite;
            }
        }

        internal static Sprite DotSprite
        {
            get
            {
                if (dotSprite != null) return dotSprite;

                // A soft-edged disc whose one-pixel falloff stays inside the
                // quad's edges.
                Texture2D tex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
                tex.wrapMode = TextureWrapMode.Clamp;
                tex.filterMode = FilterMode.Bilinear;
                Vector2 center = new Vector2(15.5f, 15.5f);
                for (int y = 0; y < 32; y++)
                {
                    for (int x = 0; x < 32; x++)
                    {
                        float dist = Vector2.Distance(new Vector2(x, y), center);
                        // Alpha is full within 14 px of the center and falls to zero at 15 px.
                        // Edge pixels, 15.5 px away along an axis, are fully transparent, so
                        // clamped wrapping never smears color out to the quad border.
                        float a = Mathf.Clamp01(15f - dist);
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                    }
                }
                tex.Apply();
                dotSprite = Sprite.Create(tex, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f), 32f);
                dotSprite.name = "RR_Dot";
                return dotSprite;
            }
        }

        internal static Sprite StarSprite
        {
            get
            {
                if (starSprite != null) return starSprite;

                // A four-point star over a faint round glow.
                Texture2D tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
                tex.wrapMode = TextureWrapMode.Clamp;
                tex.filterMode = FilterMode.Bilinear;
                float half = 31.5f;
                for (int y = 0; y < 64; y++)
                {
                    for (int x = 0; x < 64; x++)
                    {
                        float dx = Mathf.Abs(x - half) / half;
                        float dy = Mathf.Abs(y - half) / half;
                        // sqrt(dx)+sqrt(dy) stays below 1 only in a shape pinched toward both
                        // axes, which forms the four rays. Scaling by 6 makes the rays opaque
                        // wherever that sum is at most 5/6. For example, dx=0.5 on an axis gives
                        // 0.71, fully opaque. The point dx=dy=0.2 gives 0.89, so alpha is 0.64.
                        float rays = Mathf.Sqrt(dx) + Mathf.Sqrt(dy);
                        float line = Mathf.Clamp01((1f - rays) * 6f);
                        // A round underglow capped at 0.25 alpha, reaching zero at the unit
                        // radius.
                        float glow = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy)) * 0.25f;
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Max(line, glow)));
                    }
                }
                tex.Apply();
                starSprite = Sprite.Create(tex, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f), 64f);
                starSprite.name = "RR_Star";
                return starSprite;
            }
        }

        internal static Sprite RingSprite
        {
            get
            {
                if (ringSprite != null) return ringSprite;

                Texture2D tex = new Texture2D(128, 128, TextureFormat.RGBA32, false);
                tex.wrapMode = TextureWrapMode.Clamp;
                tex.filterMode = FilterMode.Bilinear;
                float c = 63.5f;
                for (int y = 0; y < 128; y++)
                {
                    for (int x = 0; x < 128; x++)
                    {
                        // r is 1 at 64 px, the midpoint of each edge.
                        float r = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / 64f;
                        // Keeps the outer soft band well inside the quad edge
                        // for the same reason DotSprite does.
                        float ring = Mathf.Clamp01(1f - Mathf.Abs(r - 0.86f) / 0.07f);
                        // The sharp ring covers r 0.79 to 0.93. The wider halo covers 0.6 to 1.0
                        // at no more than 0.35 alpha.
                        float halo = Mathf.Clamp01(1f - Mathf.Abs(r - 0.8f) / 0.2f) * 0.35f;
                        // The (1−r)·30 factor forces alpha to zero at r=1 and leaves it untouched
                        // below about r=0.967.
                        float a = Mathf.Clamp01(Mathf.Max(ring, halo)) * Mathf.Clamp01((1f - r) * 30f);
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                    }
                }
                tex.Apply();
                ringSprite = Sprite.Create(tex, new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f), 128f);
                ringSprite.name = "RR_Ring";
                return ringSprite;
            }
        }

        internal static Sprite BeamSprite
        {
            get
            {
                if (beamSprite != null) return beamSprite;

                // A bright core across the width fading to a soft halo; constant
                // along the length, pivoted at the left end.
                Texture2D tex = new Texture2D(64, 16, TextureFormat.RGBA32, false);
                tex.wrapMode = TextureWrapMode.Clamp;
                tex.filterMode = FilterMode.Bilinear;
                float cy = 7.5f;
                for (int y = 0; y < 16; y++)
                {
                    // dist is 1 at 8 px from the center row. The core is opaque up to 0.35. The
                    // quadratic halo starts at 0.6 and is about 0.002 at the outermost rows.
                    float dist = Mathf.Abs(y - cy) / 8f;
                    float core = Mathf.Clamp01(1f - dist / 0.35f);
                    float halo = (1f - dist) * (1f - dist) * 0.6f;
                    float across = Mathf.Clamp01(Mathf.Max(core, halo));
                    for (int x = 0; x < 64; x++) tex.SetPixel(x, y, new Color(1f, 1f, 1f, across));
                }
                tex.Apply();
                // A pivot of (0, 0.5) makes x-scaling stretch the beam from its left end. At 64
                // ppu the beam is 1 unit long and 0.25 units thick.
                beamSprite = Sprite.Create(tex, new Rect(0f, 0f, 64f, 16f), new Vector2(0f, 0.5f), 64f);
                beamSprite.name = "RR_Beam";
                return beamSprite;
            }
        }

        internal static SpriteRenderer MakeWorldSprite(string name, Transform parent, Sprite sprite, Color color, int layer, int order)
        {
            GameObject go = new GameObject(name) { layer = layer };
            // With worldPositionStays false, the new object sits at its parent's origin with the
            // parent's rotation and scale.
            go.transform.SetParent(parent, false);
            SpriteRenderer r = go.AddComponent<SpriteRenderer>();
            r.sprite = sprite;
            r.color = color;
            r.sortingLayerName = "Front";
            r.sortingOrder = order;
            return r;
        }

        // A glow ParticleSystem whose material is a copy of SpriteMaterial carrying
        // the glow texture; returns null when no material can be found.
        internal static ParticleSystem MakeEmitter(Transform parent, string name, Color colorA, Color colorB, float speedMin, float speedMax, float sizeMin, float sizeMax, float lifetime, float rate, float coneAngle)
        {
            // If no material can be found, the method returns before creating any GameObject, and
            // the next call tries again.
            if (particleMaterial == null)
            {
                Material mat = SpriteMaterial(parent != null ? parent.gameObject : null);
                if (mat == null) return null;
                // Particles use the glow texture rather than the source material's.
                particleMaterial = new Material(mat) { name = "RR_ParticleMat", mainTexture = GlowSprite.texture };
            }

            GameObject go = new GameObject(name);
            go.layer = 0;
            go.transform.SetParent(parent, false);
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            // Unity only accepts changes to main.duration while the system is stopped. The emitter
            // also stays stopped after setup because playOnAwake is off, so callers must call
            // Play.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = ps.main;
            main.loop = true;
            main.playOnAwake = false;
            main.duration = 1f;
            // Lifetime is randomized between 60% and 100% of the argument. For example, 0.5 gives
            // 0.3 to 0.5 seconds.
            main.startLifetime = new ParticleSystem.MinMaxCurve(lifetime * 0.6f, lifetime);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speedMin, speedMax);
            main.startSize = new ParticleSystem.MinMaxCurve(sizeMin, sizeMax);
            main.startColor = new ParticleSystem.MinMaxGradient(colorA, colorB);
            // In world simulation space, particles already emitted stay where they were when the
            // parent moves, which leaves a trail. Hierarchy scaling still applies the parent's
            // scale.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            // The live count is capped at 200. Roughly, rate × lifetime above 200 stops new
            // particles until old ones die.
            main.maxParticles = 200;

            var emission = ps.emission;
            emission.rateOverTime = rate;

            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = coneAngle;
            shape.radius = 0.1f;

            var colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            Gradient fade = new Gradient();
            // The white color keys leave startColor unchanged. Only alpha fades: from 1, to 0.6 at
            // midlife, to 0 at the end.
            fade.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0.6f, 0.5f), new GradientAlphaKey(0f, 1f) });
            colorOverLifetime.color = new ParticleSystem.MinMaxGradient(fade);

            var sizeOverLifetime = ps.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            // Size shrinks linearly to 20% of the start size by the end of each particle's life.
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0.2f));

            // The ParticleSystemRenderer comes with the ParticleSystem component. Assigning
            // sharedMaterial makes all emitters use the single cached material.
            ParticleSystemRenderer renderer = go.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = particleMaterial;
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.sortingOrder = 5;
            return ps;
        }

        // Any sprite shader makes a visible flat-colored mesh; Sprites/Default is the
        // canonical one. Falls back to a renderer from the game if the find ever fails.
        internal static Material SpriteMaterial(GameObject fallbackSource)
        {
            if (spriteMaterial != null) return spriteMaterial;

            Shader shader = Shader.Find("Sprites/Default");
            if (shader != null)
            {
                spriteMaterial = new Material(shader) { name = "RR_SpriteMat" };
                return spriteMaterial;
            }

            // Fallback: reuse the shared material of a particle system under the source.
            if (fallbackSource != null)
            {
                // The true argument includes inactive children. The returned material is the
                // renderer's own shared instance, which is why MakeEmitter copies it before
                // changing its texture.
                ParticleSystemRenderer r = fallbackSource.GetComponentInChildren<ParticleSystemRenderer>(true);
                if (r != null && r.sharedMaterial != null) return r.sharedMaterial;
            }
            return null;
        }
    }
}
