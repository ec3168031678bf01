/*
 * Turns a block into a timed dash along the aim direction. OwnerDash fixes the start, direction,
 * distance and tunnel size on the local owner, runs StartDash and sends the same numbers to the
 * other clients through RPCA_Dash. FixedUpdate then moves the player each physics step by writing
 * the private velocity field, so the player heads for the point speed × elapsed along the line; it
 * also carves the tunnel in steps through AdvanceTunnel and, on the owner only, rams enemies.
 * EndDash runs when the dash ends, and also from OnDisable, OnDestroy and any new StartDash; it
 * carves the tunnel that is left, sets a reduced exit velocity and resets the collision state.
 * Per-dash state is dashStart, direction, elapsed, extraDrill, carvedTo and the rammed set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using RedRisingCards.Terrain;
using RedRisingCards.Util;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RedRisingCards.Effects
{
	/// <summary>Blocking starts a high-speed drill dash in the aim direction.
	/// The dash carves a tunnel through the terrain with
	/// <see cref="CarveFilter.All"/>, rams enemies on the way and silences
	/// them.
	///
	/// Every dash is started on the owning client and sent by RPC, so each
	/// client carves and replays it the same way.
	/// </summary>
	public class HelldiverEffect : StackingEffect
	{
		/// <summary>
		/// Added to the written vertical velocity as 20 × dt on every dash step.
		/// </summary>
		private const float BuiltInGravity = 20f;
		/// <summary>
		/// Seconds the dash may run past its natural time, and only while the player is still
		/// inside terrain.
		/// </summary>
		private const float MaxExtraDrillTime = 0.5f;
		/// <summary>
		/// Makes the tunnel reach one unit past the point where the dash stops.
		/// </summary>
		private const float TunnelEndMargin = 1f;
		/// <summary>
		/// Minimum advance of the tunnel front before another segment is carved, except when the
		/// front reaches the tunnel's end.
		/// </summary>
		private const float CarveStep = 1f;
		/// <summary>
		/// Exit velocity as a fraction of dash speed; with speed 40 the player leaves at 12.
		/// </summary>
		private const float EndSpeedFraction = 0.3f;

		/// <summary>
		/// Found by reflection; if the lookup yields null, every velocity write below is skipped.
		/// </summary>
		private static readonly FieldInfo VelocityField =
			AccessTools.Field(typeof(PlayerVelocity), "velocity");
		private static readonly FieldInfo LastPosField =
			AccessTools.Field(typeof(PlayerCollision), "lastPos");
		/// <summary>
		/// Shared by all instances; OverlapCircleNonAlloc fills at most 16 entries and drops the
		/// rest.
		/// </summary>
		private static readonly Collider2D[] OverlapBuffer = new Collider2D[16];

		private Block block;
		private PlayerCollision collision;
		private Vector2 direction = Vector2.up;
		private Vector2 dashStart;
		private float dashDistance;
		private float elapsed;
		private float extraDrill;
		private bool dashing;
		/// <summary>
		/// Player IDs already rammed in this dash; StartDash clears it, so each enemy is hit at
		/// most once per dash.
		/// </summary>
		private readonly HashSet<int> rammed = new HashSet<int>();

		private bool tunnelActive;
		/// <summary>
		/// Tunnel length measured along direction from dashStart; carvedTo is how far along that
		/// line carving has reached.
		/// </summary>
		private float tunnelLength;
		private float tunnelRadius;
		private float carvedTo;
		/// <summary>
		/// Set to 0.12 s when a carve removed something, which keeps debris emitting briefly after
		/// leaving the wall.
		/// </summary>
		private float debrisTimer;
		private ParticleSystem sparks;
		private ParticleSystem debris;

		public bool Dashing => dashing;

		protected override void Awake()
		{
			base.Awake();
			block = data != null ? data.block : null;
			collision = GetComponent<PlayerCollision>();
		}

		private void Start()
		{
			// Paired with the unsubscribe in OnDestroy.
			if (block != null) block.BlockAction += OnBlock;
			sparks = Visuals.MakeEmitter(transform, "RR_DrillSparks",
				new Color(1f, 0.85f, 0.4f), new Color(1f, 0.45f, 0.1f),
				8f, 16f, 0.2f, 0.4f, 0.3f, 140f, 25f);
			debris = Visuals.MakeEmitter(transform, "RR_DrillDebris",
				new Color(0.85f, 0.85f, 0.85f), new Color(0.55f, 0.5f, 0.45f),
				6f, 14f, 0.25f, 0.55f, 0.45f, 0f, 60f);
		}

		private void OnDisable()
		{
			// Ending the dash and finishing the tunnel here means a disabled player never leaves a
			// half-carved tunnel or a dash still running.
			if (dashing) EndDash();
			FinishTunnel();
		}

		private void OnDestroy()
		{
			if (block != null) block.BlockAction -= OnBlock;
			if (dashing) EndDash();
			FinishTunnel();
			if (sparks != null) Destroy(sparks.gameObject);
			if (debris != null) Destroy(debris.gameObject);
		}

		internal static float DashDistanceFor(int stacks)
		{
			// A negative configured distance gives 0; stacks add 25% each up to three extra, so 1
			// stack gives ×1, 3 stacks ×1.5 and 5 or more ×1.75.
			return Mathf.Max(0f, Plugin.DiveDistance.Value)
				* (1f + 0.25f * Mathf.Clamp(stacks - 1, 0, 3));
		}

		/// <summary>
		/// Floored at 1 so the naturalTime division in FixedUpdate never divides by zero.
		/// </summary>
		private static float DashSpeed => Mathf.Max(1f, Plugin.DiveSpeed.Value);

		private static Vector2 SafeDir(Vector2 d)
		{
			// Near-zero vectors fall back to up instead of normalising to garbage.
			return d.sqrMagnitude > 1e-6f ? d.normalized : Vector2.up;
		}

		/// <summary>Defensive use is a dash too (unless Phantom Drill has
		/// converted this player).</summary>
		private void OnBlock(BlockTrigger.BlockTriggerType trigger)
		{
			if (GetComponent<PhantomDrillEffect>() != null) return;
			OwnerDash(1f);
		}

		/// <summary>Local start: aim at cursor, then RPC so everyone agrees.
		/// <paramref name="lengthFactor"/> scales the dash range.</summary>
		internal void OwnerDash(float lengthFactor)
		{
			// Only the owning client starts a dash; the others receive it through RPCA_Dash.
			if (!Players.IsLocal(data) || data.dead || !data.isPlaying
				|| data.input == null || player == null) return;

			// Falls back from aim to movement input, then to straight up, when an input is too
			// short to use.
			Vector2 dir = data.input.aimDirection;
			if (dir.sqrMagnitude < 0.01f) dir = data.input.direction;
			if (dir.sqrMagnitude < 0.01f) dir = Vector2.up;
			dir.Normalize();

			Vector2 start = transform.position;
			float distance = DashDistanceFor(Stacks)
				* ClawdrillEffect.DistanceFactor(player)
				* Mathf.Max(0.1f, lengthFactor);
			float length = 0f;
			float radius = 0f;
			// With tunnels off, length and radius stay 0, so StartDash leaves the tunnel inactive
			// and remote clients carve nothing.
			if (Plugin.DiveCarveTunnels.Value)
			{
				radius = Players.Radius(player) + Mathf.Max(0f, Plugin.DiveTunnelPadding.Value);
				length = distance + TunnelEndMargin;
			}

			StartDash(start, dir, distance, length, radius);

			if (Players.Networked)
			{
				// Goes to the other clients only, since the owner already started the dash above.
				NetworkingManager.RPC_Others(typeof(HelldiverEffect), nameof(RPCA_Dash),
					player.playerID, start.x, start.y, dir.x, dir.y,
					distance, length, radius);
			}
		}

		/// <summary>Everyone's cue: start the dash, or, if the dasher's
		/// effect is not available here, just carve the whole tunnel.</summary>
		[UnboundRPC]
		public static void RPCA_Dash(int playerID, float sx, float sy, float dx, float dy,
			float distance, float tunnelLength, float tunnelRadius)
		{
			try
			{
				Vector2 start = new Vector2(sx, sy);
				Vector2 dir = new Vector2(dx, dy);
				Player p = Players.ById(playerID);
				HelldiverEffect effect = p != null ? p.GetComponent<HelldiverEffect>() : null;
				if (effect != null && effect.isActiveAndEnabled && effect.data != null)
				{
					effect.StartDash(start, dir, distance, tunnelLength, tunnelRadius);
				}
				else
				{
					// Without a usable effect here, the whole tunnel is carved at once so this
					// client's terrain still matches.
					CarveSegment(start, SafeDir(dir), 0f, tunnelLength, tunnelRadius);
				}
			}
			catch (Exception e)
			{
				// Errors are logged and swallowed so a bad RPC does not break the handler.
				Plugin.Log?.LogWarning($"Helldiver dash RPC failed: {e.Message}");
			}
		}

		/// <summary>Silences a living player for the given time.</summary>
		[UnboundRPC]
		public static void RPCA_Silence(int playerID, float seconds)
		{
			Player target = Players.ById(playerID);
			if (target == null || target.data == null || target.data.dead
				|| target.data.silenceHandler == null) return;
			// The owner calls this directly and also sends it as an RPC, so each client applies
			// the silence itself.
			target.data.silenceHandler.RPCA_AddSilence(seconds);
		}

		private void StartDash(Vector2 start, Vector2 dir, float distance,
			float length, float radius)
		{
			// A running dash and its tunnel are finished first, so the old tunnel is carved fully
			// before its state is overwritten.
			if (dashing) EndDash();
			FinishTunnel();

			direction = SafeDir(dir);
			dashStart = start;
			dashDistance = Mathf.Max(0f, distance);
			elapsed = 0f;
			extraDrill = 0f;
			rammed.Clear();
			dashing = true;
			data.sinceGrounded = 0f;

			// The tunnel needs both a positive radius and a positive length.
			tunnelActive = radius > 0f && length > 0f;
			tunnelLength = tunnelActive ? length : 0f;
			tunnelRadius = tunnelActive ? radius : 0f;
			carvedTo = 0f;
			debrisTimer = 0f;

			// Aimed before play so the first sparks already point backwards.
			AimEmitters();
			if (sparks != null) sparks.Play(true);
		}

		private void FixedUpdate()
		{
			if (!dashing) return;
			// The dash ends as soon as the player dies or stops playing.
			if (data == null || data.dead || !data.isPlaying)
			{
				EndDash();
				return;
			}

			// Scaled by the game's time scale; at zero the step does nothing, not even advancing
			// elapsed.
			float dt = Time.fixedDeltaTime * TimeHandler.timeScale;
			if (dt <= 0f) return;

			float speed = DashSpeed;
			// For example, distance 12 at speed 40 gives 0.3 s.
			float naturalTime = dashDistance / speed;
			bool drilling = InsideTerrain();

			// Past natural time the dash ends unless the player is inside terrain with less than
			// 0.5 s of extra drilling used.
			if (elapsed >= naturalTime)
			{
				// The dash ends inside a wall: keep boring for a moment
				// before handing control back.
				if (!drilling || extraDrill >= MaxExtraDrillTime) { EndDash(); return; }
				extraDrill += dt;
			}
			elapsed += dt;

			float driven = speed * elapsed;
			// Capped at dashDistance until extra drilling begins, then it grows past the distance;
			// at speed 40 and 0.35 s elapsed it reaches 14.
			if (extraDrill <= 0f) driven = Mathf.Min(driven, dashDistance);

			if (tunnelActive)
			{
				// The carve front never passes the tunnel's end.
				AdvanceTunnel(Mathf.Min(driven, tunnelLength));
			}

			PlayerVelocity pv = data.playerVel;
			if (pv != null && VelocityField != null)
			{
				// Velocity that would reach the target point in one step, clamped to twice the
				// dash speed (80 at speed 40) when the player lags far behind.
				Vector2 vel = (dashStart + direction * driven - (Vector2)transform.position) / dt;
				float clamp = speed * 2f;
				if (vel.sqrMagnitude > clamp * clamp) vel = vel.normalized * clamp;
				vel.y += BuiltInGravity * dt;
				VelocityField.SetValue(pv, vel);
			}
			data.sinceGrounded = 0f;

			debrisTimer -= dt;
			if (debris != null)
			{
				// Debris emits while drilling or within 0.12 s after a carve that removed terrain.
				bool burst = drilling || debrisTimer > 0f;
				ParticleSystem.EmissionModule em = debris.emission;
				em.rateOverTime = burst ? 160f : 0f;
				if (burst && !debris.isPlaying) debris.Play(true);
			}

			// Ramming is decided only by the owner; its effects reach others through health calls
			// and the silence RPC.
			if (Players.IsLocal(data)) RamEnemies();
		}

		private void Update()
		{
			// Re-applies the emitters' world rotation every frame while dashing.
			if (dashing) AimEmitters();
		}

		private void AdvanceTunnel(float front)
		{
			// Carves in chunks of at least CarveStep; with carvedTo 3, a front of 3.6 waits, while
			// 4.1 carves 3 to 4.1.
			if (front - carvedTo < CarveStep && front < tunnelLength) return;
			if (front <= carvedTo) return;
			int carved = CarveSegment(dashStart, direction, carvedTo, front, tunnelRadius);
			if (carved > 0) debrisTimer = 0.12f;
			carvedTo = front;
		}

		private void FinishTunnel()
		{
			if (!tunnelActive) return;
			tunnelActive = false;
			// Carves the remaining stretch, or the whole tunnel when nothing was carved yet.
			if (tunnelLength > carvedTo || carvedTo <= 0f)
				CarveSegment(dashStart, direction, carvedTo, tunnelLength, tunnelRadius);
			carvedTo = tunnelLength;
		}

		private static int CarveSegment(Vector2 start, Vector2 dir,
			float from, float to, float radius)
		{
			// Returns what CarveUtil.Capsule returns, or 0 when there is nothing to carve.
			if (radius <= 0f || to <= 0f) return 0;
			from = Mathf.Max(0f, from);
			if (to < from) return 0;
			return CarveUtil.Capsule(start + dir * from, start + dir * to,
				radius, CarveFilter.All, CarveUtil.ThinThickness);
		}

		private bool InsideTerrain()
		{
			if (collision == null || player == null) return false;
			// Probe is 85% of the player's radius, so only colliders reaching within that circle
			// count.
			float probe = Players.Radius(player) * 0.85f;
			int n = Physics2D.OverlapCircleNonAlloc(transform.position, probe, OverlapBuffer, collision.mask);
			for (int i = 0; i < n; i++)
			{
				Collider2D c = OverlapBuffer[i];
				// Triggers, the player's own hierarchy and any player are not terrain.
				if (c == null || c.isTrigger) continue;
				if (c.transform.root == transform.root) continue;
				if (c.GetComponentInParent<Player>() != null) continue;
				return true;
			}
			return false;
		}

		private void RamEnemies()
		{
			if (PlayerManager.instance == null) return;
			float mine = Players.Radius(player);
			foreach (Player other in PlayerManager.instance.players)
			{
				if (other == null || other == player || other.data == null) continue;
				if (other.data.dead || other.teamID == player.teamID) continue;
				if (rammed.Contains(other.playerID)) continue;

				float reach = mine + Players.Radius(other) + 0.2f;
				if (((Vector2)other.transform.position - (Vector2)transform.position).sqrMagnitude > reach * reach) continue;
				// A blocking enemy is skipped without being marked, so it can still be rammed
				// later in the same dash once it stops blocking.
				if (other.data.block != null && other.data.block.IsBlocking()) continue;

				// Marked before the health check, so an enemy with no health handler is not
				// checked again this dash.
				rammed.Add(other.playerID);
				HealthHandler health = other.data.healthHandler;
				if (health == null) continue;

				// The shove is the dash direction tilted up by 0.35, normalised, then scaled by
				// the knockback setting.
				Vector2 shove = (direction + Vector2.up * 0.35f).normalized * Plugin.DiveKnockback.Value;
				health.CallTakeForce(shove, ForceMode2D.Impulse, false, false, 0.5f);

				ClawdrillEffect claw = GetComponent<ClawdrillEffect>();
				if (claw != null)
				{
					// Base ram damage plus the extra damage times claw.Extra(3), each floored at
					// 0.
					float damage = Mathf.Max(0f, Plugin.ClawdrillRamDamage.Value)
						+ Mathf.Max(0f, Plugin.ClawdrillExtraRamDamage.Value) * claw.Extra(3);
					if (damage > 0f)
						health.CallTakeDamage(direction * damage, other.transform.position, null, player, true);
					RazorFx.Flash(other.transform.position, 2f, new Color(1f, 0.6f, 0.3f, 1f), 0f);
					if (!loggedClaw)
					{
						loggedClaw = true;
						Plugin.Log?.LogInfo(
							$"Clawdrill: first ram ({damage:0} damage, dash {dashDistance:0.#}).");
					}
				}

				float silence = Plugin.DiveSilence.Value;
				if (PhantomDrillEffect.OwnerPhantomRam(player, other, direction))
					silence = Mathf.Max(silence, Plugin.PhantomRamSilence.Value);
				if (silence > 0f)
				{
					RPCA_Silence(other.playerID, silence);
					if (Players.Networked)
						NetworkingManager.RPC_Others(typeof(HelldiverEffect), nameof(RPCA_Silence),
							other.playerID, silence);
				}

				GamefeelManager.GameFeel(direction * 1.2f);
			}
		}

		private static bool loggedClaw;

		private void EndDash()
		{
			dashing = false;
			FinishTunnel();

			if (data != null && data.playerVel != null && VelocityField != null)
			{
				// Replaces the dash velocity with a slower exit velocity along the same direction.
				VelocityField.SetValue(data.playerVel, direction * DashSpeed * EndSpeedFraction);
				data.sinceGrounded = 0f;
			}
			if (collision != null && LastPosField != null)
			{
				// Stores the current position as the collision's last position and ignores walls
				// for two frames.
				LastPosField.SetValue(collision, (Vector2)transform.position);
				collision.IgnoreWallForFrames(2);
			}

			if (sparks != null) sparks.Stop(true, ParticleSystemStopBehavior.StopEmitting);
			if (debris != null) debris.Stop(true, ParticleSystemStopBehavior.StopEmitting);

			if (player != null) DrillRound.Arm(player);
		}

		private void AimEmitters()
		{
			// Sparks point opposite to the dash; a zero direction falls back to down.
			Vector3 emit = new Vector3(-direction.x, -direction.y, 0f);
			if (emit.sqrMagnitude < 1e-4f) emit = Vector3.down;
			Quaternion rot = Quaternion.LookRotation(emit.normalized, Vector3.back);
			if (sparks != null) sparks.transform.rotation = rot;
			if (debris != null)
			{
				debris.transform.rotation = Quaternion.LookRotation(
					new Vector3(direction.x, direction.y, 0f).normalized, Vector3.back);
				// Debris sits 0.6 units ahead of the player and faces forward.
				debris.transform.localPosition = new Vector3(direction.x, direction.y, 0f) * 0.6f;
			}
		}
	}
}
