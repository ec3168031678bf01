// Stand-in for the game's player: Player, CharacterData and the components that one player's
// root object holds (input, velocity, gravity, collision, jump, health, block, silence, stats),
// and PlayerManager. Offline: every player is this machine's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Builds and runs one player body: SpawnPlayer puts every part on a single root object, adds a Gun
/// child holding ShootPos and Ammo, then calls CharacterData.Bind to cache the sibling components,
/// which is why Bind runs last. Each physics tick CharacterData adds sideways input to
/// PlayerVelocity, which applies its gravity, moves the transform and applies drag. Gravity adds an
/// airborne pull, and PlayerCollision pushes the body out of map pieces, sets isGrounded and
/// isWallGrab, and refills jumps on landing for PlayerJump to spend. HealthHandler skips damage and
/// force while Block.IsBlocking holds, and SilenceHandler's flag stops TryBlock.
/// </summary>
public class Player : MonoBehaviour {
    public int playerID, teamID;
    public CharacterData data;
    private void Awake() { data = GetComponent<CharacterData>(); }
}

public class PlayerManager : MonoBehaviour {
    public static PlayerManager instance;
    public List<Player> players = new List<Player>();
    public const int PlayerLayer = 10;
    public const float BodyScale = 1.2f, BodyRadius = 0.54f;

    private void Awake() { instance = this; }

    public Player[] GetPlayersInTeam(int teamID) => players.Where(p => p != null && p.teamID == teamID).ToArray();

    /// <summary>Spawns a player the way the game assembles one: one root object with every part.</summary>
    public Player SpawnPlayer(Vector2 position, int teamID) {
        var go = new GameObject("Player " + players.Count);
        go.layer = PlayerLayer;
        go.transform.position = position;
        go.transform.localScale = Vector3.one * BodyScale;
        go.AddComponent<PhotonView>();
        var col = go.AddComponent<CircleCollider2D>();
        col.radius = BodyRadius;
        go.AddComponent<CharacterStatModifiers>();
        var player = go.AddComponent<Player>();
        player.playerID = players.Count;
        player.teamID = teamID;
        go.AddComponent<GeneralInput>();
        go.AddComponent<Gravity>();
        go.AddComponent<PlayerVelocity>();
        go.AddComponent<PlayerCollision>();
        go.AddComponent<PlayerJump>();
        go.AddComponent<HealthHandler>();
        go.AddComponent<Block>();
        go.AddComponent<SilenceHandler>();
        var gunObj = new GameObject("Gun");
        gunObj.transform.SetParent(go.transform, false);
        var shoot = new GameObject("ShootPos");
        shoot.transform.SetParent(gunObj.transform, false);
        shoot.transform.localPosition = new Vector3(0f, 0f, 0.8f);
        var gun = gunObj.AddComponent<Gun>();
        gun.shootPosition = shoot.transform;
        gun.player = player;
        var ammoObj = new GameObject("Ammo");
        ammoObj.transform.SetParent(gunObj.transform, false);
        ammoObj.AddComponent<GunAmmo>();
        var handler = go.AddComponent<WeaponHandler>();
        handler.gun = gun;
        var data = go.AddComponent<CharacterData>();
        data.mainCol = col;
        player.data = data;
        data.Bind();
        players.Add(player);
        return player;
    }
}

public class CharacterStatModifiers : MonoBehaviour {
    public float health = 1f, movementSpeed = 1f, sizeMultiplier = 1f, jump = 1f;
    internal void ResetToTemplate() { health = movementSpeed = sizeMultiplier = jump = 1f; }
}

public class GeneralInput : MonoBehaviour {
    public Vector3 direction, aimDirection = Vector3.right, lastAimDirection = Vector3.right;
    public bool shootWasPressed, shootIsPressed, shootWasReleased, jumpWasPressed, shieldWasPressed;
    public bool stunnedInput;
    private void Update() { if (aimDirection.sqrMagnitude > 0.01f) lastAimDirection = aimDirection; }
}

public class CharacterData : MonoBehaviour {
    public Player player;
    public PhotonView view;
    public Block block;
    public WeaponHandler weaponHandler;
    public PlayerVelocity playerVel;
    public HealthHandler healthHandler;
    public SilenceHandler silenceHandler;
    public CharacterStatModifiers stats;
    public GeneralInput input;
    public PlayerJump jump;
    public Collider2D mainCol;
    public List<CardInfo> currentCards = new List<CardInfo>();
    public float health = 100f, maxHealth = 100f;
    public bool dead, isPlaying = true, isGrounded, isWallGrab, isStunned, isSilenced;
    public float sinceGrounded, sinceJump = 10f, sinceWallGrab = 10f;
    public int currentJumps = 1, jumps = 1;
    public Vector3 aimDirection = Vector3.right;
    public const float AirMovement = 2.72f;

