/*
 * Adds a ranged lash to the owner's razor swing. OwnerAfterSwing checks the player state and the
 * cooldown, then builds a length from the current razor form's reach, scaled by body size and
 * config, and shortens it at terrain with a raycast. It damages and pulls enemies that stand in a
 * narrow line beyond the swing's own reach. It plays the visuals locally through RPCA_BooksLash,
 * then sends the same call to other clients when networked. Registration with Books lets
 * BooksReset clear the cooldown.
 */
using RedRisingCards.Util;
using System;
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace RedRisingCards.Effects
{
    public class RazorLashEffect : StackingEffect, IBooksReset
    {
        /// <summary>
        /// These static flags make the first lash and the first hit log only once while the process
        /// runs.
        /// </summary>
        private static bool logged;
        private static bool loggedHit;
        /// <summary>
        /// A shared buffer, so RaycastNonAlloc in ClipToTerrain reports at most 16 hits per cast.
        /// </summary>
        private static readonly RaycastHit2D[] RayBuffer = new RaycastHit2D[16];
        private static readonly Color Ice = new Color(0.62f, 0.91f, 1f, 1f);
        private const float BaseBodyScale = 1.2f;
        private const float LineRadius = 0.35f;
        /// <summary>
        /// The Time.time from which the next lash may fire; 0 means it is ready.
        /// </summary>
        private float readyAt;

        private PlayerCollision collision;

        protected override void Awake()
        {
            base.Awake();
            collision = GetComponent<PlayerCollision>();
            Books.Track(this);
        }

        private void OnDestroy()
        {
            Books.Untrack(this);
        }

        public void BooksReset()
        {
            readyAt = 0f;
        }

        private float BodyScale()
        {
            // The X lossy scale divided by 1.2 and clamped to 0.6–3; for example, a scale of 2.4
            // gives 2.
            return Mathf.Clamp(Mathf.Abs(transform.lossyScale.x) / BaseBodyScale, 0.6f, 3f);
        }

        internal void OwnerAfterSwing(RazorEffect razor, Vector2 aim)
        {
            if (razor == null || player == null || data == null || data.dead || !data.isPlaying)
                return;
            if (Time.time < readyAt || aim.sqrMagnitude < 0.0001f)
                return;
            // The cooldown, at least 0.3 s, is set before any target test, so a lash that hits
            // nothing still uses it.
            readyAt = Time.time + Mathf.Max(0.3f, BooksConfig.LashCooldown.Value);
            aim.Normalize();
            RazorEffect.Form form = razor.CurrentForm;
            float bodyReach = form.Reach * BodyScale();
            // Example: a form reach of 3, body scale 1.5 and LashReach 2 give a bodyReach of 4.5
            // and a length of 9. LashReach is clamped to 1–5, so the lash is never shorter than
            // the swing.
            float length = bodyReach * Mathf.Clamp(BooksConfig.LashReach.Value, 1f, 5f);
            Vector2 origin = transform.position;
            length = ClipToTerrain(origin, aim, length);
            Gun gun = data.weaponHandler != null ? data.weaponHandler.gun : null;
            // Damage is RazorDamage × form damage × LashDamage × the RageKnight multiplier. When
            // the player holds a gun, it is also multiplied by the gun's damage and
            // bulletDamageMultiplier.
            float damage = Mathf.Max(0f, Plugin.RazorDamage.Value) * form.Damage *
                Mathf.Max(0f, BooksConfig.LashDamage.Value) * RageKnightEffect.DamageMultiplier(player);
            if (gun != null)
                damage *= gun.damage * gun.bulletDamageMultiplier;
            bool hit = false;
            Vector2 hitPoint = origin + aim * length;
            // An empty list is used when there is no PlayerManager instance, so the lash then only
            // plays its visuals.
            foreach (Player target in PlayerManager.instance != null ? PlayerManager.instance.players : new List<Player>())
            {
                if (!Books.IsEnemy(player, target))
                    continue;
                Vector2 targetPos = target.transform.position;
                Vector2 rel = targetPos - origin;
                float along = Vector2.Dot(rel, aim);
                float radius = Players.Radius(target);
                // The lash only reaches enemies beyond the swing's own reach.
                if (along < 0f || along - radius > length || rel.magnitude - radius <= bodyReach ||
                    Mathf.Abs(rel.x * aim.y - rel.y * aim.x) > radius + LineRadius)
                    continue;
                // The flash point is the first matching target in list order, not necessarily the
                // nearest one.
                if (!hit)
                    hitPoint = targetPos;
                hit = true;
                // Blocking targets still count as hit for the visuals but take no damage and no
                // pull.
                if (!Books.IsBlocking(target))
                {
                    HealthHandler health = target.data.healthHandler;
                    if (health != null && damage > 0f)
                        health.CallTakeDamage(aim * damage, targetPos, null, player, true);
                    float pull = Mathf.Max(0f, BooksConfig.LashPull.Value);
                    if (pull > 0f)
                        Launch.Send(target, (-aim + Vector2.up * 0.25f).normalized * pull, 0.4f);
                    if (!loggedHit)
                    {
                        loggedHit = true;
                        Plugin.Log?.LogInfo($"[RR BOOKS] Razor Lash: first lash hit ({damage:0} damage, pull {pull:0}).");
                    }
                }
            }
            // The local call comes first so the owner sees the effect at once; RPC_Others sends
            // the same arguments only to the other clients.
            RPCA_BooksLash(player.playerID, aim.x, aim.y, length, hit, hitPoint.x, hitPoint.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(RazorLashEffect), nameof(RPCA_BooksLash),
                    player.playerID, aim.x, aim.y, length, hit, hitPoint.x, hitPoint.y);
            if (!logged)
            {
                logged = true;
                Plugin.Log?.LogInfo($"[RR BOOKS] Razor Lash: first lash ({form.Name}, length {length:0.#} vs reach {bodyReach:0.#}).");
            }
        }

        private float ClipToTerrain(Vector2 origin, Vector2 dir, float length)
        {
            // The cast uses the PlayerCollision mask when that component exists, and the default
            // raycast layers otherwise.
            int mask = collision != null ? (int)collision.mask : Physics2D.DefaultRaycastLayers;
            int count = Physics2D.RaycastNonAlloc(origin, dir, RayBuffer, length, mask);
            float best = length;
            for (int i = 0; i < count; i++)
            {
                Collider2D c = RayBuffer[i].collider;
                // Triggers, the owner's own hierarchy, any player, and hits within 0.01 (usually a
                // cast starting inside a collider) do not stop the lash.
                if (c == null || c.isTrigger || c.transform.root == transform.root ||
                    c.GetComponentInParent<Player>() != null || RayBuffer[i].distance <= 0.01f)
                    continue;
                best = Mathf.Min(best, RayBuffer[i].distance);
            }
            // The nearest blocking distance wins, but the result never drops below 0.5, even
            // against an adjacent wall.
            return Mathf.Max(0.5f, best);
        }

        // Ice-blue whip line with a white core along the aim, a slash at the
        // tip, a flash on the hit point and the lash sound.
        [UnboundRPC]
        public static void RPCA_BooksLash(int playerID, float ax, float ay, float length,
            bool hit, float hx, float hy)
        {
            // A failure in the visuals is logged as a warning instead of propagating out of the
            // RPC handler.
            try
            {
                Player owner = Players.ById(playerID);
                // Nothing is shown for unknown or dead owners, or for owners that GhostCloakEffect
                // hides on this client.
                if (owner == null || owner.data == null || owner.data.dead || GhostCloakEffect.IsHiddenHere(owner))
                    return;
                Vector2 origin = owner.transform.position;
                Vector2 dir = new Vector2(ax, ay).normalized;
                // Received lengths are clamped to 0.5–30 before building the line.
                Vector2 end = origin + dir * Mathf.Clamp(length, 0.5f, 30f);
                List<Vector2> points = Whip(origin, end, 14);
                BooksLineFx line = BooksLineFx.Create("RR_BooksLash", 0.24f);
                // Two polylines share the same points: a wide ice-blue one and a narrow white core
                // drawn one sorting order above it.
                line.Polyline(points, 0.42f, Ice, 0.55f, 38);
                line.Polyline(points, 0.14f, Color.white, 1f, 39);
                // Adding 90° turns the tip slash across the lash line rather than along it.
                RazorFx.Slash(end, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + 90f, 1.6f, Ice);
                if (hit)
                    RazorFx.Flash(new Vector2(hx, hy), 1.6f, Color.white, 0.03f);
                Sfx.Play("books_lash", 0.85f, UnityEngine.Random.Range(0.95f, 1.08f));
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogWarning("Razor Lash FX failed: " + ex.Message);
            }
        }

        // Points from a to b with a gentle sideways wave that is pinned at both ends.
        private static List<Vector2> Whip(Vector2 a, Vector2 b, int segments)
        {
            var points = new List<Vector2>(segments + 1);
            Vector2 span = b - a;
            // The normal is perpendicular to the span; a near-zero span falls back to straight up.
            Vector2 normal = span.sqrMagnitude > 0.0001f ? new Vector2(-span.y, span.x).normalized : Vector2.up;
            // The amplitude is 6% of the length, clamped to 0.15–0.6; a length of 5 gives 0.3.
            float amplitude = Mathf.Clamp(span.magnitude * 0.06f, 0.15f, 0.6f);
            for (int i = 0; i <= segments; i++)
            {
                float t = (float)i / segments;
                // sin(3πt) makes one and a half waves, and the sin(πt) envelope is 0 at t = 0 and
                // t = 1, which pins both ends.
                float wave = Mathf.Sin(t * Mathf.PI * 3f) * amplitude * Mathf.Sin(t * Mathf.PI);
                points.Add(a + span * t + normal * wave);
            }
            return points;
        }
    }
}
