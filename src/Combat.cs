/*
 * Runs on the server after damage lands. It filters out hits that must not proc, rolls a chance
 * scaled by the hit's proc coefficient, and queues a frost burst orb at the hit position. Queue
 * takes the radius, delay, coefficient and a worm flag, so callers can vary the burst; the flag
 * picks which warning effect is shown. The orb shows its warning for the delay, then fires a blast
 * with no falloff and applies a timed slow to each distinct living body hit.
 */
using R2API;
using RoR2;
using RoR2.Orbs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace GlacialPerforator;

internal static class Combat {
    internal static void OnDamage(DamageReport report) {
        if (!NetworkServer.active || report?.damageInfo == null || !Plugin.Item || !OrbManager.instance) return;
        var info = report.damageInfo; var body = report.attackerBody;
        // Skips self-hits, same-team and neutral victims, and rejected damage. It also skips the
        // second half of delayed damage, damage-over-time ticks, and zero or non-finite damage or
        // coefficients. Hits already carrying this item's proc are skipped too.
        if (!body || !body.inventory || !report.victim || !report.victimBody || body == report.victimBody ||
            report.attackerTeamIndex == report.victimTeamIndex || report.victimTeamIndex == TeamIndex.Neutral ||
            info.rejected || info.delayedDamageSecondHalf || info.dotIndex != DotController.DotIndex.None ||
            !Balance.PositiveFinite(report.damageDealt) || !Balance.PositiveFinite(info.procCoefficient) || ProcTypeAPI.HasModdedProc(info.procChainMask, Plugin.Proc)) return;

        int count = body.inventory.GetItemCountEffective(Plugin.Item);
        float damage = Balance.Damage(info.damage, count);
        // With zero stacks, Damage returns 0 and the method exits before rolling. CheckRoll takes
        // a percent, so a hit with coefficient 1 rolls at 10 percent.
        if (damage <= 0f || !Util.CheckRoll(Balance.RollChance(info.procCoefficient), body.master)) return;

        // The copied mask gets this item's proc, so damage from the burst fails the check above
        // and cannot trigger another burst.
        var mask = info.procChainMask; ProcTypeAPI.AddModdedProc(ref mask, Plugin.Proc);
        Queue(body.gameObject, report.attackerTeamIndex, info.position, damage, info.crit, mask, Balance.Radius, Balance.Delay, Balance.ProcCoefficient, false);
        Plugin.Trace("Perforator proc: " + body.name + ", stacks=" + count + ", damage=" + damage);
    }

    internal static void Queue(GameObject attacker, TeamIndex team, Vector3 position, float damage, bool crit, ProcChainMask mask, float radius, float delay, float coefficient, bool worm) {
        if (!NetworkServer.active || !OrbManager.instance || !Balance.PositiveFinite(damage)) return;
        OrbManager.instance.AddOrb(new FrostBurstOrb { origin = position, attacker = attacker, team = team, damage = damage, crit = crit, mask = mask, radius = radius, delay = delay, coefficient = coefficient, worm = worm });
    }
}

internal sealed class FrostBurstOrb : Orb {
    internal GameObject attacker; internal TeamIndex team; internal float damage, radius, delay, coefficient; internal bool crit, worm; internal ProcChainMask mask;
    /// <summary>
    /// Guards OnArrival so that each orb bursts at most once.
    /// </summary>
    bool fired;
    /// <summary>
    /// The orb's duration is the delay, so the burst comes that many seconds after queuing, while
    /// the warning effect is on screen.
    /// </summary>
    public override void Begin() { duration = delay; if (NetworkServer.active) EffectManager.SpawnEffect(worm ? Effects.WormWarning : Effects.ItemWarning, new EffectData { origin = origin, scale = radius }, true); }
    public override void OnArrival() {
        if (fired || !NetworkServer.active) return; fired = true;
        // If the attacker object is gone by arrival, no blast is fired.
        if (!attacker) return;
        EffectManager.SpawnEffect(Effects.Burst, new EffectData { origin = origin, scale = radius }, true);
        var result = new BlastAttack { attacker = attacker, inflictor = attacker, teamIndex = team, position = origin, baseDamage = damage, crit = crit, radius = radius, baseForce = 0f, procCoefficient = coefficient, procChainMask = mask, damageColorIndex = DamageColorIndex.Bleed, damageType = DamageType.Generic, falloffModel = BlastAttack.FalloffModel.None, attackerFiltering = AttackerFiltering.NeverHitSelf }.Fire();
        // A body hit through several hurtboxes shares one health component, so it is slowed only
        // once.
        HashSet<HealthComponent> seen = new();
        if (result.hitPoints == null) return;
        foreach (var hit in result.hitPoints) {
            var target = hit.hurtBox ? hit.hurtBox.healthComponent : null;
            if (target && target.alive && target.body && seen.Add(target)) target.body.AddTimedBuff(RoR2Content.Buffs.Slow80, Balance.SlowDuration);
        }
    }
}
