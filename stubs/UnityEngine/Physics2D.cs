// Stand-in for the Unity engine's 2D physics queries: ray, line and circle casts and overlap
// tests against the active BoxCollider2D and CircleCollider2D in the scene, honouring layer masks
// and triggers (queries hit triggers, as the engine's default). Bodies are moved by the game's
// own code, not simulated here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public struct LayerMask {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static int GetMask(params string[] names) => names.Aggregate(0, (m, n) => m | (1 << NameToLayer(n)));
        /// <summary>
        /// Uses a fixed table, and unknown names give 0 (Default), so GetMask sets the Default bit
        /// for them; the engine reads the project's layer settings and gives -1 for an unknown
        /// name, which GetMask skips.
        /// </summary>
        public static int NameToLayer(string name) => name switch { "Default" => 0, "IgnoreRaycast" => 2, "Player" => 10, "Projectile" => 11, _ => 0 };
    }

    public enum ForceMode2D { Force, Impulse }

    public struct RaycastHit2D {
        public Vector2 point, normal, centroid;
        public float distance, fraction;
        public Collider2D collider;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public static implicit operator bool(RaycastHit2D h) => h.collider != null;
    }

    public class Rigidbody2D : Component {
        public Vector2 velocity;
        public float mass = 1f;
        public bool isKinematic, simulated = true;
        public Vector2 position { get => transform.position; set => transform.position = value; }
        /// <summary>
        /// Changes velocity at once, by force times one fixed step over mass for Force; the engine
        /// gathers forces and applies them in its next physics step.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) => velocity += mode == ForceMode2D.Impulse ? force / mass : force * Time.fixedDeltaTime / mass;
    }

    public abstract class Collider2D : Behaviour {
        public bool isTrigger;
        public Vector2 offset;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        internal bool Active => isActiveAndEnabled;
        public Bounds bounds { get { Vector2 h = WorldHalfAabb(); return new Bounds(Center, new Vector3(h.x * 2f, h.y * 2f, 0f)); } }
        internal Vector2 Center => transform.TransformPoint(offset);
        internal abstract Vector2 WorldHalfAabb();
        public abstract bool OverlapPoint(Vector2 p);
        public abstract Vector2 ClosestPoint(Vector2 p);
        // Ray from o along unit d up to len, against this shape grown by r; false when missed.
        internal abstract bool Cast(Vector2 o, Vector2 d, float len, float r, out float t, out Vector2 normal);
    }

    public class BoxCollider2D : Collider2D {
        public Vector2 size = Vector2.one;
        internal Vector2 Half { get { Vector3 s = transform.lossyScale; return new Vector2(Math.Abs(size.x * s.x) / 2f, Math.Abs(size.y * s.y) / 2f); } }
        private float Angle => transform.eulerAngles.z * Mathf.Deg2Rad;
        private Vector2 ToLocal(Vector2 p) { Vector2 v = p - Center; float a = -Angle; return new Vector2(v.x * Mathf.Cos(a) - v.y * Mathf.Sin(a), v.x * Mathf.Sin(a) + v.y * Mathf.Cos(a)); }
        private Vector2 ToWorldDir(Vector2 v) { float a = Angle; return new Vector2(v.x * Mathf.Cos(a) - v.y * Mathf.Sin(a), v.x * Mathf.Sin(a) + v.y * Mathf.Cos(a)); }
        internal override Vector2 WorldHalfAabb() {
            Vector2 h = Half; float c = Math.Abs(Mathf.Cos(Angle)), s = Math.Abs(Mathf.Sin(Angle));
            return new Vector2(h.x * c + h.y * s, h.x * s + h.y * c);
        }
        public override bool OverlapPoint(Vector2 p) { Vector2 l = ToLocal(p), h = Half; return Math.Abs(l.x) <= h.x && Math.Abs(l.y) <= h.y; }
        public override Vector2 ClosestPoint(Vector2 p) {
            Vector2 l = ToLocal(p), h = Half;
            Vector2 c = new Vector2(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y));
            return Center + ToWorldDir(c);
        }
        internal override bool Cast(Vector2 o, Vector2 d, float len, float r, out float t, out Vector2 normal) {
            Vector2 lo = ToLocal(o), ld = ToLocal(o + d) - lo, h = Half + new Vector2(r, r);
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; Vector2 n = Vector2.zero;
            for (int i = 0; i < 2; i++) {
                float oi = lo[i], di = ld[i], hi = h[i];
                if (Math.Abs(di) < 1e-9f) { if (oi < -hi || oi > hi) { t = 0; normal = default; return false; } continue; }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                Vector2 axis = i == 0 ? new Vector2(-1, 0) : new Vector2(0, -1);
                if (t1 > t2) { (t1, t2) = (t2, t1); axis = -axis; }
                if (t1 > tmin) { tmin = t1; n = axis; }
                tmax = Math.Min(tmax, t2);
            }
            if (tmin > tmax || tmax < 0f || tmin > len) { t = 0; normal = default; return false; }
            t = Math.Max(0f, tmin);
            normal = tmin < 0f ? -d : ToWorldDir(n);
            return true;
        }
    }

    public class CircleCollider2D : Collider2D {
        public float radius = 0.5f;
        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
        internal override Vector2 WorldHalfAabb() => new Vector2(WorldRadius, WorldRadius);
        public override bool OverlapPoint(Vector2 p) => (p - Center).sqrMagnitude <= WorldRadius * WorldRadius;
        public override Vector2 ClosestPoint(Vector2 p) { Vector2 v = p - Center; return v.magnitude <= WorldRadius ? p : Center + v.normalized * WorldRadius; }
        internal override bool Cast(Vector2 o, Vector2 d, float len, float r, out float t, out Vector2 normal) {
            float R = WorldRadius + r; Vector2 m = o - Center;
            float c = Vector2.Dot(m, m) - R * R;
            if (c <= 0f) { t = 0f; normal = -d; return true; }
            float b = Vector2.Dot(m, d), disc = b * b - c;
            if (b > 0f || disc < 0f) { t = 0; normal = default; return false; }
            t = -b - Mathf.Sqrt(disc);
            if (t > len) { normal = default; return false; }
            normal = (o + d * t - Center).normalized;
            return true;
        }
    }

    public static class Physics2D {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static bool queriesHitTriggers = true;

        private static IEnumerable<Collider2D> Candidates(int mask) =>
            World.Objects.Where(g => !g.destroyed && g.activeInHierarchy && (mask & (1 << g.layer)) != 0)
                .SelectMany(g => g.GetComponents<Collider2D>())
                .Where(c => c.Active && (queriesHitTriggers || !c.isTrigger));

        private static List<RaycastHit2D> CastAll(Vector2 origin, Vector2 dir, float distance, float radius, int mask) {
            var hits = new List<RaycastHit2D>();
            Vector2 d = dir.normalized;
            if (float.IsInfinity(distance)) distance = 1e6f;
            foreach (Collider2D c in Candidates(mask)) {
                if (!c.Cast(origin, d, distance, radius, out float t, out Vector2 n)) continue;
                Vector2 centre = origin + d * t;
                Vector2 point = radius > 0f ? centre - n * radius : centre;
                hits.Add(new RaycastHit2D { collider = c, point = point, centroid = centre, normal = n, distance = t, fraction = distance > 0f ? t / distance : 0f });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        private static int Fill<T>(List<T> found, T[] results) {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            CastAll(origin, direction, distance, 0f, layerMask).FirstOrDefault();
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Fill(CastAll(origin, direction, distance, 0f, layerMask), results);
        public static int LinecastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results, int layerMask = DefaultRaycastLayers) =>
            Fill(CastAll(start, end - start, (end - start).magnitude, 0f, layerMask), results);
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            CastAll(origin, direction, distance, radius, layerMask).FirstOrDefault();
        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Fill(CastAll(origin, direction, distance, radius, layerMask), results);
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) =>
            Candidates(layerMask).Where(c => (c.ClosestPoint(point) - point).sqrMagnitude <= radius * radius).ToArray();
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers) =>
            Fill(OverlapCircleAll(point, radius, layerMask).ToList(), results);
        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) => Candidates(layerMask).FirstOrDefault(c => c.OverlapPoint(point));
        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask = DefaultRaycastLayers) =>
            Fill(Candidates(layerMask).Where(c => c.OverlapPoint(point)).ToList(), results);
    }
}
