using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace RedRisingCards.Effects
{
    /// <summary>
    /// The Ghost Cloak: blocking hides you from other players for a short while and changes your move speed;
    /// firing a shot reveals you.
    /// </summary>
    public class GhostCloakEffect : StackingEffect
    {
        private readonly List<Renderer> hiddenRenderers = new List<Renderer>();
        private readonly List<Canvas> hiddenCanvases = new List<Canvas>();
        private Block block;
        private Gun boundGun;
        private Action<GameObject> shotHandler;
        private float remaining;
        private bool applied;
        private float speedApplied = 1f;
        private float revealedByShotAt = -99f;
        private static bool loggedFirst;

        /// <summary>Players currently cloak-invisible here, so other cards (Fear Knight aura) can suppress their tells.</summary>
        private static readonly HashSet<Player> HiddenHere = new HashSet<Player>();
        /// <summary>
        /// Lets other effects hide their own tells on a player this client cannot see.
        /// </summary>
        internal static bool IsHiddenHere(Player p) => p != null && HiddenHere.Contains(p);

        private SpriteRenderer shimmer;
        public bool Cloaked => remaining > 0f;

        /// <summary>Clears the cloak immediately.</summary>
        internal void Reveal() { if (Cloaked) EndCloak(); }

        protected override void Awake()
        {
            base.Awake();
            block = data != null ? data.block : null;
            shotHandler = OnShot;
        }

        private void OnShot(GameObject bullet)
        {
            bool wasCloaked = Cloaked;
            if (wasCloaked) { revealedByShotAt = Time.time; EndCloak(); }
            // A shot within 0.05s after the cloak broke still counts as fired from the cloak,
            // covering several projectiles from one trigger.
            if (bullet == null || (!wasCloaked && Time.time - revealedByShotAt > 0.05f)) return;
            // A shot fired out of the cloak by a Howler ambusher is marked as an ambush shot.
            if (GetComponent<HowlerAmbushEffect>() != null && bullet.GetComponent<AmbushShot>() == null)
                bullet.AddComponent<AmbushShot>();
        }

        private void Start()
        {
            // Every block starts or extends the cloak through OnBlock.
            if (block != null) block.BlockAction += OnBlock;
            BindGun();
            shimmer = RedRisingCards.Util.Visuals.MakeWorldSprite("RR_CloakShimmer", transform,
                RedRisingCards.Util.Visuals.GlowSprite, new Color(0.7f, 0.5f, 1f, 0f),
                gameObject.layer, 20);
            shimmer.transform.localScale = Vector3.one * 2.4f;
            shimmer.enabled = false;
        }
        private void OnDisable() => EndCloak();
        private void OnDestroy()
        {
            if (block != null) block.BlockAction -= OnBlock;
            UnbindGun();
            EndCloak();
            if (shimmer != null) UnityEngine.Object.Destroy(shimmer.gameObject);
        }

        private void BindGun()
        {
            UnbindGun();
            boundGun = data != null && data.weaponHandler != null ? data.weaponHandler.gun : null;
            if (boundGun != null) boundGun.ShootPojectileAction += shotHandler;
        }

        private void UnbindGun()
        {
            if (boundGun != null) boundGun.ShootPojectileAction -= shotHandler;
            boundGun = null;
        }

        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            // Blocks by a player with Phantom Drill never cloak.
            if (GetComponent<PhantomDrillEffect>() != null) return;  // Phantom Drill blocks don't cloak
            StartCloak(0f);
        }

        /// <summary>(Re)starts — or extends — the cloak; <paramref name="bonus"/> adds duration.</summary>
        internal void StartCloak(float bonus)
        {
            if (data == null || data.dead) return;
            // Extra(4) adds per-copy duration; with a base of 2, 0.5 per copy and two extra
            // copies, the cloak lasts 3s before the cap.
            float duration = Plugin.CloakDuration.Value + Plugin.CloakExtraDurationPerCopy.Value * Extra(4) + Mathf.Max(0f, bonus);
            if (GetComponent<HowlerAmbushEffect>() != null) duration += Mathf.Max(0f, Plugin.AmbushExtraCloak.Value);
            // The cap never drops below 0.5s, even if the configured maximum is lower.
            duration = Mathf.Min(duration, Mathf.Max(0.5f, Plugin.CloakMaxDuration.Value));
            // A non-positive duration leaves any running cloak as it is.
            if (duration <= 0f) return;
            // A cloak refresh never shortens the current invisibility window.
            remaining = Mathf.Max(remaining, duration);
            // Apply returns early while already cloaked, so a refresh only stretches the time.
            Apply();
        }

        /// <summary>Cloak duration for a given copy count.</summary>
        internal static float DurationFor(int copies)
        {
            // Copies beyond four add nothing: copies - 1 is clamped to 0..3.
            return Mathf.Min(Plugin.CloakDuration.Value + Plugin.CloakExtraDurationPerCopy.Value * Mathf.Clamp(copies - 1, 0, 3), Mathf.Max(0.5f, Plugin.CloakMaxDuration.Value));
        }

        private void Update()
        {
            // The held gun can be swapped while cloaked: re-bind to the new one.
            if (data != null && data.weaponHandler != null && data.weaponHandler.gun != boundGun) BindGun();
            // Nothing per-frame unless a cloak is actually running.
            if (!Cloaked) return;
            // Leaving play or dying ends the cloak so the model and speed come back.
            if (data == null || data.dead || !data.isPlaying) { EndCloak(); return; }
            // Counts down with the game's own time scale, not real time.
            remaining -= TimeHandler.deltaTime;
            if (remaining <= 0f) { EndCloak(); return; }
            // Re-asserted while cloaked: other code can re-enable the model partway through the window.
            foreach (var r in hiddenRenderers)
                if (r != null && r.enabled) r.enabled = false;
            if (shimmer != null && shimmer.enabled)
            {
                float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * 7f);
                bool offline = PhotonNetwork.OfflineMode;
                float a = offline ? 0.12f + 0.08f * pulse : 0.25f + 0.15f * pulse;
                shimmer.color = new Color(0.7f, 0.5f, 1f, a);
            }
        }

        private void Apply()
        {
            // Guard keeps renderers from being recorded twice, which would leave nothing to
            // restore.
            if (applied) return;
            applied = true;
            ApplySpeed();
            if (!loggedFirst) { loggedFirst = true; Plugin.Log?.LogInfo($"Ghost Cloak: first cloak ({remaining:0.#}s, move speed x{speedApplied:0.##})."); }
            bool offline = PhotonNetwork.OfflineMode;
            // Online, the owner keeps seeing themself; only other clients hide the model.
            bool viewerIsOwner = RedRisingCards.Util.Players.IsLocal(data);
            // Hide the model from other viewers, and from everyone offline.
            if (offline || !viewerIsOwner)
            {
                foreach (Transform root in VisualRoots())
                {
                    foreach (var r in root.GetComponentsInChildren<Renderer>(true))
                        if (r != null && r.enabled && r != shimmer) { r.enabled = false; hiddenRenderers.Add(r); }
                    // Health / block / ability bars too.
                    foreach (var c in root.GetComponentsInChildren<Canvas>(true))
                        if (c != null && c.enabled) { c.enabled = false; hiddenCanvases.Add(c); }
                }
                // Only added where the player is actually hidden, so the owner's own view still
                // shows dread visuals.
                HiddenHere.Add(player);
            }
            // The shimmer shows the owner (and everyone offline) where the cloaked player is.
            if (shimmer != null) shimmer.enabled = offline || viewerIsOwner;
        }

        /// <summary>The player's character parts: our object, the held gun, and the
        /// <see cref="Unparent"/> visuals whose parent is us.</summary>
        private IEnumerable<Transform> VisualRoots()
        {
            yield return transform;
            if (boundGun != null) yield return boundGun.transform;
            // Parts detached into their own objects but still following us are found this way,
            // since they are not our children.
            foreach (var up in UnityEngine.Object.FindObjectsOfType<Unparent>())
                if (up != null && up.parent == transform) yield return up.transform;
        }

        private void ApplySpeed()
        {
            // Speed is multiplied only once per cloak; the same factor is divided back out in
            // RestoreSpeed.
            if (speedApplied != 1f || data == null || data.stats == null) return;
            // Clamped to 0.2..5 so the later division stays well defined.
            float mult = Mathf.Clamp(Plugin.CloakMoveSpeed.Value, 0.2f, 5f);
            if (Mathf.Approximately(mult, 1f)) return;
            data.stats.movementSpeed *= mult;
            speedApplied = mult;
        }

        private void RestoreSpeed()
        {
            if (speedApplied == 1f) return;
            if (data != null && data.stats != null) data.stats.movementSpeed /= speedApplied;
            speedApplied = 1f;
        }

        private void EndCloak()
        {
            remaining = 0f;
            // Speed is restored even if the model was never hidden, since ApplySpeed runs first in
            // Apply.
            RestoreSpeed();
            if (!applied) return;
            applied = false;
            foreach (var r in hiddenRenderers)
                if (r != null) r.enabled = true;
            foreach (var c in hiddenCanvases)
                if (c != null) c.enabled = true;
            hiddenRenderers.Clear();
            hiddenCanvases.Clear();
            HiddenHere.Remove(player);
            if (shimmer != null) shimmer.enabled = false;
        }
    }
}
