using UnityEngine;

namespace RedRisingCards.Effects
{
    // Empowers a bullet as it leaves the muzzle: a harder hit, faster travel and a wider trail. The
    // multipliers are read at the muzzle, so the bullet's shape doesn't matter.
    internal static class BooksShots
    {
        // @speed is the card's multiplier over the travel the bullet was spawned with;
        // @size widens the beam-type sprite.
        internal static void Empower(GameObject bullet, float damage, float speed, float size)
        {
            ProjectileHit hit = bullet.GetComponent<ProjectileHit>();
            // @damage multiplies the bullet's existing damage, so 1 leaves it unchanged and 0
            // makes it harmless.
            if (hit != null) hit.damage *= damage;

            MoveTransform move = bullet.GetComponent<MoveTransform>();
            if (move != null && !Mathf.Approximately(speed, 1f))
            {
                Vector3 worldForce = move.worldForce;
                // A velocity that is almost zero is left alone. The bullet's own forces are scaled
                // below either way.
                if (move.velocity.sqrMagnitude > 0.01f)
                {
                    // Scale only the travel the gun put in — keep whatever ballistics the bullet already owns.
                    move.velocity = (move.velocity - worldForce) * speed + worldForce;
                }
                move.localForce *= speed;
            }

            RayCastTrail trail = bullet.GetComponent<RayCastTrail>();
            // Added rather than multiplied, so every empowered shot gains the same width whatever
            // its base size.
            if (trail != null) trail.extraSize += size;
        }
    }
}
