/*
 * Declares an empty TwinRazorsForm effect and RazorJavelin, a projectile component. Init stores
 * width, pivot and spin and creates a separate art sprite, which LateUpdate places every frame,
 * either spinning or aligned with velocity. EnableCutting registers the javelin in the static
 * Cutters map under its RayCastTrail. CutAhead, given the trail's previous position, checks the
 * step just moved and cuts up to three thin platforms through RazorEffect.OwnerCut while cuts
 * remain. StopCutting removes the registration on disable or destroy.
 */
using RedRisingCards.Terrain;
using RedRisingCards.Util;
using System.Collections.Generic;
using UnityEngine;

namespace RedRisingCards.Effects
{
    public class TwinRazorsForm : StackingEffect
    {
    }

    // A javelin projectile with its own art sprite that can cut thin platforms
    // in its path while its RayCast trail is in flight.
    public class RazorJavelin : MonoBehaviour
    {
        /// <summary>
        /// Looks a javelin up by its RayCastTrail; StopCutting removes an entry only while it still
        /// points to this instance.
        /// </summary>
        internal static readonly Dictionary<RayCastTrail, RazorJavelin> Cutters =
            new Dictionary<RayCastTrail, RazorJavelin>();

        private RayCastTrail trail;
        private int cutsLeft;
        private MoveTransform move;
        private Transform art;
        private SpriteRenderer sr;
        private float width;
        private float pivotX;
        private float pivotY;
        private float aspect;   // height/width of the art
        private bool spin;
        private float spinAngle;

        internal void Init(Sprite sprite, float worldWidth, bool spinning, float px, float py)
        {
            move = GetComponent<MoveTransform>();
            width = worldWidth;
            spin = spinning;
            pivotX = px;
            pivotY = py;
            // With a null sprite no art is made and LateUpdate returns at once, though the other
            // fields are still set.
            if (sprite == null) return;
            // Height over width; a 256×64 sprite gives 0.25, and the Max guards against a zero
            // width.
            aspect = sprite.rect.height / Mathf.Max(1f, sprite.rect.width);
            // A repeated Init reuses the existing art object and only swaps its sprite.
            if (art == null)
            {
                sr = Visuals.MakeWorldSprite("RR_Javelin", null, sprite, Color.white,
                    gameObject.layer, 14);
                art = sr.transform;
            }
            else sr.sprite = sprite;
            // The art is placed immediately so it is positioned before the next frame.
            LateUpdate();
        }

        // Spinning javelins rotate the art about its pivot; others align it to
        // the velocity.
        private void LateUpdate()
        {
            if (art == null) return;
            // The direction comes from the MoveTransform velocity, then transform.forward's x/y,
            // then right, so it is always a unit vector.
            Vector2 dir = move != null ? (Vector2)move.velocity : (Vector2)transform.forward;
            if (dir.sqrMagnitude < 0.0001f) dir = transform.forward;
            if (dir.sqrMagnitude < 0.0001f) dir = Vector2.right;
            dir.Normalize();
            Vector2 origin = transform.position;
            if (spin)
            {
                // 1080° per second is three turns a second, clockwise when moving right and
                // counter-clockwise when moving left.
                spinAngle -= 1080f * Time.deltaTime * Mathf.Sign(dir.x == 0f ? 1f : dir.x);
                // The offset from the sprite centre is scaled by width in X and width × aspect in
                // Y; pivot (0, 0.5) with width 2 gives (1, 0). It is then rotated and subtracted
                // from the projectile position.
                Vector2 p = new Vector2((0.5f - pivotX) * width, (0.5f - pivotY) * width * aspect);
                Vector2 r = (Vector2)(Quaternion.Euler(0f, 0f, spinAngle) * (Vector3)p);
                art.position = new Vector3(origin.x - r.x, origin.y - r.y, 0f);
                art.rotation = Quaternion.Euler(0f, 0f, spinAngle);
                art.localScale = new Vector3(width, width, 1f);
                return;
            }
            // A negative Y scale for leftward travel keeps the art from appearing upside down
            // after the rotation turns it past 90°.
            float s = (dir.x < 0f) ? -1f : 1f;
            // The art is shifted along the direction by 0.3 - width × (1 - pivotX); width 2 with
            // pivotX 0.8 gives -0.1, slightly behind.
            Vector2 o = origin + dir * (0.3f - width * (1f - pivotX));
            art.position = new Vector3(o.x, o.y, 0f);
            art.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
            // Direction-flipped, uniform scale.
            art.localScale = new Vector3(width, width * s, 1f);
        }

        private void OnDisable()
        {
            // The art renderer follows this component's enabled state, and disabling also drops
            // the cutting registration.
            if (sr != null) sr.enabled = false;
            StopCutting();
        }