    internal void Bind() {
        player = GetComponent<Player>();
        view = GetComponent<PhotonView>();
        block = GetComponent<Block>();
        weaponHandler = GetComponent<WeaponHandler>();
        playerVel = GetComponent<PlayerVelocity>();
        healthHandler = GetComponent<HealthHandler>();
        silenceHandler = GetComponent<SilenceHandler>();
        stats = GetComponent<CharacterStatModifiers>();
        input = GetComponent<GeneralInput>();
        jump = GetComponent<PlayerJump>();
    }

    internal void ApplySize() => transform.localScale = Vector3.one * PlayerManager.BodyScale * stats.sizeMultiplier;

    private void Update() {
        float dt = TimeHandler.deltaTime;
        sinceGrounded = isGrounded ? 0f : sinceGrounded + dt;
        sinceJump += dt;
        sinceWallGrab += dt;
        health = Mathf.Min(health, maxHealth);
        if (input.aimDirection.sqrMagnitude > 0.01f) aimDirection = input.aimDirection.normalized;
    }

    // The game's movement: input pushes sideways each physics tick; the velocity's drag sets
    // the top speed (about 17 units/second).
    private void FixedUpdate() {
        if (dead || isStunned) return;
        playerVel.velocity.x += input.direction.x * AirMovement * stats.movementSpeed * TimeHandler.timeScale;
    }
}

public class PlayerVelocity : MonoBehaviour {
    // Drag takes this share of the sideways speed each physics tick.
    public const float BuiltInGravity = 20f, Mass = 100f, SideDrag = 0.16f;
    internal Vector2 velocity;
    internal bool simulated = true, isKinematic;
    public Vector2 Velocity => velocity;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate() {
        if (!simulated || isKinematic) return;
        float dt = Time.fixedDeltaTime;
        velocity += Vector2.down * BuiltInGravity * dt;
        transform.position += (Vector3)(velocity * dt * TimeHandler.timeScale);
        velocity.x *= 1f - SideDrag * TimeHandler.timeScale;
    }

    public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) =>
        velocity += mode == ForceMode2D.Impulse ? force / Mass : force * Time.fixedDeltaTime / Mass;
}

public class Gravity : MonoBehaviour {
    public float gravityForce = 30f;
    private PlayerVelocity vel;
    private CharacterData data;

    // Extra pull while airborne, on top of the velocity's built-in gravity.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate() {
        data = data ?? GetComponent<CharacterData>();
        vel = vel ?? GetComponent<PlayerVelocity>();
        if (vel == null || data == null || data.isGrounded || !vel.simulated || vel.isKinematic) return;
        vel.velocity += Vector2.down * gravityForce * Time.fixedDeltaTime;
    }
}

public class PlayerCollision : MonoBehaviour {
    public LayerMask mask = 1 << 0;
    private Vector2 lastPos;
    private int ignoreWallFrames;
    private CharacterData data;
    private CircleCollider2D col;

    private void Start() { lastPos = transform.position; }

    public void IgnoreWallForFrames(int frames) { ignoreWallFrames = frames; }

    // Stops the player at map pieces: a swept cast from the last position, then pushes out of
    // any overlap; standing on a piece grounds the player, touching its side grabs the wall.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate() {
        data = data ?? GetComponent<CharacterData>();
        col = col ?? GetComponent<CircleCollider2D>();
        Vector2 pos = transform.position;
        bool grounded = false, wallGrab = false;
        if (ignoreWallFrames > 0) { ignoreWallFrames--; lastPos = pos; data.isGrounded = data.isWallGrab = false; return; }
        float r = col.WorldRadius;
        Vector2 step = pos - lastPos;
        if (step.magnitude > r * 0.5f) {
            RaycastHit2D hit = Physics2D.CircleCast(lastPos, r * 0.95f, step, step.magnitude, mask);
            if (hit.collider != null && hit.distance > 0f) pos = hit.centroid + hit.normal * 0.01f;
        }
        for (int iter = 0; iter < 3; iter++) {
            bool moved = false;
            foreach (Collider2D c in Physics2D.OverlapCircleAll(pos, r, mask)) {
                if (c.isTrigger || c.gameObject == gameObject) continue;
                Vector2 closest = c.ClosestPoint(pos);
                Vector2 away = pos - closest;
                float d = away.magnitude;
                Vector2 n = d > 1e-4f ? away / d : (Vector2)(pos - (Vector2)c.bounds.center).normalized;
                if (c.OverlapPoint(pos)) { n = PushOutNormal(c, pos); d = -DepthAlong(c, pos, n); }
                pos += n * (r - d);
                Vector2 v = data.playerVel.velocity;
                float into = Vector2.Dot(v, n);
                if (into < 0f) data.playerVel.velocity = v - n * into;
                if (n.y > 0.6f) grounded = true;
                if (Mathf.Abs(n.x) > 0.7f) wallGrab = true;
                moved = true;
            }
            if (!moved) break;
        }
        transform.position = new Vector3(pos.x, pos.y, transform.position.z);
        if (grounded && !data.isGrounded) data.currentJumps = data.jumps;
        data.isGrounded = grounded;
        if (grounded) data.sinceGrounded = 0f;
        data.isWallGrab = wallGrab;
        if (wallGrab) data.sinceWallGrab = 0f;
        lastPos = pos;
    }

    private static Vector2 PushOutNormal(Collider2D c, Vector2 p) {
        Bounds b = c.bounds;
        float[] gaps = { p.x - b.min.x, b.max.x - p.x, p.y - b.min.y, b.max.y - p.y };
        int i = Array.IndexOf(gaps, gaps.Min());
        return i == 0 ? Vector2.left : i == 1 ? Vector2.right : i == 2 ? Vector2.down : Vector2.up;
    }

    private static float DepthAlong(Collider2D c, Vector2 p, Vector2 n) {
        Bounds b = c.bounds;
        return n.x < 0 ? p.x - b.min.x : n.x > 0 ? b.max.x - p.x : n.y < 0 ? p.y - b.min.y : b.max.y - p.y;
    }
}

