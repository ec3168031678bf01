using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Effects
{
    /// <summary>A drop pod falling onto a target: the hull aims itself along its fall and a twin-engine
    /// trail paints the approach line; at impact a flash marks the landing point.</summary>
    public class BooksDropPodFx : MonoBehaviour
    {
        private const float Height = 20f;

        private Player target;
        private Vector2 aim;                // refreshed from the live target until the lock-in point
        private Vector2 from;
        private float age;
        private float fall;                 // full fall duration
        private float commit;               // seconds before landing where the target is locked

        private SpriteRenderer hull;
        private SpriteRenderer shield;
        private SpriteRenderer glow;
        private BooksLineFxTrail trail;

        internal static void Spawn(Player target, Vector2 point, float fall, float commit)
        {
            GameObject go = new GameObject("RR_BooksDropPod");
            BooksDropPodFx pod = go.AddComponent<BooksDropPodFx>();
            pod.target = target;
            // With no live target the pod aims at the given point, and aim stays there because
            // Update only retargets while the target is active.
            pod.aim = target != null && target.gameObject.activeInHierarchy ? (Vector2)target.transform.position : point;
            // The pod starts Height units above the aim point with up to 5 units of sideways
            // offset, so the fall line is never fully vertical.
            pod.from = pod.aim + new Vector2(Random.Range(-5f, 5f), Height);
            // Clamped to at least 0.1 s so age / fall never divides by zero and the pod always
            // takes a few frames to land.
            pod.fall = Mathf.Max(0.1f, fall);
            pod.commit = commit;

            pod.glow = Visuals.MakeWorldSprite("RR_BooksPodGlow", go.transform, Visuals.GlowSprite, MercuryRainEffect.PodFire, 0, 34);
            pod.glow.transform.localScale = Vector3.one * 2.6f;
            pod.hull = Visuals.MakeWorldSprite("RR_BooksPodHull", go.transform, Visuals.DotSprite, new Color(0.22f, 0.24f, 0.28f), 0, 36);
            pod.hull.transform.localScale = new Vector3(0.75f, 1.25f, 1f);
            pod.shield = Visuals.MakeWorldSprite("RR_BooksPodShield", go.transform, Visuals.GlowSprite, new Color(1f, 0.95f, 0.8f), 0, 37);
            pod.shield.transform.localScale = new Vector3(1.1f, 0.7f, 1f);

            pod.trail = go.AddComponent<BooksLineFxTrail>();
            // Placing at u = 0 at spawn puts the pod at its start before the first frame and
            // starts the trail there.
            pod.Place(0f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            // Locked in: during the last commit seconds the landing point no longer follows the target.
            if (target != null && target.gameObject.activeInHierarchy && age < fall - commit)
                aim = target.transform.position;

            // Landing is decided by age alone; the flash uses the last aim, which is the locked
            // point if commit > 0.
            if (age >= fall)
            {
                UnlockFx.Flash(aim, 2.2f, Color.white, 0.12f, 31);
                Destroy(gameObject);
                return;
            }

            Place(age / fall);
        }

        private void Place(float u)
        {
            // At u = 0.5 the pod has covered only a quarter of the path, and the last half of the
            // time covers three quarters.
            float stretch = u * u; // slow start, hard finish — reads as gravity, not a seeker
            Vector2 pos = Vector2.Lerp(from, aim, stretch);
            transform.position = new Vector3(pos.x, pos.y, 0f);
            // Recomputed each frame because aim keeps moving until lock-in, so the heading turns
            // with the target.
            Vector2 d = (aim - from).normalized;
            float angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg + 90f; // nose down
            if (hull != null) hull.transform.rotation = Quaternion.Euler(0f, 0f, angle);
            if (shield != null) shield.transform.localPosition = d * 0.55f;
            if (glow != null)
            {
                float flicker = 0.8f + Mathf.Sin(Time.time * 40f) * 0.2f;
                glow.transform.localScale = Vector3.one * 2.6f * flicker;
            }
            if (trail != null) trail.Push(pos, d);
        }
    }

    /// <summary>Twin-engine trail (outer plasma + hot inner core). The beam sprite runs +x and gets
    /// stretched along the flight line.</summary>
    public class BooksLineFxTrail : MonoBehaviour
    {
        private SpriteRenderer outer;
        private SpriteRenderer inner;
        private Vector2 start;          // the pod's first position
        private bool started;

        internal void Push(Vector2 pos, Vector2 dir)
        {
            if (!started)
            {
                started = true;
                start = pos;
                outer = Visuals.MakeWorldSprite("RR_BooksPodTrail", null, Visuals.BeamSprite, MercuryRainEffect.PodFire, 0, 33);
                inner = Visuals.MakeWorldSprite("RR_BooksPodTrailCore", null, Visuals.BeamSprite, new Color(1f, 0.92f, 0.7f), 0, 33);
                outer.transform.SetParent(transform, true);
                inner.transform.SetParent(transform, true);
            }

            // The trail covers only the last 65% of the path flown: at 10 units from the start it
            // runs from 3.5 to 10.
            Vector2 exhaust = Vector2.Lerp(start, pos, 0.35f); // the plume stays behind the hull
            Vector2 span = pos - exhaust;
            float len = span.magnitude;
            // On the first push pos equals start, so the span is zero and the beams are left
            // unscaled until the pod moves.
            if (len < 0.01f) return;
            float angle = Mathf.Atan2(span.y, span.x) * Mathf.Rad2Deg;
            float flicker = 0.85f + Mathf.Sin(Time.time * 60f) * 0.15f;
            SpriteRenderer[] arms = new[] { outer, inner };
            foreach (SpriteRenderer arm in arms)
            {
                if (arm == null) continue;
                arm.transform.position = new Vector3(exhaust.x, exhaust.y, 0f);
                arm.transform.rotation = Quaternion.Euler(0f, 0f, angle);
                bool isInner = arm == inner;
                // The sprite length follows the span, so the trail assumes a one-unit beam sprite
                // along +x.
                arm.transform.localScale = new Vector3(len, (isInner ? 1.2f : 3.2f) * flicker, 1f);
                Color c = arm.color;
                c.a = isInner ? 0.9f : 0.55f;
                arm.color = c;
            }
        }
    }
}
