using System;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using RedRisingCards.Terrain;
using RedRisingCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace RedRisingCards.Effects
{
	/// <summary>A bullet hit from a cloaked shooter deals damage multiplied
	/// by <see cref="Plugin.AmbushDamage"/> and silences the target for
	/// <see cref="Plugin.AmbushSilence"/>.</summary>
	public class HowlerAmbushEffect : StackingEffect
	{
		private static readonly Color CritColor = new Color(0.82f, 0.55f, 1f, 1f);
		private static bool logged;

		/// <summary>True while this player is cloaked AND holds this effect.
		/// No cloak, no ambush.</summary>
		internal static bool Ready(Player p)
		{
			// Holding the effect is not enough; the player must also be cloaked at that moment.
			if (p == null || p.GetComponent<HowlerAmbushEffect>() == null) return false;
			GhostCloakEffect cloak = p.GetComponent<GhostCloakEffect>();
			return cloak != null && cloak.Cloaked;
		}

		/// <summary>Base multiplier, without extra stacks.</summary>
		internal static float Multiplier =>
			Mathf.Max(1f, Plugin.AmbushDamage.Value);

		internal static float MultiplierFor(Player p)
		{
			// Each extra stack, up to three, adds AmbushExtraMultiplier. The result is never below
			// 1, so an ambush never lowers damage. For example, base 1.5 with extra 0.25 and two
			// extra stacks gives 2.0.
			return Mathf.Max(1f, Plugin.AmbushDamage.Value
				+ Mathf.Max(0f, Plugin.AmbushExtraMultiplier.Value)
				* ExtraOf<HowlerAmbushEffect>(p, 3));
		}

		internal static float SilenceFor(Player p)
		{
			return Mathf.Max(0f, Plugin.AmbushSilence.Value
				+ Mathf.Max(0f, Plugin.AmbushExtraSilence.Value)
				* ExtraOf<HowlerAmbushEffect>(p, 3));
		}

		/// <summary>Owner-side: an ambush connected (owner = the shooter).
		/// Silences the target and plays the FX everywhere.</summary>
		internal static void OnAmbushHit(Player owner, Player target, Vector2 at)
		{
			if (owner == null || target == null) return;

			float silence = SilenceFor(owner);
			if (silence > 0f)
			{
				// The shooter's client applies the silence locally and sends it to the others,
				// using the same RPC as Helldiver's ram.
				HelldiverEffect.RPCA_Silence(target.playerID, silence);
				if (Players.Networked)
					NetworkingManager.RPC_Others(
						typeof(HelldiverEffect), nameof(HelldiverEffect.RPCA_Silence),
						target.playerID, silence);
			}

			RPCA_AmbushFx(at.x, at.y);
			if (Players.Networked)
				NetworkingManager.RPC_Others(typeof(HowlerAmbushEffect),
					nameof(RPCA_AmbushFx), at.x, at.y);

			// The log entry is written once per process, not once per player or round.
			if (!logged)
			{
				logged = true;
				Plugin.Log?.LogInfo(
					$"Howler Ambush: first ambush (x{MultiplierFor(owner):0.#} damage, {silence:0.#}s silence).");
			}
		}

		/// <summary>Everyone's cue: a star burst, flash and ring at the
		/// impact plus the ambush sound.</summary>
		[UnboundRPC]
		public static void RPCA_AmbushFx(float x, float y)
		{
			try
			{
				Vector2 at = new Vector2(x, y);
				UnlockFx.Star(at, 3.2f, CritColor, 0.3f);
				UnlockFx.Flash(at, 2.4f, new Color(0.95f, 0.85f, 1f, 1f), 0.18f, 31);
				UnlockFx.Ring(at, 0.2f, 1.6f, CritColor, 0.25f, 30);
				Sfx.Play("ambush", 0.95f, UnityEngine.Random.Range(0.96f, 1.06f));
			}
			catch (Exception e)
			{
				Plugin.Log?.LogWarning($"Howler Ambush FX failed: {e.Message}");
			}
		}
	}

	/// <summary>Marks a bullet for an ambush. One ambush per bullet.</summary>
	public class AmbushShot : MonoBehaviour
	{
		/// <summary>
		/// Set after the first ambush, so a bullet that passes through or bounces can't ambush
		/// again.
		/// </summary>
		internal bool Used;
	}
}