public class PlayerJump : MonoBehaviour {
    public Action JumpAction;
    public float upForce = 22f;
    private CharacterData data;

    // A real jump: from the ground, or in the air while jumps are left.
    private void Update() {
        data = data ?? GetComponent<CharacterData>();
        if (!data.input.jumpWasPressed || data.dead || data.isStunned) return;
        if (!data.isGrounded && data.currentJumps <= 0) return;
        if (!data.isGrounded) data.currentJumps--;
        data.playerVel.velocity.y = upForce * data.stats.jump;
        data.isGrounded = false;
        data.sinceJump = 0f;
        JumpAction?.Invoke();
    }
}

public class HealthHandler : MonoBehaviour {
    public float flyingFor;
    public bool isRespawning;
    private CharacterData data;
    private CharacterData Data => data ?? (data = GetComponent<CharacterData>());

    private void Update() { flyingFor = Mathf.Max(0f, flyingFor - TimeHandler.deltaTime); }

    public void CallTakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true) {
        if (Data.block.IsBlocking()) return;
        DoDamage(damage, position, Color.white, damagingWeapon, damagingPlayer, false, lethal, false);
    }

    // The one path of damage and death.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoDamage(Vector2 damage, Vector2 position, Color blinkColor, GameObject damagingWeapon, Player damagingPlayer, bool healthRemoval, bool lethal, bool ignoreBlock) {
        if (Data.dead || (!ignoreBlock && Data.block.IsBlocking())) return;
        Data.health -= damage.magnitude;
        if (Data.health <= 0f && lethal) {
            Data.health = 0f;
            Data.dead = true;
            gameObject.SetActive(false);
        } else if (Data.health <= 0f) {
            Data.health = 0.01f;
        }
    }

    public void CallTakeForce(Vector2 force, ForceMode2D forceMode = ForceMode2D.Force, bool forceIgnoreMass = false, bool ignoreBlock = false, float setFlying = 0f) {
        if (!ignoreBlock && Data.block.IsBlocking()) return;
        if (forceIgnoreMass) Data.playerVel.velocity += force;
        else Data.playerVel.AddForce(force, forceMode);
        flyingFor = Mathf.Max(flyingFor, setFlying);
    }

    /// <summary>A new point: alive again at full health.</summary>
    public void Revive() {
        Data.dead = false;
        Data.health = Data.maxHealth;
        gameObject.SetActive(true);
    }
}

public class BlockTrigger : MonoBehaviour {
    public enum BlockTriggerType { Default, Echo, Empower, ShieldCharge, None }
}

public class Block : MonoBehaviour {
    public float cooldown = 4f, cdAdd, cdMultiplier = 1f, counter = 100f, sinceBlock = 100f;
    public const float BlockTime = 0.3f;
    public Action<BlockTrigger.BlockTriggerType> BlockAction;
    public Action<GameObject, Vector3, Vector3> BlockProjectileAction;
    private CharacterData data;

    internal void ResetToTemplate() { cdAdd = 0f; }

    public float Cooldown() => (cooldown + cdAdd) * cdMultiplier;
    public bool IsBlocking() => sinceBlock < BlockTime;

    private void Update() {
        counter += TimeHandler.deltaTime;
        sinceBlock += TimeHandler.deltaTime;
        data = data ?? GetComponent<CharacterData>();
        if (data.input.shieldWasPressed) TryBlock();
    }

    /// <summary>The block button: blocks only once the cooldown has passed and while not silenced.</summary>
    public bool TryBlock() {
        data = data ?? GetComponent<CharacterData>();
        if (data.dead || data.isSilenced || counter < Cooldown()) return false;
        counter = 0f;
        sinceBlock = 0f;
        BlockAction?.Invoke(BlockTrigger.BlockTriggerType.Default);
        return true;
    }
}

public class SilenceHandler : MonoBehaviour {
    private float silencedFor;
    private CharacterData data;

    public void RPCA_AddSilence(float time) {
        data = data ?? GetComponent<CharacterData>();
        silencedFor = Mathf.Max(silencedFor, time);
        data.isSilenced = silencedFor > 0f;
    }

    private void Update() {
        if (silencedFor <= 0f) return;
        silencedFor -= TimeHandler.deltaTime;
        if (silencedFor <= 0f) (data ?? GetComponent<CharacterData>()).isSilenced = false;
    }
}
