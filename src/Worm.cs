/*
 * Builds the Glacial Worm and fits it into the game. Register clones the Overloading Worm's body
 * and master, gives them frost looks, a glacial boss drop table, an impact blast and, if asked, a
 * snowball projectile, then registers both clones. If natural spawns are on, it copies the
 * Overloading Worm's spawn card onto the new master and subscribes AddCards, which sets a Glacial
 * card beside each Overloading card of every stage pool. The Harmony prefix FrostAttack picks out
 * Glacial Worms by their name token and swaps their native impact blast for a queued, delayed
 * frost burst. Register has to run before a stage starts, and Unregister drops the director
 * handler.
 */
using HarmonyLib;
using R2API;
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GlacialPerforator;

internal static class Worm {
    internal const string NameToken = "GLACIAL_WORM_BODY_NAME";
    internal static GameObject Body, Master; internal static GlacialDropTable DropTable; internal static CharacterSpawnCard Card, Overloading;
    /// <summary>
    /// Set by Register and then read by AddCards each time a stage's pool is built.
    /// </summary>
    static int rallypointMultiplier;

    internal static void Register(bool naturalWorms, int rallypointMultiplier, bool snowballs) {
        Body = PrefabAPI.InstantiateClone(Visuals.Load<GameObject>("RoR2/Base/ElectricWorm/ElectricWormBody.prefab"), "GlacialWormBody", true);
        // This token is also the marker FrostAttack checks to tell a Glacial Worm from other
        // worms.
        Body.GetComponent<CharacterBody>().baseNameToken = NameToken; LanguageAPI.Add(NameToken, "Glacial Worm");
        Visuals.FrostModel(Body, true); Visuals.NeutralWormEnvironment(Body);
        DropTable = ScriptableObject.CreateInstance<GlacialDropTable>(); Body.GetComponent<DeathRewards>().bossDropTable = DropTable;
        // The native impact blast is switched on so that FireImpactBlastAttack runs and
        // FrostAttack can replace it. Meatballs are thrown only when snowballs are enabled.
        var positions = Body.GetComponent<WormBodyPositions2>(); positions.shouldFireBlastAttackOnImpact = true; positions.shouldFireMeatballsOnImpact = snowballs;
        if (snowballs) { Snowballs.Register(); positions.meatballProjectile = Snowballs.Projectile; }
        Master = PrefabAPI.InstantiateClone(Visuals.Load<GameObject>("RoR2/Base/ElectricWorm/ElectricWormMaster.prefab"), "GlacialWormMaster", true); Master.GetComponent<CharacterMaster>().bodyPrefab = Body;
        // The || short-circuits, so the master is never added if the body is refused. Throwing
        // stops Register before any spawn card or handler is set up.
        if (!ContentAddition.AddBody(Body) || !ContentAddition.AddMaster(Master)) throw new InvalidOperationException("Glacial Worm registration failed.");
        // With natural spawns off, Card and Overloading stay null and AddCards is never
        // subscribed.
        if (!naturalWorms) return;
        Overloading = Visuals.Load<CharacterSpawnCard>("RoR2/Base/ElectricWorm/cscElectricWorm.asset");
        // The copy keeps the native card's settings without changing the native asset. The name is
        // what lets its cards be found later in a pool.
        Card = UnityEngine.Object.Instantiate(Overloading); Card.name = "cscGlacialWorm"; Card.prefab = Master;
        // The handler is subscribed last, once Card and the multiplier are both in place.
        Worm.rallypointMultiplier = rallypointMultiplier; DirectorAPI.MonsterActions += AddCards;
    }
    internal static void Unregister() => DirectorAPI.MonsterActions -= AddCards;

    // Beside each Overloading Worm card of the stage's pool, in its category, a Glacial Worm card.
    static void AddCards(DccsPool pool, List<DirectorAPI.DirectorCardHolder> dissonance, DirectorAPI.StageInfo stage) {
        // For example, on Rallypoint Delta with a multiplier of 3, an Overloading card of weight 1
        // gets a Glacial card of weight 3. On every other stage the weight is copied unchanged.
        int multiplier = stage.stage == DirectorAPI.Stage.RallypointDelta ? rallypointMultiplier : 1;
        // All three entry lists of every pool category are searched, so conditional DCCS count
        // too. A stage whose two DCCS both hold the Overloading Worm gets two Glacial cards.
        foreach (var dccs in pool.poolCategories.SelectMany(c => c.alwaysIncluded.Concat(c.includedIfConditionsMet).Concat(c.includedIfNoConditionsMet)).Select(e => e.dccs))
            for (int i = 0; i < dccs.categories.Length; i++)
                foreach (var card in dccs.categories[i].cards.Where(c => c.spawnCard == Overloading).ToArray())
                    dccs.AddCard(i, new DirectorCard { spawnCard = Card, selectionWeight = card.selectionWeight * multiplier, minimumStageCompletions = card.minimumStageCompletions, spawnDistance = card.spawnDistance, preventOverhead = card.preventOverhead });
    }

    // Where a Glacial Worm crashes into the ground, a delayed frost burst instead of the native blast.
    [HarmonyPatch(typeof(WormBodyPositions2), "FireImpactBlastAttack")]
    static class FrostAttack {
        static bool Prefix(WormBodyPositions2 __instance, Vector3 impactPosition) {
            // A missing body or a different name token returns true, so the game's own blast runs
            // for those worms.
            var body = __instance.GetComponent<CharacterBody>(); if (!body || body.baseNameToken != NameToken) return true;
            float damage = body.damage * __instance.blastAttackDamageCoefficient;
            // Crit is rolled once, at impact, from the body's crit chance and its master's luck.
            Combat.Queue(__instance.gameObject, body.teamComponent.teamIndex, impactPosition, damage, Util.CheckRoll(body.crit, body.master), default, Balance.WormRadius, Balance.WormDelay, __instance.blastAttackProcCoefficient, true);
            Plugin.Trace("Worm frost attack: " + body.name + ", damage=" + damage);
            // Returning false skips the native blast entirely.
            return false;
        }
    }
}