        private void OnEnable()
        {
            if (sr != null) sr.enabled = true;
        }

        private void OnDestroy()
        {
            StopCutting();
            if (art != null) Object.Destroy(art.gameObject);
        }

        // Arm this javelin to cut thin platforms along its RayCast trail.
        internal void EnableCutting()
        {
            trail = GetComponent<RayCastTrail>();
            if (trail == null) return;
            // Charges come from RazorEffect.MaxJavelinCuts, and any earlier Cutters entry for the
            // same trail is overwritten.
            cutsLeft = RazorEffect.MaxJavelinCuts;
            Cutters[trail] = this;
        }

        private void StopCutting()
        {
            if (trail != null && Cutters.TryGetValue(trail, out RazorJavelin cur) && cur == this)
                Cutters.Remove(trail);
            cutsLeft = 0;
        }

        // Cuts thin platforms that the trail's next step would hit, up to 3 per step.
        internal void CutAhead(RayCastTrail t, Vector3 lastPos, Rigidbody2D ignoredRig)
        {
            // Acts only for the trail this javelin registered, and only while charges remain.
            if (cutsLeft <= 0 || t == null || t != trail) return;   // owner only
            Vector2 from = lastPos;
            // The step runs from the trail's last position to the current one; zero-length steps
            // are skipped.
            Vector2 seg = (Vector2)transform.position - from;
            float dist = seg.magnitude;
            if (dist < 0.0001f) return;
            Vector2 dir = seg / dist;
            // Each pass re-casts the whole step from the same start. It stops when the nearest hit
            // isn't a cuttable thin platform, when charges run out, or when OwnerCut returns 0 or
            // less.
            for (int layer = 0; layer < 3 && cutsLeft > 0; layer++)
            {
                if (!NextHitIsThinPlatform(t, from, dir, dist, ignoredRig, out Vector2 entry)) return;
                float depth = RazorEffect.CrossingDepth(entry, dir, t.mask, transform.root);
                // The cut centre sits half the crossing depth inside the platform, capped at 0.7;
                // a depth of 0.6 places it 0.3 past the entry point.
                Vector2 c = entry + dir * Mathf.Min(depth * 0.5f, 0.7f);
                // The charge is spent before the cut, so a cut that fails still uses it.
                cutsLeft--;
                if (RazorEffect.OwnerCut(c) <= 0) return;
            }
        }

        // True when the first hit along the step is a thin platform and no enemy
        // player is reached first.
        private static readonly RaycastHit2D[] CastBuffer = new RaycastHit2D[32];

        private bool NextHitIsThinPlatform(RayCastTrail t, Vector2 from, Vector2 dir, float dist,
            Rigidbody2D ignoredRig, out Vector2 entry)
        {
            entry = Vector2.zero;
            Transform self = transform.root;
            RaycastHit2D hit = default;
            bool found = false;
            // The nearest hit is chosen by comparing distances, skipping the javelin's own
            // hierarchy and the ignored rigidbody.
            int n = Physics2D.RaycastNonAlloc(from, dir, CastBuffer, dist, t.mask);
            for (int i = 0; i < n; i++)
            {
                RaycastHit2D h = CastBuffer[i];
                if (h.collider == null || h.transform.root == self) continue;
                if (ignoredRig != null && h.rigidbody == ignoredRig) continue;
                if (!found || h.distance < hit.distance) { hit = h; found = true; }
            }
            if (!found) return false;
            Collider2D col = hit.collider;
            // Triggers, surfaces carrying ProjectileHitSurface, players and projectiles are never
            // cut.
            if (col.isTrigger) return false;
            if (col.GetComponent<ProjectileHitSurface>() != null) return false;
            if (col.GetComponentInParent<Player>() != null
                || col.GetComponentInParent<ProjectileHit>() != null) return false;   // bodies/projectiles
            // A circle cast of the trail's size against the player mask finds enemies of another
            // team; an enemy at the same distance or nearer than the platform cancels the cut.
            n = Physics2D.CircleCastNonAlloc(from, t.size, dir, CastBuffer, dist, t.playerMask);
            for (int i = 0; i < n; i++)
            {
                RaycastHit2D h = CastBuffer[i];
                if (h.collider == null || h.transform.root == self) continue;
                if (ignoredRig != null && h.rigidbody == ignoredRig) continue;
                Player p = h.transform.root.GetComponent<Player>();
                if (p == null || p.teamID == t.teamID) continue;
                if (h.distance <= hit.distance) return false;                         // player is first
            }
            // Thinness is checked last, after all the cheaper rejections.
            if (!CarveUtil.IsThin(col)) return false;
            // The entry point is where the ray first touches the platform; CutAhead measures the
            // crossing depth from it.
            entry = hit.point;
            return true;
        }
    }
}
