using System;
using System.Collections.Generic;
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RedRisingCards.Maps
{
    /// <summary>
    /// Jump pads on a custom map: step onto one and get thrown straight up. Jumps are held at zero during the
    /// climb and handed back when it ends; the jump count only ever goes back up.
    /// </summary>
    internal sealed class MapKitPads : MonoBehaviour
    {
        /// <summary>Horizontal slack past the pad's edges, and the smallest feet distance taken from a collider.</summary>
        private const float EdgeSlack = 0.3f;
        private const float FeetLow = 0.5f;
        /// <summary>How far above the feet height a character may be and still count as on the pad.</summary>
        private const float FeetBand = 0.6f;
        /// <summary>Upward speed above which a character is already rising and is not launched again.</summary>
        private const float RisingSpeed = 2f;
        /// <summary>Seconds before the same player can be launched again.</summary>
        private const float Cooldown = 0.35f;
        /// <summary>Seconds after a launch at which jumps are handed back whatever the speed.</summary>
        private const float RefillAfter = 1.2f;
        /// <summary>Landing squash: length of the wobble, seconds.</summary>
        private const float SquashTime = 0.45f;
        /// <summary>Landing squash: depth as a fraction of the cap's height.</summary>
        private const float SquashDepth = 0.42f;
        /// <summary>Z position of the drawn caps.</summary>
        private const float CapZ = -52f;
        /// <summary>Sorting order of the drawn caps.</summary>
        private const int CapOrder = 2;

        /// <summary>
        /// Private fields are included because the PlayerVelocity fields below are looked up by
        /// name through reflection.
        /// </summary>
        private const BindingFlags AnyInstance = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>One INFO line per session, not one per pad: the pad count is already in it.</summary>
        private static bool loggedActive;
        /// <summary>One WARNING, for the same reason.</summary>
        private static bool warnedVelocity;
        /// <summary>Shared by every pad that has no texture of its own: a white 4x4 that the pad's SpriteRenderer.color tints to PadColor.</summary>
        private static Sprite strip;

        private MapKitMap spec;
        private Map map;
        private Transform container;
        private string[] ids;
        private GameObject[] objs;
        private int frames;
        private bool built;
        private bool failed;
        private bool acquired;

        // ----------------------------------------------------------------------------------------------

        /// <summary>PlayerVelocity.velocity and the flags that stop it moving, looked up by reflection.</summary>
        private static readonly FieldInfo Velocity = typeof(PlayerVelocity).GetField("velocity", AnyInstance);
        /// <summary>
        /// GetField returns null when a field is missing. Movable then skips that check instead of
        /// blocking the launch.
        /// </summary>
        private static readonly FieldInfo Simulated = typeof(PlayerVelocity).GetField("simulated", AnyInstance);
        private static readonly FieldInfo Kinematic = typeof(PlayerVelocity).GetField("isKinematic", AnyInstance);

        private sealed class Pad
        {
            public MapKitPad Spec;
            public GameObject Obj;
            public Transform Cap;
            /// <summary>The drawn cap's height, which the rest position backs off by.</summary>
            public float CapH;
            public Vector3 CapScale = Vector3.one;
            /// <summary>Time it was landed on, for the landing squash; far in the past so no wobble runs at map start.</summary>
            public float SquashAt = -100f;
            /// <summary>remote players currently on this pad</summary>
            public readonly HashSet<int> Inside = new HashSet<int>();
        }

        /// <summary>pads found on the current map, in MapKitMap.Pads order</summary>
        private readonly System.Collections.Generic.List<Pad> pads = new System.Collections.Generic.List<Pad>();
        /// <summary>every sprite this instance created, destroyed with it</summary>
        private readonly System.Collections.Generic.List<Sprite> sprites = new System.Collections.Generic.List<Sprite>();
        /// <summary>last launch time per player, to debounce</summary>
        private readonly System.Collections.Generic.Dictionary<int, float> launchedAt =
            new System.Collections.Generic.Dictionary<int, float>();
        /// <summary>
        /// Characters climbing after a launch, with the time the climb began. Their jump count is held at
        /// zero while this lasts; when it ends they are put back to normal.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<CharacterData, float> rising =
            new System.Collections.Generic.Dictionary<CharacterData, float>();
        /// <summary>scratch for Refill, reused every FixedUpdate</summary>
        private readonly System.Collections.Generic.List<CharacterData> landed =
            new System.Collections.Generic.List<CharacterData>();

        // ----------------------------------------------------------------------------------------------

        /// <summary>Put a pad script on the map if the current custom map has pads.</summary>
        internal static void TryAttach(Map map)
        {
            // ids comes back through the out parameter. When there is no current custom map or no
            // pad data, spec is null and nothing is attached.
            string[] ids;
            MapKitMap spec = MapKit.FindPads(MapKitBridge.CurrentCustomMapId(out ids));
            if (spec == null) return;
            // Pads refer to objects by index, so the id list must be present. Its length must also
            // equal ObjectCount. An ObjectCount of 0 turns off the length check.
            if (ids == null || (spec.ObjectCount > 0 && ids.Length != spec.ObjectCount))
            {
                MapKit.Log?.LogWarning("[MAPS] '" + spec.Name + "': map has " + (ids != null ? ids.Length : 0) +
                                       " objects, the jump pads expect " + spec.ObjectCount + "; pads off");
                return;
            }
            // The pad host is moved into the map's own scene so that it is unloaded together with
            // the map.
            GameObject o = new GameObject("lel-mappads-" + spec.Key);
            Scene s = map.gameObject.scene;
            if (s.IsValid() && s.isLoaded) SceneManager.MoveGameObjectToScene(o, s);
            o.AddComponent<MapKitPads>().Init(spec, ids, map);
        }

        /// <summary>Called by TryAttach right after AddComponent, before the first Update.</summary>
        internal void Init(MapKitMap s, string[] objectIds, Map owner)
        {
            spec = s;
            ids = objectIds;
            objs = new GameObject[objectIds.Length];
            map = owner;
            container = owner != null ? owner.transform : null;
        }

        // ----------------------------------------------------------------------------------------------

        /// <summary>
        /// Builds the caps three frames after attaching, so the map's objects are in the hierarchy; after that
        /// watches remote players on the pads.
        /// </summary>
        private void Update()
        {
            if (failed || spec == null) return;
            // The map can be destroyed while this host stays alive. When that happens, this host
            // removes itself, and OnDestroy gives back any held jumps.
            if (map == null) { Destroy(gameObject); return; }   // don't outlive the map
            try
            {
                // The map objects are searched for on the third Update after attaching. Before
                // that, pads are neither drawn nor launched.
                if (!built) { if (++frames >= 3) Build(); }
                else WatchRemote();
            }
            catch (Exception e) { Fail("update", e); }
        }

        /// <summary>Draw the pad where the object is NOW: after every mover, before the camera.</summary>
        private void LateUpdate()
        {
            if (!built || failed) return;
            // This runs every frame so that caps follow moving pieces, for example platforms that
            // move along keyframes.
            try { foreach (Pad p in pads) Place(p); }
            catch (Exception e) { Fail("draw", e); }
        }

        /// <summary>Hand back jumps and launch on the physics step.</summary>
        private void FixedUpdate()
        {
            if (!built || failed || map == null) return;
            try
            {
                // Refill runs even when the map is not live, so jumps are still handed back after
                // the round moves on. Launching only happens while the map is live.
                Refill();
                if (Live()) LaunchLocal();
            }
            catch (Exception e) { Fail("launch", e); }
        }

        private void OnDestroy()
        {
            // This gives jumps back to anyone still climbing. Without it, a character whose map
            // goes away in mid-climb would keep zero jumps.
            RestoreJumps();
            foreach (Sprite s in sprites) if (s != null) Destroy(s);
            sprites.Clear();
            // Release is called only after Build has done the matching Acquire, so the texture
            // reference counts stay paired.
            if (acquired && spec != null) MapKitTextures.Release(spec.Key);
            acquired = false;
        }

        private void Fail(string what, Exception e)
        {
            // failed is set first. After this, Update, LateUpdate and FixedUpdate all stop for
            // good, and no retry is made.
            failed = true;
            RestoreJumps();
            MapKit.Log?.LogWarning("[MAPS] jump pads on '" + (spec?.Name) + "' stopped (" + what + "): " + e);
            foreach (Pad p in pads) if (p.Cap != null) p.Cap.gameObject.SetActive(false);
        }

        // ------------------------------------------------------------------------ detection

        /// <summary>True only while THIS map is the round's current map.</summary>
        private bool Live()
        {
            MapManager m = MapManager.instance;
            return map != null && map.hasEntered && m != null && m.currentMap != null && m.currentMap.Map == map;
        }

        /// <summary>Create every cap; pads whose object is not found are skipped with a warning.</summary>
        private void Build()
        {
            // This is set before any work is done. If Build throws, Fail catches it and the build
            // is not attempted again every frame.
            built = true;
            MapKitTextures.Acquire(spec.Key);
            acquired = true;
            MapKitBridge.FindInstances(container, ids, objs);
            foreach (MapKitPad mp in spec.Pads)
            {
                // The piece index has to be valid for both the found objects and the piece table.
                // An id that was not found in the hierarchy leaves a null slot.
                if (mp == null || mp.Piece < 0 || mp.Piece >= objs.Length || mp.Piece >= spec.Pieces.Length ||
                    objs[mp.Piece] == null)
                {
                    MapKit.Log?.LogWarning("[MAPS] '" + spec.Name + "': jump pad " + (mp != null ? mp.Piece : -1) +
                                           " not found; skipped");
                    continue;
                }
                Pad p = new Pad { Spec = mp, Obj = objs[mp.Piece] };
                MakeCap(p);
                pads.Add(p);
            }
            // The flag is static, so only the first map in the session with pads logs this line.
            // The figures shown are those of the first pad only.
            if (pads.Count > 0 && !loggedActive)
            {
                loggedActive = true;
                MapKitPad first = pads[0].Spec;
                MapKit.Log?.LogInfo("[MAPS] jump pads active on '" + spec.Name + "' (" + pads.Count + " pads, rise " +
                                    first.Rise.ToString("0.#") + ", launch " + first.Speed.ToString("0") + " u/s, " +
                                    MapKit.ModName + ")");
            }
            if (Velocity == null && !warnedVelocity)
            {
                warnedVelocity = true;
                MapKit.Log?.LogWarning("[MAPS] jump pads can't launch: PlayerVelocity.velocity not found (pads only shown)");
            }
        }

        /// <summary>Create one pad's cap: its own texture or the tinted strip.</summary>
        private void MakeCap(Pad pad)
        {
            MapKitPiece piece = spec.Pieces[pad.Spec.Piece];
            float w = Mathf.Max(0.1f, piece.W);
            GameObject o = new GameObject("lel-pad-" + pad.Spec.Piece);
            // Tagged NoMask so the cap is not masked.
            try { o.tag = "NoMask"; } catch { }
            o.transform.SetParent(transform, false);
            SpriteRenderer sr = o.AddComponent<SpriteRenderer>();
            Texture2D tex = string.IsNullOrEmpty(pad.Spec.File)
                ? null : MapKitTextures.Get(spec.Key, pad.Spec.File);
            if (tex != null)
            {
                // The texture is scaled to the piece's width. For example, a 256 px wide texture
                // on a 2.4-wide piece gives about 106.7 px per unit. A 64 px height then comes out
                // to 0.6 units tall.
                float ppu = tex.width / w;
                Sprite s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0f), ppu);
                s.name = tex.name;
                sprites.Add(s);
                sr.sprite = s;
                sr.color = Color.white;
                float nat = tex.height / ppu;
                // A CapH above 0.01 overrides the texture's own height, but never exceeds the
                // piece's height. CapScale stretches y so the sprite matches that height.
                pad.CapH = pad.Spec.CapH > 0.01f ? Mathf.Min(pad.Spec.CapH, piece.H) : nat;
                pad.CapScale = new Vector3(1f, pad.CapH / Mathf.Max(0.01f, nat), 1f);
            }
            else
            {
                sr.sprite = Strip();
                sr.color = spec.PadColor;
                // The strip is 1x1 unit, because it is 4 px drawn at 4 px per unit. Its scale is
                // therefore the cap's size in units, and the cap is at most 0.16 tall.
                pad.CapH = Mathf.Min(0.16f, piece.H);
                pad.CapScale = new Vector3(w, pad.CapH, 1f);
            }
            sr.sortingLayerID = SortingLayer.NameToID("MapParticle");
            sr.sortingOrder = CapOrder;
            sr.maskInteraction = SpriteMaskInteraction.None;
            pad.Cap = o.transform;
            Place(pad);
        }

        // ------------------------------------------------------------------------------- drawing

        /// <summary>Sit the cap on the object's top edge right now, squashed while the landing wobble runs.</summary>
        private void Place(Pad pad)
        {
            if (pad.Cap == null) return;
            GameObject piece = pad.Obj;
            bool active = piece != null && piece.activeInHierarchy;
            if (pad.Cap.gameObject.activeSelf != active) pad.Cap.gameObject.SetActive(active);
            if (!active) return;
            Vector3 p = piece.transform.position;
            Vector3 ls = piece.transform.lossyScale;
            // The object's height is read from its world scale on y. For example, y -5.7 with a
            // scale of 0.6 gives a top of -5.4.
            float top = p.y + Mathf.Abs(ls.y) * 0.5f;
            // The sprite pivot is at the bottom centre, so the cap sits CapH below the top edge,
            // inside the object.
            pad.Cap.position = new Vector3(p.x, top - pad.CapH, CapZ);
            pad.Cap.rotation = Quaternion.identity;
            // age runs from 0 to 1 while the wobble plays. A SquashAt of -100 gives a large age,
            // so the cap stays at rest.
            float age = (Time.time - pad.SquashAt) / SquashTime;
            // This is a decaying oscillation. At age 0 the height is 1 - 0.42 = 0.58 of full, and
            // by age 1 it has almost settled.
            float squash = age >= 0f && age < 1f
                ? 1f - SquashDepth * Mathf.Exp(-5f * age) * Mathf.Cos(9.424778f * age)
                : 1f;
            pad.Cap.localScale = new Vector3(pad.CapScale.x, pad.CapScale.y * squash, 1f);
        }

        // ------------------------------------------------------------------------------- launching

        /// <summary>True when the character is controlled by this client (or has no view).</summary>
        private static bool IsLocal(CharacterData d)
        {
            return d != null && (d.view == null || d.view.IsMine);
        }

        /// <summary>The distance from the character's centre down to its feet.</summary>
        private static float Radius(CharacterData d)
        {
            // When an enabled collider is present, its half height is used, with EdgeSlack as the
            // lowest value.
            if (d.mainCol != null && d.mainCol.enabled) return Mathf.Max(EdgeSlack, d.mainCol.bounds.extents.y);
            return 0.636f * Mathf.Abs(d.transform.lossyScale.y);
        }

        /// <summary>True when the character is on this pad: inside the footprint and on top of it, not under its side or in mid-air.</summary>
        private static bool OnTop(Pad pad, Vector3 c, float r)
        {
            GameObject obj = pad.Obj;
            if (obj == null || !obj.activeInHierarchy) return false;
            Vector3 p = obj.transform.position;
            Vector3 ls = obj.transform.lossyScale;
            if (Mathf.Abs(c.x - p.x) > Mathf.Abs(ls.x) * 0.5f + EdgeSlack) return false;
            float above = c.y - (p.y + Mathf.Abs(ls.y) * 0.5f);
            // The distance above the top must be at least half of r and at most r + FeetBand. For
            // example, with r 0.5 the band runs from 0.25 to 1.1 above the top.
            return above >= r * 0.5f && above <= r + FeetBand;
        }

        /// <summary>True if this PlayerVelocity is simulated and not kinematic.</summary>
        private static bool Movable(PlayerVelocity pv)
        {
            try
            {
                // Flags that cannot be read, or a throw while reading them, count as movable.
                if (Simulated != null && !(bool)Simulated.GetValue(pv)) return false;
                if (Kinematic != null && (bool)Kinematic.GetValue(pv)) return false;
            }
            catch (Exception) { }
            return true;
        }

        /// <summary>
        /// Launch every local grounded character standing on a pad. The pad's speed is written straight to
        /// PlayerVelocity.velocity.
        /// </summary>
        private void LaunchLocal()
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null || Velocity == null || pads.Count == 0) return;
            float now = Time.time;
            foreach (Player player in pm.players)
            {
                if (player == null) continue;
                CharacterData data = player.data;
                if (data == null || data.dead || !data.isPlaying || !data.isGrounded || data.playerVel == null) continue;
                if (!IsLocal(data)) continue;   // remote players are moved by their owner
                float t;
                // The cooldown is kept per playerID, so the same player cannot be launched again
                // for 0.35 s.
                if (launchedAt.TryGetValue(player.playerID, out t) && now - t < Cooldown) continue;
                Vector3 c = player.transform.position;
                float r = Radius(data);
                foreach (Pad pad in pads)
                {
                    if (!OnTop(pad, c, r)) continue;
                    // Each player is matched to at most one pad per step. Every path out of this
                    // loop is a break.
                    if (!Movable(data.playerVel)) break;
                    Vector2 v = (Vector2)Velocity.GetValue(data.playerVel);
                    if (v.y > RisingSpeed) break;     // already rising: no launch
                    Velocity.SetValue(data.playerVel, new Vector2(v.x, pad.Spec.Speed));
                    // These fields are reset so the character counts as freshly airborne and does
                    // not stay grounded or stuck to a wall.
                    data.sinceJump = 0f;
                    data.sinceGrounded = 0f;
                    data.isGrounded = false;
                    data.isWallGrab = false;
                    // Hold the jumps at 0 for the whole climb; Refill puts them back at the end.
                    data.currentJumps = 0;
                    // The climb's start time is stored per character; Refill compares it with
                    // RefillAfter.
                    rising[data] = now;
                    launchedAt[player.playerID] = now;
                    pad.SquashAt = Time.time;     // landed on this pad: let it rebound
                    break;
                }
            }
        }

        /// <summary>
        /// Hand jumps back once a launched character stops rising, dies, or RefillAfter has passed; until then
        /// they stay at zero.
        /// </summary>
        private void Refill()
        {
            if (rising.Count == 0) return;
            float now = Time.time;
            landed.Clear();
            foreach (KeyValuePair<CharacterData, float> kv in rising)
            {
                CharacterData d = kv.Key;
                // Entries with no data or no velocity are dropped without any jumps being given
                // back.
                if (d == null || d.playerVel == null) { landed.Add(d); continue; }
                Vector2 v = Velocity != null ? (Vector2)Velocity.GetValue(d.playerVel) : Vector2.zero;
                // With no velocity field, v is zero, so jumps come back on the first step after
                // launch. Max ensures the count is never lowered.
                if (d.dead || v.y <= 0f || now - kv.Value > RefillAfter) { d.currentJumps = Mathf.Max(d.currentJumps, d.jumps); landed.Add(d); }
                else d.currentJumps = 0;     // hold it down for the whole climb, in case something refunds a jump mid-flight
            }
            // Entries are removed after the loop, because the dictionary cannot be changed while
            // it is being enumerated.
            foreach (CharacterData d in landed) rising.Remove(d);
            landed.Clear();
        }

        /// <summary>Give back the jumps of every character still climbing.</summary>
        private void RestoreJumps()
        {
            foreach (KeyValuePair<CharacterData, float> kv in rising)
            {
                if (kv.Key != null) kv.Key.currentJumps = Mathf.Max(kv.Key.currentJumps, kv.Key.jumps);
            }
            rising.Clear();
        }

        // --------------------------------------------------------------------------- remote players

        /// <summary>Track remote players on the pads to start the landing squash when one arrives.</summary>
        private void WatchRemote()
        {
            if (!Live()) return;
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return;
            foreach (Pad pad in pads)
            {
                foreach (Player player in pm.players)
                {
                    // Local players squash the pad in LaunchLocal, so only remote players are
                    // tracked here.
                    if (player == null || player.data == null || IsLocal(player.data)) continue;
                    bool on = !player.data.dead && OnTop(pad, player.transform.position, Radius(player.data));
                    if (!on) pad.Inside.Remove(player.playerID);
                    else if (pad.Inside.Add(player.playerID)) pad.SquashAt = Time.time;   // landed: rebound
                }
            }
        }

        // -------------------------------------------------------------------------------- helpers

        /// <summary>A white 4x4 sprite, created once and shared by every cap without a texture.</summary>
        private static Sprite Strip()
        {
            if (strip != null) return strip;
            Texture2D t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp;
            t.name = "lel-pad-strip";
            Color32[] px = new Color32[16];
            for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 255, 255, 255);
            t.SetPixels32(px);
            // Setting the second argument to true frees the CPU copy of the pixels; they are never
            // read back.
            t.Apply(false, true);
            // The bottom-centre pivot matches textured caps, so Place treats both kinds of cap the
            // same way.
            strip = Sprite.Create(t, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0f), 4f);
            strip.name = "lel-pad-strip";
            return strip;
        }
    }
}
