/*
 * Gives the player short timed flights, started by blocking, that cancel gravity and add steering
 * thrust. A block, through Block.BlockAction, starts or extends a flight. Update counts the time
 * down and ends it on death or when play stops. FixedUpdate, while the PlayerVelocity is simulated
 * and not kinematic, adds gravity back and adds input thrust to its private velocity by
 * reflection. Two particle jets under the feet are built in Start, run only while flying and are
 * aimed against the steering. A block is ignored while Iron Rain is slamming or wants to.
 */
using HarmonyLib;
using System.Reflection;
using UnityEngine;

namespace RedRisingCards.Effects
{
    // Gravity Boots — walk and jump as normal; blocking opens short hover flights (counters the fall as you dodge). Steer to push that flight in a direction.
    public class GravityBootsEffect : MonoBehaviour
    {
        /// <summary>
        /// Added upward to v.y on each flying physics tick, scaled by time scale. At fixedDeltaTime
        /// 0.02 and scale 1 that is +0.4 per tick.
        /// </summary>
        private const float BuiltInGravity = 20f;

        public int Stacks;

        private CharacterData data;
        private Block block;
        /// <summary>
        /// Seconds of flight left. Flying is true only while it is positive.
        /// </summary>
        private float remaining;

        private ParticleSystem[] jets;
        private bool jetsOn;
        /// <summary>
        /// Static, so one material is built on first use and shared by every player's jets.
        /// </summary>
        private static Material jetMaterial;

        private static readonly FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");
        /// <summary>
        /// Read as bools in FixedUpdate to skip flying while the game has frozen the player.
        /// </summary>
        private static readonly FieldInfo SimulatedField = AccessTools.Field(typeof(PlayerVelocity), "simulated");
        private static readonly FieldInfo KinematicField = AccessTools.Field(typeof(PlayerVelocity), "isKinematic");

        private static Vector2 GetVelocity(PlayerVelocity pv) { return (Vector2)VelocityField.GetValue(pv); }
        private static void SetVelocity(PlayerVelocity pv, Vector2 v) { VelocityField.SetValue(pv, v); }

        public bool Flying { get { return remaining > 0f; } }

        private void Awake()
        {
            data = GetComponent<CharacterData>();
            // Falls back to a Block on this object when there is no CharacterData.
            block = data != null ? data.block : GetComponent<Block>();
        }

        private void Start()
        {
            if (block != null)
            {
                // Subscribed in Start and removed in OnDestroy.
                block.BlockAction += OnBlock;
            }
            BuildJets();
        }

        private void OnDisable()
        {
            // Disabling mid-flight ends the flight and stops the jets.
            if (Flying)
            {
                EndFlight();
            }
        }

        private void OnDestroy()
        {
            if (block != null)
            {
                block.BlockAction -= OnBlock;
            }
            remaining = 0f;
            if (jets != null)
            {
                foreach (ParticleSystem p in jets)
                {
                    if (p != null)
                    {
                        Destroy(p.gameObject);
                    }
                }
            }
        }

        // Blocking starts a flight or refreshes the one in progress.
        private void OnBlock(BlockTrigger.BlockTriggerType trigger)
        {
            if (data == null || data.dead)
            {
                return;
            }
            IronRainEffect rain = GetComponent<IronRainEffect>();
            // Iron Rain's slam takes priority, so a block during it opens no flight.
            if (rain != null && (rain.IsSlamming || rain.WantsSlam()))
            {
                return;
            }
            // Ripwing lengthens each flight.
            float duration = Plugin.BootsDuration.Value + RipwingEffect.ExtraFlight(this);
            if (duration <= 0f)
            {
                return; // flight disabled via config
            }
            // The fall is softened only when a new flight starts, not on a refresh. For example,
            // v.y of -20 becomes -5.
            if (!Flying)
            {
                PlayerVelocity pv = data.playerVel;
                if (pv != null)
                {
                    Vector2 v = GetVelocity(pv);
                    if (v.y < 0f)
                    {
                        v.y *= 0.25f; // soften a fall already underway
                        SetVelocity(pv, v);
                    }
                }
            }
            // Max means a refresh never shortens a flight. With 0.4 s left and a 1.5 s duration it
            // becomes 1.5 s, while 2 s left stays 2 s.
            remaining = Mathf.Max(remaining, duration);
            // Ground tracking is zeroed here, every physics tick and on end, so the ground logic
            // stays off while flying.
            data.sinceGrounded = 0f;
            SetJets(true);
        }

