/*
 * Gives a player an aim-line preview and homing bullets. It subscribes to the current gun's
 * projectile-spawn event, and each spawned bullet gets a ParasiteHoming component, tuned by
 * Parasite settings or, while Gilded Seeker is armed, by Seeker settings. Each LateUpdate decides
 * whether the local player should see the line, steps a simulated bullet through gravity, drag,
 * bounces, drilling and razor cuts, and records spaced points in three parallel lists. Draw then
 * moves pooled dot sprites onto those points. The terrain mask is read from a fired bullet's trail
 * into a static field shared by all instances, with fallbacks used until then.
 */
using System.Collections.Generic;
using UnboundLib;
using UnityEngine;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// Parasite: shooting shows a dotted aim line, and every bullet the gun spawns gets a homing
    /// component that can steer it toward visible enemy players.
    /// </summary>
    public class ParasiteEffect : StackingEffect
    {
        /// <summary>
        /// Values of the aim line mode setting; AlwaysShow matches ModeAlways ignoring case, and
        /// any other value gives the while-shooting behaviour.
        /// </summary>
        internal const string ModeWhileShooting = "WhileShooting";
        internal const string ModeAlways = "Always";

        /// <summary>
        /// Seconds the line lingers after the local player's last shot.
        /// </summary>
        private const float ShowAfterShot = 0.6f;
        /// <summary>
        /// After the line leaves terrain, a leftover drill budget under 2 metres is zeroed, so the
        /// next wall hit bounces or ends the line instead of drilling again.
        /// </summary>
        private const float MinDrillToContinue = 2f;
        /// <summary>
        /// Caps both the recorded path points and the dot pool; Simulate stops as soon as the path
        /// reaches it.
        /// </summary>
        private const int MaxDots = 110;
        /// <summary>
        /// World distance between consecutive dots along the simulated path.
        /// </summary>
        private const float DotSpacing = 0.42f;
        /// <summary>
        /// Fixed 120 Hz simulation step; with the 1200-step cap in Simulate the preview covers at
        /// most 10 simulated seconds.
        /// </summary>
        private const float SimStep = 1f / 120f;
        /// <summary>
        /// The preview follows at most this many bounces, even when the gun reflects more often.
        /// </summary>
        private const int MaxBounces = 3;
        /// <summary>
        /// Base launch speed, gravity and upward lift, each scaled by the gun's projectileSpeed or
        /// gravity to approximate the real bullet.
        /// </summary>
        private const float BaseBulletSpeed = 50f;
        private const float BaseBulletGravity = 100f;
        private const float BaseBulletLift = 5f;
        private static readonly Color LineColor = new Color(0.55f, 1f, 0.38f, 1f);
        private static readonly Color SeekerLineColor = new Color(1f, 0.84f, 0.30f, 1f);
        /// <summary>
        /// Static NonAlloc buffer of 12 raycast results, shared by every instance; hits beyond 12
        /// in one cast are not seen.
        /// </summary>
        private static readonly RaycastHit2D[] Hits = new RaycastHit2D[12];
        /// <summary>
        /// Colliders the javelin preview has cut through in the current simulation; cleared at the
        /// start of each Simulate and skipped by CastTerrain.
        /// </summary>
        private static readonly HashSet<Collider2D> CutThrough = new HashSet<Collider2D>();
        private static readonly Collider2D[] Overlaps = new Collider2D[8];

        private Gun gun;
        /// <summary>
        /// Kept as one delegate instance so UnbindGun removes exactly the handler BindGun added.
        /// </summary>
        private System.Action<GameObject> shotHandler;
        private readonly List<SpriteRenderer> dots = new List<SpriteRenderer>();
        /// <summary>
        /// Parent of the dot sprites; it is created without a parent, so OnDestroy must destroy it
        /// explicitly.
        /// </summary>
        private Transform dotRoot;
        /// <summary>
        /// path, pathBounce and pathInside are parallel: index i of each describes the same dot.
        /// </summary>
        private readonly List<Vector2> path = new List<Vector2>(256);
        private readonly List<bool> pathBounce = new List<bool>(256);
        private readonly List<bool> pathInside = new List<bool>(256);
        /// <summary>
        /// Limits exception logging to the first failure of this instance.
        /// </summary>
        private bool loggedError;
        /// <summary>
        /// Static and shared by all instances; -1 means no bullet mask has been captured yet.
        /// </summary>
        private static int bulletMask = -1;
        /// <summary>
        /// Starts far in the past so the while-shooting window is closed before any shot.
        /// </summary>
        private float lastOwnShot = -99f;
        /// <summary>
        /// Cache key for DrillBudget: the spawn array reference and its length when the budget was
        /// last summed.
        /// </summary>
        private ObjectsToSpawn[] drillSource;
        private int drillSourceLength = -1;
        private float drillBudget;

        /// <summary>
        /// Each extra copy adds 60%, so two extra copies give base times 2.2, capped at 200 degrees
        /// per second to match ParasiteHoming.MaxTurnRate.
        /// </summary>
        internal float TurnRate => Mathf.Min(ParasiteHoming.MaxTurnRate, Plugin.ParasiteTurnRate.Value * (1f + 0.6f * Extra(4)));
        /// <summary>
        /// Adds 10 degrees per extra copy, capped at MaxHalfCone; a configured 20 with two extra
        /// copies gives 40, capped to 36.
        /// </summary>
        internal float Cone => Mathf.Min(ParasiteHoming.MaxHalfCone, Plugin.ParasiteCone.Value + 10f * Extra(4));
        internal float Range => Plugin.ParasiteRange.Value;
        /// <summary>
        /// Grows 25% per extra copy: a configured 10 with two extra copies gives 15.
        /// </summary>
        private float LineLength => Plugin.ParasiteLineLength.Value * (1f + 0.25f * Extra(4));

        protected override void Awake()
        {
            base.Awake();
            // Created once here so BindGun and UnbindGun always use the same delegate.
            shotHandler = OnShot;
        }
        private void Start() => BindGun();
        /// <summary>
        /// Only hides the dots; the pool and root stay for reuse.
        /// </summary>
        private void OnDisable() => HideDots(0);
        private void OnDestroy()
        {
            UnbindGun();
            if (dotRoot != null) Destroy(dotRoot.gameObject);
        }

        private void Update()
        {
            // Rebinds whenever the weapon handler's gun reference differs from the bound one.
            if (data != null && data.weaponHandler != null && data.weaponHandler.gun != gun)
                BindGun();
        }

        private void BindGun()
        {
            // Unbinding first keeps the handler from being subscribed twice or left on an old gun.
            UnbindGun();
            gun = data != null && data.weaponHandler != null ? data.weaponHandler.gun : null;
            if (gun != null) gun.ShootPojectileAction += shotHandler;
        }

        private void UnbindGun()
        {
            if (gun != null) gun.ShootPojectileAction -= shotHandler;
            gun = null;
        }

        private void OnShot(GameObject bullet)
        {
            if (bullet == null) return;
            // Only the local player's shots open the ShowAfterShot window checked in ShouldDraw.
            if (Util.Players.IsLocal(data)) lastOwnShot = Time.time;

            // Remember the bullet's own terrain mask so the aim line can use it.
            if (bulletMask == -1 && gun != null && !gun.ignoreWalls)
            {
                // Capture happens once per game session across all instances, and only from a gun
                // that does not ignore walls.
                var trail = bullet.GetComponent<RayCastTrail>();
                if (trail != null) bulletMask = (int)trail.mask;
            }

            // Every spawned bullet gets homing; an armed Gilded Seeker supplies its own tuning.
            if (player == null) return;
            // Reusing an existing component keeps repeated spawn events from stacking several
            // homing components on one bullet.
            ParasiteHoming homing = bullet.GetComponent<ParasiteHoming>();
            if (homing == null) homing = bullet.AddComponent<ParasiteHoming>();
            // The seeker flag passed last gives Setup wider caps than the Parasite limits.
            if (GildedSeekerEffect.SeekerArmed(player))
            {
                homing.Setup(player,
                    Plugin.SeekerTurnRate.Value,
                    Plugin.SeekerCone.Value,
                    Plugin.SeekerRange.Value,
                    Plugin.SeekerSteerTime.Value,
                    true);
                GildedSeekerEffect.MarkSeeker(bullet);
            }
            else
            {
                // Steer time falls back to ParasiteHoming.MaxSteerTime here.
                homing.Setup(player, TurnRate, Cone, Range);
            }
        }

        private void LateUpdate()
        {
            // Any exception hides the line and is logged once, so a persistent failure does not
            // log every frame.
            try
            {
                bool javelin;
                if (!ShouldDraw(out javelin))
                {
                    HideDots(0);
                    return;
                }
                Simulate(javelin);
                Draw();
            }
            catch (System.Exception e)
            {
                HideDots(0);
                if (!loggedError)
                {
                    loggedError = true;
                    Plugin.Log?.LogWarning("Parasite aim line: " + e);
                }
            }
        }

        /// <summary>
        /// WhileShooting shows the line while the trigger is held or shortly after a shot; Always
        /// shows it constantly. Hidden (ghost) players never get a line.
        /// </summary>
        private bool ShouldDraw(out bool javelin)
        {
            javelin = false;
            // Each of these checks hides the line; only the local, living, playing player with an
            // active, visible gun and a shoot position gets one.
            if (gun == null || data == null || player == null) return false;
            if (!Util.Players.IsLocal(data) || data.dead || !data.isPlaying) return false;
            if (!gun.gameObject.activeInHierarchy || GhostCloakEffect.IsHiddenHere(player)) return false;
            if (gun.shootPosition == null) return false;

            // A RazorEffect overrides the mode setting: the line shows only while it reports
            // AimingThrow, and then uses javelin physics.
            var razor = GetComponent<RazorEffect>();
            if (razor != null)
            {
                if (!razor.AimingThrow) return false;
                javelin = true;
                return true;
            }

            if (AlwaysShow) return true;
            // Shown while the trigger is held or for up to ShowAfterShot seconds after the local
            // player's last shot.
            return (data.input != null && data.input.shootIsPressed)
                || Time.time - lastOwnShot <= ShowAfterShot;
        }

        private static bool AlwaysShow =>
            Plugin.ParasiteAimLineMode != null &&
            string.Equals(Plugin.ParasiteAimLineMode.Value, ModeAlways,
                System.StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Cached sum of every child RayHitDrill metre; recomputed only when the spawn list changes.
        /// </summary>
        private float DrillBudget()
        {
            // Two spawn entries each carrying a 3 m RayHitDrill give a 6 m budget; negative metres
            // count as 0, and inactive children are included.
            var drills = gun.objectsToSpawn;
            int len = drills != null ? drills.Length : 0;
            if (drills == drillSource && len == drillSourceLength) return drillBudget;
            drillSource = drills;
            drillSourceLength = len;
            drillBudget = 0f;
            if (drills == null) return 0f;
            for (int i = 0; i < len; i++)
            {
                var spawn = drills[i];
                if (spawn == null || spawn.AddToProjectile == null) continue;
                var rays = spawn.AddToProjectile.GetComponentsInChildren<RayHitDrill>(true);
                for (int j = 0; j < rays.Length; j++)
                    if (rays[j] != null) drillBudget += Mathf.Max(0f, rays[j].metersOfDrilling);
            }
            return drillBudget;
        }

        private void Simulate(bool javelin)
        {
            path.Clear();
            pathBounce.Clear();
            pathInside.Clear();
            // A zero-length forward leaves the path empty, so Draw hides every dot.
            Vector2 dir = gun.shootPosition.forward;
            if (dir.sqrMagnitude < 0.0001f) return;
            dir.Normalize();

            // Starts at the player's position while the gun has a holder, else at the gun's own
            // position.
            Vector2 pos = gun.holdable != null && gun.holdable.holder != null
                ? (Vector2)player.transform.position
                : (Vector2)gun.transform.position;


            float speed = BaseBulletSpeed * gun.projectileSpeed;
            float gravity = BaseBulletGravity * gun.gravity;
            if (javelin) { speed *= RazorEffect.JavelinSpeed; gravity *= RazorEffect.JavelinGravity; }
            float lift = BaseBulletLift * gun.gravity;
            if (javelin) lift *= RazorEffect.JavelinGravity;
            // With projectileSpeed 1, gravity 1 and aim straight right, the start velocity is (50,
            // 5).
            Vector2 vel = dir * speed + Vector2.up * lift;
            float air = Mathf.Clamp(gun.drag, 0f, 45f);

            // A gun reflecting 5 times previews 3 bounces; a speed multiplier of zero or less
            // counts as 1.
            int bounces = Mathf.Min(Mathf.Max(0, gun.reflects), MaxBounces);
            float bounceMul = gun.speedMOnBounce > 0f ? gun.speedMOnBounce : 1f;
            float maxDist = LineLength;
            // Dots and markers begin this far along the path, outside the player's own radius.
            float skip = Util.Players.Radius(player) + 0.35f;
            float travelled = 0f;
            float nextDot = skip;
            int mask = bulletMask;

            // Fallback while no bullet mask is cached: the player's collision mask, else the default layers.
            if (mask == -1)
            {
                var wall = GetComponent<PlayerCollision>();
                mask = wall != null ? (int)wall.mask : Physics2D.DefaultRaycastLayers;
            }
            // A wall-ignoring gun never hits terrain in the preview, so its drill budget is zero.
            float drill = gun.ignoreWalls ? 0f : DrillBudget();
            bool inside = false;
            float insideDist = 0f;
            int cuts = javelin && Plugin.RazorCutPlatforms.Value ? RazorEffect.MaxJavelinCuts : 0;
            CutThrough.Clear();
            // Stops on the step cap, when the line length is reached, or when the dot cap is full.
            for (int step = 0; step < 1200 && travelled < maxDist && path.Count < MaxDots; step++)
            {
                vel += Vector2.down * gravity * SimStep;
                // Drag applies only above speed 2; with drag 12 each step removes 12/120 = 10% of
                // the velocity.
                if (vel.magnitude > 2f) vel -= vel * Mathf.Clamp01(air * SimStep);
                Vector2 move = vel * SimStep;
                float mag = move.magnitude;
                if (mag < 0.00001f) break;

                // Continue the line straight through terrain while drilling; only check whether
                // the point has left the terrain.
                if (inside)
                {
                    // Dots laid while drilling are flagged inside, so Draw makes them smaller and
                    // fainter.
                    AddDots(ref nextDot, travelled, pos, pos + move, false, true);
                    pos += move;
                    travelled += mag;
                    insideDist += mag;
                    // The line ends where the drill budget runs out, with an inside marker.
                    if (insideDist >= drill)
                    {
                        AddMarker(pos, travelled, skip, true);
                        return;
                    }
                    if (!InsideTerrain(pos, mask))
                    {
                        inside = false;
                        // Leaving terrain spends the distance drilled: a 5 m budget after 2.5 m
                        // keeps 2.5 m, after 3.5 m only 1.5 m, which is zeroed.
                        drill -= insideDist;
                        if (drill < MinDrillToContinue) drill = 0f;
                    }
                    continue;
                }

                RaycastHit2D hit;
                if (!gun.ignoreWalls && CastTerrain(pos, move / mag, mag, mask, out hit))
                {
                    // Travel stops at the hit point; the rest of this step's move is dropped.
                    AddDots(ref nextDot, travelled, pos, hit.point, false, false);
                    travelled += hit.distance;
                    pos = hit.point;

                    // Razor platform cutting: a thin platform is cut through and the preview
                    // continues past it instead of bouncing.
                    if (cuts > 0
                        && RedRisingCards.Terrain.CarveUtil.IsThin(hit.collider))
                    {
                        // A cut collider is added to CutThrough so later casts pass through it,
                        // and the line continues from the hit point at the same velocity.
                        cuts--;
                        CutThrough.Add(hit.collider);
                        continue;
                    }

                    // With drill budget left, a wall is entered instead of bounced, and no marker
                    // is placed.
                    if (drill > 0f)
                    {
                        inside = true;
                        insideDist = 0f;
                        continue;
                    }

                    AddMarker(pos, travelled, skip, false);
                    // Post-decrement: with 2 bounces the first two hits reflect and the third ends
                    // the line after its marker.
                    if (bounces-- <= 0) break;
                    vel = Vector2.Reflect(vel, hit.normal) * bounceMul;
                    // The small nudge along the normal keeps the next cast from starting on the
                    // surface just hit.
                    pos += hit.normal * 0.05f;
                }
                else
                {
                    AddDots(ref nextDot, travelled, pos, pos + move, false, false);
                    pos += move;
                    travelled += mag;
                }
            }
        }

        /// <summary>
        /// Markers are always flagged as bounces, which Draw renders large and bright; the inside
        /// flag marks a drill end.
        /// </summary>
        private void AddMarker(Vector2 p, float travelled, float skip, bool inside)
        {
            if (travelled < skip || path.Count >= MaxDots) return;
            path.Add(p);
            pathBounce.Add(true);
            pathInside.Add(inside);
        }

        /// <summary>
        /// nextDot carries across segments: start 1.2, length 0.5 and nextDot 1.35 give t = 0.3 and
        /// one dot, then nextDot 1.77 passes 1.7 and stops.
        /// </summary>
        private void AddDots(ref float nextDot, float start, Vector2 a, Vector2 b, bool bounce, bool inside)
        {
            float len = Vector2.Distance(a, b);
            while (nextDot <= start + len && path.Count < MaxDots)
            {
                float t = len > 0.00001f ? (nextDot - start) / len : 0f;
                path.Add(Vector2.Lerp(a, b, t));
                pathBounce.Add(bounce);
                pathInside.Add(inside);
                nextDot += DotSpacing;
            }
        }

        /// <summary>
        /// Triggers, the owner's own hierarchy, players and projectiles are ignored; any other
        /// overlap counts as terrain, with at most 8 overlaps read.
        /// </summary>
        private bool InsideTerrain(Vector2 point, int mask)
        {
            int count = Physics2D.OverlapPointNonAlloc(point, Overlaps, mask);
            for (int i = 0; i < count; i++)
            {
                var c = Overlaps[i];
                if (c == null || c.isTrigger || c.transform.root == transform.root
                    || c.GetComponentInParent<Player>() != null
                    || c.GetComponentInParent<ProjectileHit>() != null) continue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the nearest qualifying hit; zero-distance hits are skipped, so a cast starting
        /// inside a collider does not stop at its origin.
        /// </summary>
        private bool CastTerrain(Vector2 origin, Vector2 dir, float dist, int mask, out RaycastHit2D best)
        {
            best = default;
            bool found = false;
            int count = Physics2D.RaycastNonAlloc(origin, dir, Hits, dist, mask);
            for (int i = 0; i < count; i++)
            {
                var hitData = Hits[i];
                var c = hitData.collider;
                if (c == null || c.isTrigger || hitData.distance <= 0f) continue;
                if (CutThrough.Count > 0 && CutThrough.Contains(c)) continue;
                if (c.transform.root == transform.root) continue;
                if (c.GetComponentInParent<Player>() != null || c.GetComponentInParent<ProjectileHit>() != null) continue;
                if (!found || hitData.distance < best.distance) { best = hitData; found = true; }
            }
            return found;
        }

        private void Draw()
        {
            EnsureDots(path.Count);
            // Phase cycling 2.2 times per second; consecutive non-marker dots slide toward the
            // next point to animate flow.
            float flow = Mathf.Repeat(Time.time * 2.2f, 1f);
            bool seekerArmed = GildedSeekerEffect.SeekerArmed(player);
            for (int i = 0; i < path.Count; i++)
            {
                var dot = dots[i];
                // A destroyed dot tears down the whole pool; EnsureDots rebuilds it on the next
                // frame.
                if (dot == null)
                {
                    if (dotRoot != null) Destroy(dotRoot.gameObject);
                    dotRoot = null;
                    dots.Clear();
                    return;
                }
                if (!dot.enabled) dot.enabled = true;
                Vector2 pos = path[i];
                if (i + 1 < path.Count && !pathBounce[i] && !pathBounce[i + 1])
                    pos = Vector2.Lerp(path[i], path[i + 1], flow);
                dot.transform.position = new Vector3(pos.x, pos.y, 0f);

                // Fade runs from 1 at the first dot down toward 0 at the end; the last dot is
                // sized like a marker.
                float fade = 1f - (float)i / Mathf.Max(1, path.Count);
                bool bounce = pathBounce[i] || i == path.Count - 1;
                bool inside = i < pathInside.Count && pathInside[i];
                // The first plain dot gets scale 0.15 and alpha 0.85, markers 0.26 and 0.95;
                // inside dots shrink by 20% and keep 35% of their alpha.
                float s = bounce ? 0.26f : Mathf.Lerp(0.1f, 0.15f, fade);
                if (inside) s *= 0.8f;
                dot.transform.localScale = new Vector3(s, s, 1f);
                Color c = seekerArmed ? SeekerLineColor : LineColor;
                c.a = bounce ? 0.95f : 0.25f + 0.6f * fade;
                if (inside) c.a *= 0.35f;
                dot.color = c;
            }
            // Disables pooled dots beyond the current path.
            HideDots(path.Count);
        }

        private void EnsureDots(int count)
        {
            // Rebuilds when the root is gone or the last pooled dot was destroyed.
            if (dotRoot == null || (dots.Count > 0 && dots[dots.Count - 1] == null))
            {
                if (dotRoot != null) Destroy(dotRoot.gameObject);
                dots.Clear();
                dotRoot = new GameObject("RR_ParasiteLine").transform;
            }
            // The pool only grows; unused dots are hidden, not destroyed.
            while (dots.Count < count)
            {
                var dot = Util.Visuals.MakeWorldSprite("RR_Dot", null,
                    Util.Visuals.DotSprite, LineColor, gameObject.layer, 30);
                dot.transform.SetParent(dotRoot, true);
                // Created disabled so only dots Draw actually places become visible.
                dot.enabled = false;
                dots.Add(dot);
            }
        }

        private void HideDots(int from)
        {
            for (int i = from; i < dots.Count; i++)
                if (dots[i] != null && dots[i].enabled) dots[i].enabled = false;
        }
    }
}
