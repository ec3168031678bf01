/*
 * Provides two self-destroying sprite effects. RazorFx has four static factories that each create
 * an object through Make, set life, size, stretch, starting growth and colour, and call Apply
 * once. Each Update then advances age and reapplies scale, alpha and visibility until age reaches
 * life. RazorStreak follows a transform: while active it moves its end to the target each
 * LateUpdate and drops RazorFx.Ghost glows behind it. After that it retracts its tail toward the
 * end over Fade seconds before destroying itself.
 */
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Effects
{
    // Short-lived sprite effects: they grow from a fraction of their size and
    // fade out over their life.  A negative age delays their appearance.
    public class RazorFx : MonoBehaviour
    {
        private SpriteRenderer sr;
        private float age;
        private float life;
        private float length;
        private float yStretch;
        private float flipY;
        private float growFrom;
        private float baseAlpha;
        private Color color;

        /// <summary>
        /// Does nothing for a null sprite. Length is clamped to 0.5–12, and flipY multiplies the Y
        /// scale, so -1 mirrors the sprite vertically.
        /// </summary>
        internal static void Spawn(Sprite sprite, Vector2 origin, float angleDeg, float length,
            float flipY, float yStretch, float life)
        {
            if (sprite == null) return;
            RazorFx fx = Make(sprite, origin, angleDeg, 12);
            fx.life = Mathf.Max(0.02f, life);
            fx.length = Mathf.Clamp(length, 0.5f, 12f);
            fx.yStretch = yStretch;
            fx.flipY = flipY;
            fx.growFrom = 0.55f;
            fx.color = Color.white;
            fx.baseAlpha = 1f;
            fx.Apply();
        }

        internal static void Flash(Vector2 at, float size, Color color, float delay = 0f)
        {
            RazorFx fx = Make(Visuals.GlowSprite, at, 0f, 13);
            // The delay is clamped to 0–0.5 s and stored as a negative age. Apply hides the
            // renderer and holds t at 0 until age reaches 0, so the effect lasts delay + life in
            // total.
            fx.age = -Mathf.Clamp(delay, 0f, 0.5f);
            fx.life = 0.14f;
            fx.length = size;
            fx.yStretch = 1f;
            fx.flipY = 1f;
            fx.growFrom = 0.4f;
            fx.color = color;
            fx.baseAlpha = 0.9f;
            fx.Apply();
        }

        // A beam centered on the given point, laid along the given angle.
        internal static void Slash(Vector2 center, float angleDeg, float length, Color color, float delay = 0f)
        {
            length = Mathf.Clamp(length, 0.3f, 8f);
            float rad = angleDeg * Mathf.Deg2Rad;
            Vector2 dir = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
            // The origin is pulled back half the length along the angle; for example, centre
            // (0,0), angle 0 and length 4 give origin (-2,0).
            RazorFx fx = Make(Visuals.BeamSprite, center - dir * length * 0.5f, angleDeg, 14);
            fx.age = -Mathf.Clamp(delay, 0f, 0.5f);
            fx.life = 0.16f;
            fx.length = length;
            // With the Y scale equal to size * 1.5 / length, the beam is 1.5 units thick at full
            // size whatever its length.
            fx.yStretch = 1.5f / length;
            fx.flipY = 1f;
            fx.growFrom = 0.3f;
            fx.color = color;
            fx.baseAlpha = 1f;
            fx.Apply();
        }

        internal static void Ghost(Vector2 at, float size, Color color, float life)
        {
            RazorFx fx = Make(Visuals.GlowSprite, at, 0f, 7);
            fx.life = Mathf.Max(0.02f, life);
            fx.length = size;
            fx.yStretch = 1f;
            fx.flipY = 1f;
            // A ghost starts at full size and sorts at 7, below the streak beam at 8, so only its
            // alpha changes over its life.
            fx.growFrom = 1f;
            fx.color = color;
            fx.baseAlpha = 0.5f;
            fx.Apply();
        }

        private static RazorFx Make(Sprite sprite, Vector2 origin, float angleDeg, int order)
        {
            GameObject go = new GameObject("RR_RazorFx");
            go.transform.position = new Vector3(origin.x, origin.y, 0f);
            go.transform.rotation = Quaternion.Euler(0f, 0f, angleDeg);
            RazorFx fx = go.AddComponent<RazorFx>();
            fx.sr = go.AddComponent<SpriteRenderer>();
            fx.sr.sprite = sprite;
            fx.sr.sortingLayerName = "Front";
            fx.sr.sortingOrder = order;
            return fx;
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
            bool visible = age >= 0f;
            if (sr.enabled != visible) sr.enabled = visible;
            float t = Mathf.Clamp01(age / life);
            // Growth eases out: at t = 0.5 the scale is 75% of the way from growFrom to 1. For a
            // Flash of size 1.6 that is 1.6 * (0.4 + 0.6 * 0.75) = 1.36.
            float size = length * Mathf.Lerp(growFrom, 1f, 1f - (1f - t) * (1f - t));
            transform.localScale = new Vector3(size, size * yStretch * flipY, 1f);
            Color c = color;
            // Alpha falls with t squared, so at half life the effect keeps 75% of baseAlpha.
            c.a = baseAlpha * (1f - t * t);
            sr.color = c;
        }
    }

    // A beam that stretches behind a moving transform while active, dropping
    // glow ghosts along the way, then retracts toward its head and fades.
    public class RazorStreak : MonoBehaviour
    {
        /// <summary>
        /// Fade is the retract time of the streak and also the life of each ghost it drops.
        /// </summary>
        private const float Fade = 0.2f;

        private Transform follow;
        private SpriteRenderer beam;
        private Vector2 start;
        private Vector2 end;
        private float age;
        private float active;
        private float width;
        private float ghostTimer;
        private Color color;

        internal static void Spawn(Transform follow, float active, float width, Color color)
        {
            if (follow == null) return;
            GameObject go = new GameObject("RR_RazorStreak");
            RazorStreak streak = go.AddComponent<RazorStreak>();
            streak.follow = follow;
            // Both ends begin at the follow position; start is never changed afterwards, so the
            // beam always reaches back to where the streak began.
            streak.start = streak.end = follow.position;
            streak.active = Mathf.Max(0.02f, active);
            streak.width = Mathf.Max(0.2f, width);
            streak.color = color;
            streak.beam = go.AddComponent<SpriteRenderer>();
            streak.beam.sprite = Visuals.BeamSprite;
            streak.beam.sortingLayerName = "Front";
            streak.beam.sortingOrder = 8;
            streak.Apply();
        }

        private void LateUpdate()
        {
            if (follow == null)
            {
                Destroy(gameObject);
                return;
            }
            float dt = Time.deltaTime;
            age += dt;
            // ghostTimer starts at 0, so the first active frame drops a ghost; after that a ghost
            // is dropped whenever 0.016 s have run down. Once the target is inactive, end stops
            // updating but the streak still fades.
            if (age <= active && follow.gameObject.activeInHierarchy)
            {
                end = follow.position;
                ghostTimer -= dt;
                if (ghostTimer <= 0f)
                {
                    ghostTimer = 0.016f;
                    Color ghost = color;
                    ghost.a = 1f;
                    RazorFx.Ghost(end, width * 1.15f, ghost, Fade);
                }
            }
            // The lifetime is fixed at active + Fade, whether or not the target stayed active.
            if (age >= active + Fade)
            {
                Destroy(gameObject);
                return;
            }
            Apply();
        }

        private void Apply()
        {
            float t = age <= active ? 0f : Mathf.Clamp01((age - active) / Fade);
            // The tail eases from start toward end: at t = 0.5 it has covered 75% of the span, and
            // at t = 1 it meets end.
            Vector2 tail = Vector2.Lerp(start, end, t * (2f - t));
            Vector2 span = end - tail;
            float len = span.magnitude;
            // Spans under 0.05 units hide the beam; this happens on the first frame, before the
            // target has moved.
            beam.enabled = len > 0.05f;
            if (!beam.enabled) return;
            transform.position = new Vector3(tail.x, tail.y, 0f);
            transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(span.y, span.x) * Mathf.Rad2Deg);
            // The X scale equals the span length, and the Y scale is width / 0.25, so width 0.5
            // gives a Y scale of 2.
            transform.localScale = new Vector3(len, width / 0.25f, 1f);
            Color c = color;
            c.a = 0.75f * (1f - t * t);
            beam.color = c;
        }
    }
}
