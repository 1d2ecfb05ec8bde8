/*
 * Clones the Magma Worm's meatball into a networked snowball projectile with a snow-styled ghost
 * and impact, then registers both. The explosion is stripped of child projectiles, damage over
 * time, timed debuffs and extra effects, and its damage type becomes slow-on-hit. A missing native
 * ghost or impact aborts registration with an exception.
 */
using System;
using RoR2;
using RoR2.Projectile;
using R2API;
using UnityEngine;

namespace GlacialPerforator;

internal static class Snowballs {
    internal static GameObject Projectile, Ghost, Impact;
    internal static void Register() {
        Projectile = PrefabAPI.InstantiateClone(Visuals.Load<GameObject>("RoR2/Base/MagmaWorm/MagmaWormBody.prefab").GetComponent<WormBodyPositions2>().meatballProjectile, "GlacialWormSnowball", true);
        var controller = Projectile.GetComponent<ProjectileController>();
        var native = controller.ghostPrefab;
        // The native ghost may be set only as an address, so it is loaded from the runtime key
        // when the direct prefab is empty.
        if (!native && controller.ghostPrefabAddress != null && controller.ghostPrefabAddress.RuntimeKeyIsValid()) native = Visuals.Load<GameObject>(controller.ghostPrefabAddress.RuntimeKey);
        if (!native) throw new InvalidOperationException("Native worm meatball ghost missing.");
        Ghost = PrefabAPI.InstantiateClone(native, "GlacialWormSnowballGhost", false); Visuals.SnowModel(Ghost);
        // With the address cleared, the cloned ghost becomes the projectile's only ghost
        // reference.
        controller.ghostPrefab = Ghost; controller.ghostPrefabAddress = null; controller.startSound = "";

        var explosion = Projectile.GetComponent<ProjectileImpactExplosion>();
        if (!explosion.impactEffect) throw new InvalidOperationException("Native worm meatball impact missing.");
        Impact = PrefabAPI.InstantiateClone(explosion.impactEffect, "GlacialWormSnowballImpact", false); Visuals.SnowModel(Impact);
        if (!ContentAddition.AddEffect(Impact)) throw new InvalidOperationException("Snowball impact registration failed.");
        Projectile.GetComponent<ProjectileDamage>().damageType = DamageType.SlowOnHit;
        // Of the explosion's visuals, only the cloned impact effect is kept.
        explosion.impactEffect = Impact; explosion.expiredEffect = null; explosion.explosionEffect = null; explosion.blastImpactEffect = null;
        explosion.fireChildren = false; explosion.childrenProjectilePrefab = null; explosion.childrenCount = 0;
        explosion.applyDot = false; explosion.dotIndex = DotController.DotIndex.None; explosion.timedDebuffs?.Clear();
        if (!ContentAddition.AddProjectile(Projectile)) throw new InvalidOperationException("Snowball projectile registration failed.");
    }
}