        private void Update()
        {
            if (!Flying)
            {
                return;
            }
            if (data == null || data.dead || !data.isPlaying)
            {
                EndFlight();
                return;
            }
            // Counts down with the game's scaled delta time, so slow motion stretches the flight.
            remaining -= TimeHandler.deltaTime;
            if (remaining <= 0f)
            {
                EndFlight();
                return;
            }
            AimJets();
        }

        private void FixedUpdate()
        {
            if (!Flying || data == null)
            {
                return;
            }
            PlayerVelocity pv = data.playerVel;
            if (pv == null || !(bool)SimulatedField.GetValue(pv) || (bool)KinematicField.GetValue(pv))
            {
                return; // frozen - don't fight the game's control
            }
            float timeScale = TimeHandler.timeScale;
            Vector2 v = GetVelocity(pv);
            v.y += BuiltInGravity * Time.fixedDeltaTime * timeScale;
            // keep ground logic off while flying
            data.sinceGrounded = 0f;
            // gentle thrust: the movement input picks the direction
            if (!data.isStunned)
            {
                Vector2 dir = data.input.direction;
                // Input longer than 1 is normalised, and smaller analog input keeps its strength.
                if (dir.sqrMagnitude > 1f)
                {
                    dir.Normalize();
                }
                // Scaled by movement speed, or 1 without stats, and by the Ripwing thrust
                // multiplier.
                float speed = (data.stats != null ? data.stats.movementSpeed : 1f) * RipwingEffect.ThrustMultiplier(this);
                // Upward and downward input use separate thrust values. Input (0,1) gives
                // BootsUpThrust, input (0,-1) gives -BootsDownThrust, and x always uses
                // BootsHorizontalThrust.
                Vector2 thrust = new Vector2(dir.x * Plugin.BootsHorizontalThrust.Value, dir.y > 0f ? dir.y * Plugin.BootsUpThrust.Value : dir.y * Plugin.BootsDownThrust.Value);
                // Added once per physics tick and scaled by time scale, but not multiplied by
                // fixedDeltaTime.
                v += thrust * speed * timeScale;
            }
            SetVelocity(pv, v);
        }

        // End a lingering flight immediately.
        internal void CancelFlight()
        {
            if (Flying)
            {
                EndFlight();
            }
        }

        private void EndFlight()
        {
            remaining = 0f;
            if (data != null)
            {
                data.sinceGrounded = 0f; // let normal ground tracking resume on the next frame
            }
            SetJets(false);
        }

        // ---- Thruster jets ----

        private void BuildJets()
        {
            // Without a material, jets stays null and SetJets and AimJets do nothing.
            Material mat = JetMaterial();
            if (mat == null)
            {
                return;
            }
            jets = new ParticleSystem[2];
            for (int i = 0; i < 2; i++)
            {
                GameObject go = new GameObject("RR_GravBootJet");
                go.layer = 0;
                go.transform.SetParent(transform, false);
                // Jets sit 0.22 units left and right of centre and 0.8 below, in the player's
                // local space.
                go.transform.localPosition = new Vector3(i == 0 ? -0.22f : 0.22f, -0.8f, 0f);
                // Points the emitter's forward axis down, so the cone sprays below the feet until
                // AimJets turns it.
                go.transform.rotation = Quaternion.LookRotation(Vector3.down, Vector3.back);

                ParticleSystem ps = go.AddComponent<ParticleSystem>();
                // Clears any particles from the new component so nothing shows before a flight.
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

                ParticleSystem.MainModule main = ps.main;
                main.loop = true;
                main.playOnAwake = false;
                main.duration = 1f;
                main.startLifetime = new ParticleSystem.MinMaxCurve(0.15f, 0.3f);
                main.startSpeed = new ParticleSystem.MinMaxCurve(6f, 11f);
                main.startSize = new ParticleSystem.MinMaxCurve(0.25f, 0.5f);
                main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.95f, 0.65f), new Color(1f, 0.6f, 0.15f));
                // World space leaves the exhaust behind as the player moves. Hierarchy scaling
                // sizes the jets with the player.
                main.simulationSpace = ParticleSystemSimulationSpace.World;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                main.maxParticles = 150;

