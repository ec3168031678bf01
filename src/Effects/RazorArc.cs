/*
 * Builds and animates a crescent-shaped mesh that stays centred on a followed transform. Spawn
 * checks its inputs and clamps every parameter. It takes a sprite material from the followed
 * object and creates the renderer, then fills vertices once through Rebuild before writing the
 * fixed triangle indices. Each LateUpdate adds frame time to age, moves the object to the followed
 * x/y with z forced to 0, and calls Rebuild to recompute vertex positions and colours from age.
 * The object destroys itself when the follow target is gone or inactive, or when age reaches swing
 * + fade, and OnDestroy frees the mesh.
 */
using RedRisingCards.Util;
using UnityEngine;

namespace RedRisingCards.Effects
{
    // A crescent mesh that follows a transform: its head sweeps from one angle
    // to another, then the tail catches up while the whole arc fades.
    public class RazorArc : MonoBehaviour
    {
        /// <summary>
        /// Returns null when follow is null or no material is found. Angles are in degrees relative
        /// to baseAngle. Inner radii are clamped under the outer radius, so outer 2 allows
        /// innerLead up to 1.9 and innerTail up to 1.94.
        /// </summary>
        internal static RazorArc Spawn(Transform follow, float baseAngle, float from, float to,
            float outer, float innerLead, float innerTail, float swing, float fade, Color tint)
        {
            if (follow == null) return null;
            Material mat = Visuals.SpriteMaterial(follow.gameObject);
            if (mat == null) return null;
            GameObject go = new GameObject("RR_RazorArc");
            Vector3 fp = follow.position;
            go.transform.position = new Vector3(fp.x, fp.y, 0f);
            RazorArc fx = go.AddComponent<RazorArc>();
            fx.follow = follow;
            fx.baseAngle = baseAngle;
            fx.from = from;
            fx.to = to;
            fx.outer = Mathf.Max(0.3f, outer);
            fx.innerLead = Mathf.Clamp(innerLead, 0f, fx.outer * 0.95f);
            fx.innerTail = Mathf.Clamp(innerTail, 0f, fx.outer * 0.97f);
            fx.swing = Mathf.Max(0.02f, swing);
            fx.fade = Mathf.Max(0.02f, fade);
            fx.tint = tint;
            fx.edge = Color.Lerp(tint, Color.white, 0.75f);   // cut-edge glow color
            MeshFilter mf = go.AddComponent<MeshFilter>();
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.sortingLayerName = "Front";
            mr.sortingOrder = 9;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            fx.mesh = new Mesh { name = "RR_RazorArc" };
            fx.mesh.MarkDynamic();
            // Vertices must exist before the triangles are assigned, because Unity rejects
            // triangle indices beyond the mesh's current vertex count.
            fx.Rebuild();
            // Two quads per column: inner-mid and mid-outer bands.
            var tris = new int[Segments * 2 * 6];
            int ti = 0;
            for (int s = 0; s < Segments; s++)
                for (int r = 0; r < 2; r++)
                {
                    // A vertex index is column * Rings + ring; for s = 1, r = 0 this gives i0 = 3
                    // and i1 = 6, so the quad is triangles 3,6,7 and 3,7,4.
                    int i0 = s * Rings + r, i1 = (s + 1) * Rings + r;
                    tris[ti++] = i0; tris[ti++] = i1; tris[ti++] = i1 + 1;
                    tris[ti++] = i0; tris[ti++] = i1 + 1; tris[ti++] = i0 + 1;
                }
            fx.mesh.triangles = tris;
            fx.mesh.RecalculateBounds();
            mf.sharedMesh = fx.mesh;
            return fx;
        }

        /// <summary>
        /// 32 segments give 33 vertex columns of 3 rings each, so the arrays hold 99 entries that
        /// Rebuild overwrites in place every frame.
        /// </summary>
        private const int Segments = 32;
        private const int Rings = 3;
        private readonly Vector3[] verts = new Vector3[(Segments + 1) * Rings];
        private readonly Color[] cols = new Color[(Segments + 1) * Rings];

        private Mesh mesh;
        private Transform follow;
        private float baseAngle, from, to, outer;
        private float innerLead, innerTail;
        private float swing, fade, age;
        private Color tint, edge;

        private void LateUpdate()
        {
            if (follow == null || !follow.gameObject.activeInHierarchy)
            {
                Destroy(gameObject);
                return;
            }
            age += TimeHandler.deltaTime;
            // The total life is the swing time plus the fade time, both clamped to at least 0.02 s
            // in Spawn.
            if (age >= swing + fade)
            {
                Destroy(gameObject);
                return;
            }
            Vector3 p = follow.position;
            transform.position = new Vector3(p.x, p.y, 0f);   // rides its player
            Rebuild();
            mesh.RecalculateBounds();
        }

        private void Rebuild()
        {
            // The head moves from `from` toward `to` along RazorEffect.SwingCurve of age / swing,
            // so the head position comes entirely from elapsed age.
            float head = Mathf.Lerp(from, to, RazorEffect.SwingCurve(age / swing));
            float fadeT = age <= swing ? 0f : Mathf.Clamp01((age - swing) / fade);
            // During the fade the tail follows the head most of the way.
            float tail = Mathf.Lerp(from, head, fadeT * (2f - fadeT) * 0.8f);
            // Alpha falls with fadeT squared: at fadeT 0.5 it is still 0.75, and at fadeT 1 it
            // reaches 0.
            float alphaMul = 1f - fadeT * fadeT;   // stays vivid, then goes
            for (int s = 0; s <= Segments; s++)
            {
                float u = s / (float)Segments;   // tail (0) to head (1)
                float a = (baseAngle + Mathf.Lerp(tail, head, u)) * Mathf.Deg2Rad;
                Vector3 dir = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f);
                float innerR = Mathf.Lerp(innerTail, innerLead, u);
                float midR = Mathf.Lerp(innerR, outer, 0.7f);
                // layer rises from 0 at the tail column to alphaMul at the head, so the arc thins
                // out toward its tail.
                float layer = alphaMul * Mathf.Pow(u, 1.2f);
                int v = s * Rings;
                verts[v] = dir * innerR;
                verts[v + 1] = dir * midR;
                verts[v + 2] = dir * outer;
                // The inner ring is always transparent, which softens the inner edge. The outer
                // ring uses the lighter edge colour at 1.1 times layer, capped at 1.
                cols[v] = new Color(tint.r, tint.g, tint.b, 0f);
                cols[v + 1] = new Color(tint.r, tint.g, tint.b, 0.6f * layer);
                cols[v + 2] = new Color(edge.r, edge.g, edge.b, Mathf.Min(1f, 1.1f * layer));
            }
            mesh.vertices = verts;
            mesh.colors = cols;
        }

        private void OnDestroy()
        {
            // The mesh is created in code rather than loaded as an asset, so it has to be
            // destroyed explicitly along with the object.
            if (mesh != null) Destroy(mesh);
        }
    }
}
