// Stand-in for the game's weapons and bullets: WeaponHandler, Gun, GunAmmo and a bullet made of
// MoveTransform (flight), RayCastTrail (contact casts) and ProjectileHit (hits and damage).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Turns fire input into bullets. WeaponHandler aims the gun along the input and calls Gun.Attack,
/// which returns false unless the gun is ready (or forced) and GunAmmo gives a shot. It then spawns
/// max(1, numberOfProjectiles) bullet objects and copies its stats onto each in
/// ApplyProjectileStats, so with every multiplier at 1 a bullet deals 55 damage and flies at 60.
/// Each frame MoveTransform moves the bullet, and RayCastTrail casts over the distance just moved
/// and passes the first contact it does not skip to ProjectileHit.Hit. RPCA_DoHit then hurts and
/// pushes an unblocked player, bounces a bullet that met no player while reflects remain, and
/// otherwise destroys it.
/// </summary>
public class WeaponHandler : MonoBehaviour {
    public Gun gun;
    private CharacterData data;
    private bool charging;

    // Fire input: a press attacks at once; a charge gun attacks on the release.
    private void Update() {
        data = data ?? GetComponent<CharacterData>();
        if (data.dead || gun == null) return;
        Vector3 aim = data.input.aimDirection.sqrMagnitude > 0.01f ? data.input.aimDirection : data.input.lastAimDirection;
        gun.transform.rotation = Quaternion.LookRotation(aim.normalized, Vector3.forward);
        if (data.isSilenced || data.isStunned) { charging = false; return; }
        if (gun.useCharge) {
            if (data.input.shootWasPressed) charging = true;
            if (charging && data.input.shootWasReleased) { charging = false; Attack(); }
        } else if (data.input.shootWasPressed) {
            Attack();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Attack() {
        gun.Attack(0f, false, 1f, 1f, true);
    }
}

public class Gun : MonoBehaviour {
    public const float BaseDamage = 55f, BaseSpeed = 60f, BaseBulletGravity = 20f, BaseForce = 1500f;
    public Player player;
    public Transform shootPosition;
    public float damage = 1f, bulletDamageMultiplier = 1f, attackSpeed = 0.3f, attackSpeedMultiplier = 1f;
    public float projectileSpeed = 1f, gravity = 1f, drag, knockback = 1f, size, speedMOnBounce = 1f;
    public float timeBetweenBullets, sinceAttack = 100f;
    public int reflects, bursts, numberOfProjectiles = 1;
    public bool ignoreWalls, useCharge, isReloading;
    public Color projectileColor = Color.black;
    public ObjectsToSpawn[] objectsToSpawn = new ObjectsToSpawn[0];
    public Holdable holdable;
    public Action<GameObject> ShootPojectileAction;
    private Vector3 forceShootDir;

    internal void ResetToTemplate() { damage = bulletDamageMultiplier = attackSpeed = projectileSpeed = gravity = knockback = 1f; size = 0f; projectileColor = Color.black; }

    private void Update() { sinceAttack += TimeHandler.deltaTime; }

    public bool IsReady(float readuIn = 0f) => sinceAttack + readuIn >= attackSpeed * attackSpeedMultiplier && !isReloading;

    // Fires when ready (or forced) and the ammo allows; damageM goes on unchanged to the bullet.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Attack(float charge, bool forceAttack = false, float damageM = 1f, float recoilM = 1f, bool useAmmo = true) {
        if (!forceAttack && !IsReady()) return false;
        GunAmmo ammo = GetComponentInChildren<GunAmmo>();
        if (useAmmo && ammo != null && !ammo.TryUse()) return false;
        sinceAttack = 0f;
        Vector3 dir = forceShootDir != Vector3.zero ? forceShootDir.normalized : shootPosition.forward;
        for (int i = 0; i < Math.Max(1, numberOfProjectiles); i++) {
            GameObject bullet = SpawnBullet(dir);
            ApplyProjectileStats(bullet, numberOfProjectiles, damageM, 0f);
            ShootPojectileAction?.Invoke(bullet);
        }
        return true;
    }

    private GameObject SpawnBullet(Vector3 dir) {
        var obj = new GameObject("Bullet_Base(Clone)");
        obj.layer = 11;
        obj.transform.position = shootPosition.position;
        obj.transform.rotation = Quaternion.LookRotation(dir, Vector3.forward);
        obj.AddComponent<PhotonView>();
        obj.AddComponent<MoveTransform>();
        obj.AddComponent<RayCastTrail>();
        obj.AddComponent<ProjectileHit>();
        return obj;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyProjectileStats(GameObject obj, int numOfProj = 1, float damageM = 1f, float randomSeed = 0f) {
        var hit = obj.GetComponent<ProjectileHit>();
        hit.ownPlayer = player;
        hit.ownWeapon = gameObject;
        hit.damage = BaseDamage * damage * bulletDamageMultiplier * damageM;
        hit.force = BaseForce * knockback;
        hit.dealDamageMultiplierr = 1f;
        hit.hasControl = player.data.view == null || player.data.view.IsMine;
        hit.reflects = reflects;
        var trail = obj.GetComponent<RayCastTrail>();
        trail.extraSize = size;
        trail.teamID = player.teamID;
        trail.ignoredRig = player.GetComponent<Rigidbody2D>();
        if (ignoreWalls) trail.mask = trail.ignoreWallsMask;
        var move = obj.GetComponent<MoveTransform>();
        move.velocity = obj.transform.forward * BaseSpeed * projectileSpeed;
        move.gravity = BaseBulletGravity * gravity;
        move.drag = drag;
    }
}

public class GunAmmo : MonoBehaviour {
    public int maxAmmo = 3, currentAmmo = 3;
    public float reloadTime = 2f, reloadTimeMultiplier = 1f;
    private float reloadLeft;

    internal bool TryUse() {
        if (currentAmmo <= 0) return false;
        currentAmmo--;
        if (currentAmmo == 0) reloadLeft = reloadTime * reloadTimeMultiplier;
        return true;
    }

    private void Update() {
        if (currentAmmo > 0 || reloadLeft <= 0f) return;
        reloadLeft -= TimeHandler.deltaTime;
        if (reloadLeft <= 0f) ReloadAmmo(true);
    }

    public void ReloadAmmo(bool playSound = true) { currentAmmo = maxAmmo; reloadLeft = 0f; }
}

public class Holdable : MonoBehaviour { public Player holder; }

public class ObjectsToSpawn { public GameObject AddToProjectile; }
public class RayHitDrill : MonoBehaviour { public float metersOfDrilling; }
public class ProjectileHitSurface : MonoBehaviour { }
public class Unparent : MonoBehaviour { public Transform parent; }
public class SFPolygon : MonoBehaviour { }

public class MoveTransform : MonoBehaviour {
    public Vector3 velocity, localForce, worldForce;
    public float gravity = Gun.BaseBulletGravity, drag;

    private void Update() {
        float dt = TimeHandler.deltaTime;
        velocity += (Vector3.down * gravity + worldForce + transform.rotation * localForce) * dt;
        if (drag > 0f) velocity *= Mathf.Max(0f, 1f - drag * dt);
        transform.position += velocity * dt;
        if (velocity.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(velocity, Vector3.forward);
    }
}

public class HitInfo {
    public Vector2 point, normal;
    public Transform transform;
    public Collider2D collider;
}

public class RayCastTrail : MonoBehaviour {
    public LayerMask mask = (1 << 0) | (1 << PlayerManager.PlayerLayer);
    public LayerMask playerMask = 1 << PlayerManager.PlayerLayer;
    public LayerMask ignoreWallsMask = 1 << PlayerManager.PlayerLayer;
    public int teamID = -1;
    public float size = 0.1f, extraSize;
    private float timeAtSpawn;
    private Vector3 lastPos;
    internal Rigidbody2D ignoredRig;
    private ProjectileHit hit;
    private bool blocked;

    private void Awake() { timeAtSpawn = Time.time; lastPos = transform.position; }

    public bool WasBlocked() => blocked;

    // Casts from the last position to the new one; the first contact that is not the shooter
    // is a hit.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() {
        hit = hit ?? GetComponent<ProjectileHit>();
        Vector2 from = lastPos, to = transform.position;
        lastPos = transform.position;
        Vector2 step = to - from;
        if (step.sqrMagnitude < 1e-8f || hit == null) return;
        foreach (RaycastHit2D h in CastAll(from, step, size + extraSize)) {
            Player p = h.transform.GetComponentInParent<Player>();
            if (p != null && (p == hit.ownPlayer && Time.time - timeAtSpawn < 0.25f || ignoredRig != null && h.rigidbody == ignoredRig)) continue;
            if (p != null && p.data.dead) continue;
            blocked = p != null && p.data.block.IsBlocking();
            hit.Hit(new HitInfo { point = h.point, normal = h.normal, transform = h.transform, collider = h.collider }, false);
            return;
        }
    }

    // Terrain is met by a thin ray; players by a cast of the bullet's size.
    private List<RaycastHit2D> CastAll(Vector2 from, Vector2 step, float radius) {
        var buffer = new RaycastHit2D[16];
        var list = new List<RaycastHit2D>();
        int n = Physics2D.RaycastNonAlloc(from, step, buffer, step.magnitude, mask & ~playerMask);
        for (int i = 0; i < n; i++) if (!buffer[i].collider.isTrigger) list.Add(buffer[i]);
        n = Physics2D.CircleCastNonAlloc(from, radius, step, buffer, step.magnitude, mask & playerMask);
        for (int i = 0; i < n; i++) if (!buffer[i].collider.isTrigger) list.Add(buffer[i]);
        list.Sort((x, y) => x.distance.CompareTo(y.distance));
        return list;
    }
}

public class ProjectileHit : MonoBehaviour {
    public float damage = 55f, force = 1500f, dealDamageMultiplierr = 1f, sinceReflect = 100f;
    public Player ownPlayer;
    public GameObject ownWeapon;
    public bool unblockable, isAllowedToSpawnObjects = true, sendCollisions = true;
    public int reflects;
    public PhotonView view;
    internal bool hasControl = true;
    private readonly List<HealthHandler> playersHit = new List<HealthHandler>();

    private void Awake() { view = GetComponent<PhotonView>(); }
    private void Update() { sinceReflect += TimeHandler.deltaTime; }

    public void AddPlayerToHeld(HealthHandler health) { if (!playersHit.Contains(health)) playersHit.Add(health); }
    public void RemoveOwnPlayerFromPlayersHit() { if (ownPlayer != null) playersHit.Remove(ownPlayer.data.healthHandler); }

    // A contact: works out whom it touched and whether that one blocks, then the hit itself.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hit(HitInfo hit, bool forceCall = false) {
        Player target = hit.transform != null ? hit.transform.GetComponentInParent<Player>() : null;
        int viewID = target != null ? target.data.view.ViewID : -1;
        bool wasBlocked = target != null && !unblockable && target.data.block.IsBlocking();
        Vector2 vel = GetComponent<MoveTransform>()?.velocity ?? Vector3.zero;
        if (wasBlocked) target.data.block.BlockProjectileAction?.Invoke(gameObject, transform.forward, hit.point);
        RPCA_DoHit(hit.point, hit.normal, vel, viewID, -1, wasBlocked);
    }

    // Damages and pushes an unblocked player, then ends the bullet (a wall may bounce it).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_DoHit(Vector2 hitPoint, Vector2 hitNormal, Vector2 vel, int viewID, int colliderID, bool wasBlocked) {
        PhotonView targetView = viewID != -1 ? PhotonView.Find(viewID) : null;
        HealthHandler health = targetView != null ? targetView.GetComponent<HealthHandler>() : null;
        if (health != null && !wasBlocked && !playersHit.Contains(health)) {
            Vector2 dir = vel.sqrMagnitude > 0f ? vel.normalized : Vector2.right;
            health.CallTakeDamage(dir * damage * dealDamageMultiplierr, hitPoint, ownWeapon, ownPlayer, true);
            health.CallTakeForce(dir * force, ForceMode2D.Impulse, false, false, 0f);
        }
        if (health == null && reflects > 0 && !wasBlocked) {
            reflects--;
            sinceReflect = 0f;
            var move = GetComponent<MoveTransform>();
            move.velocity = Vector2.Reflect(vel, hitNormal);
            transform.position = hitPoint + hitNormal * 0.05f;
            return;
        }
        UnityEngine.Object.Destroy(gameObject);
    }
}