                ParticleSystem.EmissionModule emission = ps.emission;
                emission.rateOverTime = new ParticleSystem.MinMaxCurve(70f);

                ParticleSystem.ShapeModule shape = ps.shape;
                shape.shapeType = ParticleSystemShapeType.Cone;
                shape.angle = 12f;
                shape.radius = 0.05f;

                ParticleSystem.ColorOverLifetimeModule col = ps.colorOverLifetime;
                col.enabled = true;
                Gradient grad = new Gradient();
                grad.SetKeys(
                    new[]
                    {
                        new GradientColorKey(new Color(1f, 1f, 0.85f), 0f),
                        new GradientColorKey(new Color(1f, 0.55f, 0.1f), 0.45f),
                        new GradientColorKey(new Color(0.8f, 0.15f, 0.05f), 1f),
                    },
                    new[]
                    {
                        new GradientAlphaKey(1f, 0f),
                        new GradientAlphaKey(0.7f, 0.5f),
                        new GradientAlphaKey(0f, 1f),
                    });
                col.color = new ParticleSystem.MinMaxGradient(grad);

                ParticleSystem.SizeOverLifetimeModule size = ps.sizeOverLifetime;
                size.enabled = true;
                // Particles shrink linearly to 15% of their size over their lifetime.
                size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0.15f));

                ParticleSystemRenderer rend = go.GetComponent<ParticleSystemRenderer>();
                rend.sharedMaterial = mat;
                rend.renderMode = ParticleSystemRenderMode.Billboard;
                rend.sortingOrder = 5;
                jets[i] = ps;
            }
        }

        // A copy of the player's sprite material carrying the soft-glow sprite texture.
        private Material JetMaterial()
        {
            if (jetMaterial != null)
            {
                return jetMaterial;
            }
            Material spriteMaterial = Util.Visuals.SpriteMaterial(gameObject);
            if (spriteMaterial == null)
            {
                return null;
            }
            // Copies the sprite material and swaps in the glow texture, so changes do not touch
            // the player's own material.
            jetMaterial = new Material(spriteMaterial)
            {
                name = "RR_JetMat",
                mainTexture = Util.Visuals.GlowSprite.texture,
            };
            return jetMaterial;
        }

        private void SetJets(bool on)
        {
            // Does nothing when already in the requested state, so refreshing a flight does not
            // restart the jets.
            if (jets == null || jetsOn == on)
            {
                return;
            }
            jetsOn = on;
            foreach (ParticleSystem ps in jets)
            {
                if (ps == null)
                {
                    continue;
                }
                if (on)
                {
                    ps.Play(true);
                }
                else
                {
                    // StopEmitting lets the particles already emitted finish instead of vanishing.
                    ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
            }
            if (on)
            {
                AimJets();
            }
        }

        private void AimJets()
        {
            if (jets == null || data == null)
            {
                return;
            }
            Vector2 aim = data.input.direction;
            // exhaust goes opposite to the thrust direction, biased downward
            Vector2 exhaust = aim.sqrMagnitude > 0.01f ? (-aim.normalized * 0.8f + Vector2.down * 0.6f) : Vector2.down;
            if (exhaust.sqrMagnitude < 0.0001f)
            {
                exhaust = Vector2.down;
            }
            // Uses Vector3.back as up, matching the orientation set when the jets are built.
            Quaternion rot = Quaternion.LookRotation(new Vector3(exhaust.x, exhaust.y, 0f).normalized, Vector3.back);
            foreach (ParticleSystem ps in jets)
            {
                if (ps != null)
                {
                    ps.transform.rotation = rot;
                }
            }
        }
    }
}
