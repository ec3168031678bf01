/*
 * Gives holders a block recharge time through RechargeFor and releases a nova around the player
 * through Nova. Nova first plays rings, a flash and six stars unless the player is hidden on this
 * client, then sound and screen shake. Visual errors are caught and logged, so the gameplay part
 * still runs. Then, only on the local owner and only with a positive radius, it damages and
 * launches each living, active, non-blocking enemy on another team whose edge lies inside the
 * radius, scaled by a falloff.
 */
using System;
using BepInEx.Configuration;
using RedRisingCards.Terrain;
using RedRisingCards.Util;
using UnboundLib;
using UnityEngine;

namespace RedRisingCards.Effects
{
	/// <summary>Sets the block recharge time and releases a nova (damage +
	/// launch) around the player. The nova's visuals are skipped where the
	/// player is hidden.</summary>
	public class ImperatorPlateEffect : StackingEffect
	{
		private static readonly Color Gold = new Color(1f, 0.82f, 0.3f, 1f);
		private static bool logged;

		/// <summary>Block recharge time for a holder of this effect (at
		/// least 1s), or -1 when the component's object has none.</summary>
		internal static float RechargeFor(Component c)
		{
			// Returns -1 when the object has no effect, otherwise the configured time floored at 1
			// second.
			return c == null || c.GetComponent<ImperatorPlateEffect>() == null
				? -1f
				: Mathf.Max(1f, Plugin.PlateRecharge.Value);
		}

		internal void Nova()
		{
			if (player == null || data == null) return;

			Vector2 center = transform.position;
			float radius = Mathf.Max(0f, Plugin.PlateNovaRadius.Value);

			try
			{
				if (!GhostCloakEffect.IsHiddenHere(player))
				{
					UnlockFx.Ring(center, 0.6f, Mathf.Max(1f, radius), Gold, 0.45f, 30);
					UnlockFx.Ring(center, 0.4f, Mathf.Max(0.8f, radius * 0.7f),
						Color.white, 0.3f, 30);
					UnlockFx.Flash(center, radius * 1.1f,
						new Color(1f, 0.92f, 0.6f, 1f), 0.3f, 31);
					// Six stars at 60° steps, placed at 0.6 of the radius.
					for (int i = 0; i < 6; i++)
					{
						float a = i * 60f * Mathf.Deg2Rad;
						UnlockFx.Star(
							center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * radius * 0.6f,
							1.2f, Gold, 0.4f);
					}
				}
				Sfx.Play("nova", 1f, UnityEngine.Random.Range(0.97f, 1.03f));
				GamefeelManager.GameFeel(Vector2.up * 1.5f);
			}
			catch (Exception e)
			{
				Plugin.Log?.LogWarning($"Imperator Plate nova visuals failed: {e.Message}");
			}

			// Visuals run on every client, while damage and launch are applied only by the owner.
			if (!Players.IsLocal(data) || PlayerManager.instance == null || radius <= 0f) return;

			float damage = Mathf.Max(0f, Plugin.PlateNovaDamage.Value);
			float launch = Mathf.Max(0f, Plugin.PlateNovaLaunch.Value);
			int hits = 0;
			foreach (Player other in PlayerManager.instance.players)
			{
				if (other == null || other == player || other.data == null) continue;
				if (other.data.dead || other.teamID == player.teamID) continue;
				if (!other.gameObject.activeInHierarchy) continue;

				Vector2 pos = other.transform.position;
				float dist = Vector2.Distance(pos, center);
				// The target's edge must lie within the radius.
				if (dist - Players.Radius(other) > radius) continue;
				if (other.data.block != null && other.data.block.IsBlocking()) continue;

				hits++;
				// Falloff runs from 1 at the centre to 0.6 at the radius; with radius 6, a
				// distance of 3 gives 0.8, and any distance of 6 or more gives 0.6.
				float falloff = Mathf.Lerp(1f, 0.6f, Mathf.Clamp01(dist / radius));
				Vector2 dir = Launch.AwayAndUp(center, pos, 0.5f);

				HealthHandler health = other.data.healthHandler;
				if (health != null && damage > 0f)
					health.CallTakeDamage(dir * damage * falloff, pos, null, player, true);
				if (launch > 0f)
					Launch.Send(other, dir * launch * falloff, 0.6f);
			}

			// Static flag, so only the first nova in the session is logged.
			if (!logged)
			{
				logged = true;
				Plugin.Log?.LogInfo(
					$"Imperator Plate: first nova ({hits} enemies hit, recharge {Plugin.PlateRecharge.Value:0.#}s).");
			}
		}
	}
}
