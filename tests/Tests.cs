/*
 * xUnit tests that drive the plugin through a fresh game each time. Game writes the config, adds
 * the Plugin, loads the game and starts a run; disposing it quits. Tests deal hits either through
 * Combat.OnDamage or through TakeDamage, step OrbManager time forward to see delayed bursts land,
 * and read the redirected console for traces and command replies. Parallel runs are turned off
 * because every Game shares one config file, the console writer and static plugin state.
 */
using GlacialPerforator;
using R2API;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The host's part, as the start does it, after writing the config file; disposing quits.
sealed class Game : IDisposable {
    public const string Config = "BepInEx/config/obdeza.glacialperforator.cfg";
    public readonly Run Run; public readonly StringWriter Log = new();
    public CharacterBody Player => Run.player;
    public Game(string config = "", string stage = "frozenwall") {
        // Output is redirected and the config is written before the Plugin exists, so the plugin
        // reads this config and its messages reach Log.
        System.Console.SetOut(Log); Directory.CreateDirectory("BepInEx/config"); File.WriteAllText(Config, config);
        new GameObject("BepInEx_Manager").AddComponent<Plugin>(); RoR2Application.Load(); Run = Run.Begin(stage);
    }
    public CharacterBody Spawn(GameObject master, float z, TeamIndex team = TeamIndex.Monster) {
        var summoned = new MasterSummon { masterPrefab = master, position = new Vector3(0, 0, z), teamIndexOverride = team }.Perform();
        // Single expects exactly one body whose master is the one just summoned.
        return Object.FindObjectsOfType<CharacterBody>().Single(b => b.master == summoned);
    }
    public CharacterBody Enemy(float z, TeamIndex team = TeamIndex.Monster) => Spawn(Visuals.Load<GameObject>("RoR2/Base/ElectricWorm/ElectricWormMaster.prefab"), z, team);
    public WormBodyPositions2 Worm(float z) => Spawn(GlacialPerforator.Worm.Master, z).GetComponent<WormBodyPositions2>();
    /// <summary>
    /// Counts live copies by the "(Clone)" suffix Unity gives to instantiated objects.
    /// </summary>
    public static int Count(string prefab) => Object.FindObjectsOfType<Transform>().Count(t => t.name == prefab + "(Clone)");
    public void Dispose() => RoR2Application.Quit();
}

public class Tests {
    static readonly Vector3 Ground = new(0, 0, 5);

    [Fact] public void Plugin_loads_with_a_boss_item_that_passes_the_catalog_check() {
        using var game = new Game();
        Assert.Equal(ItemTier.Boss, Plugin.Item.tier);
        Assert.Contains("CATALOG CHECK PASSED: yellow item, worm body/master, boss drop, and 2 worn display rule sets.", game.Log.ToString());
        // Exactly four of the written settings must end with a default value of false, true or 3.
        Assert.Equal(4, File.ReadAllLines(Game.Config).Count(l => l.EndsWith("= false") || l.EndsWith("= true") || l.EndsWith("= 3")));
    }

    // For 10 with proc coefficient 10: a chance of min(100, 10 * 10) percent.
    static void Hit(Game game, CharacterBody victim, Action<DamageInfo> change = null) {
        // change runs after the defaults are set, so each case changes only what it needs to.
        var info = new DamageInfo { attacker = game.Player.gameObject, damage = 10f, procCoefficient = 10f, position = victim.transform.position };
        change?.Invoke(info); Combat.OnDamage(new DamageReport(info, victim.healthComponent, info.damage));
    }

    [Fact] public void A_hit_erupts_a_burst_on_nearby_enemies_after_the_delay() {
        using var game = new Game(); game.Player.inventory.GiveItem(Plugin.Item, 2);
        CharacterBody victim = game.Enemy(10), near = game.Enemy(15), far = game.Enemy(17);
        // This goes through TakeDamage, the game's own path, rather than calling Combat.OnDamage
        // directly.
        victim.healthComponent.TakeDamage(new DamageInfo { attacker = game.Player.gameObject, damage = 10f, procCoefficient = 10f, position = victim.transform.position });
        // One warning appears at the victim's z of 10, scaled to 6.
        var warning = Object.FindObjectsOfType<EffectComponent>().Single().transform; Assert.Equal((6f, 10f), (warning.localScale.x, warning.position.z));
        // The burst has not landed after .34 seconds but has after .35.
        OrbManager.instance.Advance(.34f); Assert.Equal(2000f, near.healthComponent.health);
        OrbManager.instance.Advance(.01f);
        // The victim loses 10 from the hit plus 120 from the burst, 2000 to 1870. Near, 5 away,
        // takes 120. Far, 7 away, and the player are untouched.
        Assert.Equal(new[] { 1870f, 1880f, 2000f, 110f }, new[] { victim, near, far, game.Player }.Select(b => b.healthComponent.health));
        // Near is slowed for 3 seconds. Far gets nothing, and only one warning exists.
        Assert.Equal(3f, near.timedBuffs[RoR2Content.Buffs.Slow80]); Assert.Empty(far.timedBuffs); Assert.Equal(1, Game.Count("GlacialPerforatorWarning"));
    }

    [Fact] public void Hits_that_must_not_proc_do_not() {
        using var game = new Game(); var enemy = game.Enemy(10);
        Hit(game, enemy); game.Player.inventory.GiveItem(Plugin.Item);
        Hit(game, game.Enemy(10, TeamIndex.Player)); Hit(game, game.Enemy(10, TeamIndex.Neutral));
        // Every case here must not proc: a rejected hit, a bleed tick, the second half of delayed
        // damage, infinite damage, a proc coefficient of zero, and a chain that already carries
        // the plugin's proc.
        foreach (var change in new Action<DamageInfo>[] { i => i.rejected = true, i => i.dotIndex = DotController.DotIndex.Bleed, i => i.delayedDamageSecondHalf = true,
            i => i.damage = float.PositiveInfinity, i => i.procCoefficient = 0f, i => ProcTypeAPI.AddModdedProc(ref i.procChainMask, Plugin.Proc) }) Hit(game, enemy, change);
        // With the network server inactive, hits do not proc.
        NetworkServer.active = false; Hit(game, enemy); NetworkServer.active = true;
        // A proc coefficient of 1 gives a 10 percent chance.
        Assert.Equal(0, Game.Count("GlacialPerforatorWarning")); Assert.Equal(10f, Balance.RollChance(1f));
        // With the attacker destroyed before the delay ends, the queued burst does no damage.
        Hit(game, enemy); Object.Destroy(game.Player.gameObject); OrbManager.instance.Advance(1f); Assert.Equal(2000f, enemy.healthComponent.health);
    }

    [Fact] public void LogActivations_traces_procs_and_worm_attacks() {
        foreach (var on in new[] { true, false }) {
            using var game = new Game("[Debug]\nLogActivations = " + on); game.Player.inventory.GiveItem(Plugin.Item, 2);
            // One item-carrying hit and one worm impact, so both traces can be checked.
            Hit(game, game.Enemy(10)); game.Worm(30).OnEnterSurface(Ground, Vector3.up);
            Assert.Equal(on, game.Log.ToString().Contains("Perforator proc: CommandoBody(Clone), stacks=2, damage=120"));
            Assert.Equal(on, game.Log.ToString().Contains("Worm frost attack"));
        }
    }

    [Fact] public void A_Glacial_Worm_crashing_in_erupts_frost_and_throws_snowballs() {
        using var game = new Game(); var worm = game.Worm(20); worm.OnEnterSurface(Ground, Vector3.up);
        // The worm's warning is scaled to 13.
        Assert.Equal(13f, Object.FindObjectsOfType<EffectComponent>().Single(e => e.name == "GlacialWormWarning(Clone)").transform.localScale.x);
        OrbManager.instance.Advance(.89f); Assert.Equal(110f, game.Player.healthComponent.health);
        // The frost burst lands at .9 seconds, taking the player from 110 to 90 and slowing them
        // for 3 seconds.
        OrbManager.instance.Advance(.01f); Assert.Equal(90f, game.Player.healthComponent.health); Assert.Equal(3f, game.Player.timedBuffs[RoR2Content.Buffs.Slow80]);
        // Leaving the surface throws six snowballs.
        worm.OnExitSurface(Ground, Vector3.up); Assert.Equal(6, Game.Count("GlacialWormSnowball"));
    }

    [Fact] public void Other_worms_and_a_Glacial_Worm_without_the_plugin_blast_at_once() {
        using var game = new Game(); var worm = game.Worm(20);
        // An Overloading Worm's native blast hits at once, with no time stepped forward.
        game.Enemy(20).GetComponent<WormBodyPositions2>().OnEnterSurface(Ground, Vector3.up); Assert.Equal(90f, game.Player.healthComponent.health);
        // Once the Plugin's object is destroyed, a Glacial Worm's impact also deals its damage at
        // once, 90 to 70.
        Object.Destroy(Object.FindObjectsOfType<Plugin>()[0].gameObject); worm.OnEnterSurface(Ground, Vector3.up); Assert.Equal(70f, game.Player.healthComponent.health);
    }

    [Fact] public void The_Glacial_Worm_drops_the_item_and_throws_snow() {
        using var game = new Game(); var snowball = game.Worm(20).meatballProjectile; var explosion = snowball.GetComponent<ProjectileImpactExplosion>();
        Assert.Equal(PickupCatalog.FindPickupIndex(Plugin.Item.itemIndex), Worm.Body.GetComponent<DeathRewards>().bossDropTable.GeneratePickup(new(2)).pickupIndex);
        Assert.StartsWith("GlacialWorm_", Worm.Body.GetComponentsInChildren<CharacterModel>()[0].baseRendererInfos[0].defaultMaterial.name);
        Assert.Equal((DamageType.SlowOnHit, false, false, 0), (snowball.GetComponent<ProjectileDamage>().damageType, explosion.fireChildren, explosion.applyDot, explosion.timedDebuffs.Count));
        // The snow is pale and close to grey: red above .5, and blue no more than .05 above red.
        var snow = explosion.impactEffect.GetComponentsInChildren<Renderer>()[0].sharedMaterials[0].GetColor("_Color"); Assert.True(snow.b - snow.r < .05f && snow.r > .5f);
        // The native Magma Worm's projectile keeps its burn, so the snowball changes affect only
        // the clone.
        Assert.True(Visuals.Load<GameObject>("RoR2/Base/MagmaWorm/MagmaWormBody.prefab").GetComponent<WormBodyPositions2>().meatballProjectile.GetComponent<ProjectileImpactExplosion>().applyDot);
    }

    [Fact] public void Without_snowballs_the_worm_throws_nothing() {
        using var game = new Game("[Worm]\nEnableSnowballs = false"); var worm = game.Worm(20);
        worm.OnEnterSurface(Ground, Vector3.up); worm.OnExitSurface(Ground, Vector3.up); Assert.Empty(Object.FindObjectsOfType<ProjectileController>());
    }

    /// <summary>
    /// Gathers the weights of Glacial cards in every Champions category of the run's pool.
    /// </summary>
    static int[] GlacialWeights(Game game) => game.Run.monsters.poolCategories.SelectMany(c => c.alwaysIncluded.Concat(c.includedIfConditionsMet).Concat(c.includedIfNoConditionsMet))
        .SelectMany(e => e.dccs.categories).Where(c => c.name == "Champions").SelectMany(c => c.cards).Where(c => c.spawnCard.name == "cscGlacialWorm").Select(c => c.selectionWeight).ToArray();

    [Fact] public void Glacial_Worms_join_Rallypoint_Delta_at_three_times_the_Overloading_Worm_weight() {
        // The frozenwall Overloading card has weight 1; times the multiplier of 3, that gives 3.
        using var game = new Game(); Assert.Equal(new[] { 3 }, GlacialWeights(game));
    }

    [Fact] public void Spawn_rules_follow_the_stage_and_the_config() {
        // Both damp cave DCCS hold an Overloading card of weight 2, and with no multiplier each
        // yields 2.
        using (var game = new Game(stage: "dampcavesimple")) Assert.Equal(new[] { 2, 2 }, GlacialWeights(game));
        using (var game = new Game(stage: "golemplains")) Assert.Empty(GlacialWeights(game));
        using (var game = new Game("[Worm]\nEnableNaturalSpawns = false")) Assert.Empty(GlacialWeights(game));
        // A configured 25 yields a weight of 10 from frozenwall's weight of 1.
        using (var game = new Game("[Worm]\nRallypointDeltaWeightMultiplier = 25")) Assert.Equal(new[] { 10 }, GlacialWeights(game));
    }

    /// <summary>
    /// Output ends with a newline, so the second-to-last piece is the last line printed.
    /// </summary>
    static string Spawn(Game game) { RoR2.Console.Submit(game.Player, "glacial_spawn"); return game.Log.ToString().Split('\n')[^2]; }

    [Fact] public void Glacial_spawn_summons_a_worm_ahead_of_the_player() {
        using var game = new Game(); Spawn(game);
        Assert.EndsWith("Glacial Worm spawned ahead. This test spawn is not a teleporter encounter; use Tricorn to test its boss item.", Spawn(game));
        var worms = Object.FindObjectsOfType<CharacterBody>().Where(b => b.name == "GlacialWormBody(Clone)").ToArray();
        // With two calls, two worms exist, and the first stands at (0, 2, 35).
        Assert.Equal((2, new Vector3(0, 2, 35), TeamIndex.Monster), (worms.Length, worms[0].transform.position, worms[0].teamComponent.teamIndex));
    }

    [Fact] public void Glacial_spawn_refuses_without_ground_a_living_player_or_a_run() {
        // Standing at x = 90 and aiming down and away finds no terrain ahead.
        using var game = new Game(); game.Player.transform.position = new Vector3(90, 0, 0); game.Player.inputBank.aimDirection = new Vector3(1, -.5f, 0);
        Assert.EndsWith("no terrain ahead. Face an open area of the stage and try again.", Spawn(game));
        game.Player.healthComponent.health = 0; Assert.EndsWith("you must be alive in the run.", Spawn(game));
        Object.Destroy(game.Run); Assert.EndsWith("start a single-player run or host a multiplayer run first.", Spawn(game));
    }

    [Fact] public void Runalds_Band_and_AtG_Missile_craft_a_Glacial_Perforator() {
        using var game = new Game(); ItemDef ring = Visuals.Load<ItemDef>("RoR2/Base/ElementalRings/IceRing.asset"), missile = Visuals.Load<ItemDef>("RoR2/Base/Missile/Missile.asset");
        // The recipe works in either order, while two of the same ring give nothing.
        Assert.Equal((Plugin.Item, 1), CraftableCatalog.Craft(ring, missile)); Assert.Equal((Plugin.Item, 1), CraftableCatalog.Craft(missile, ring));
        Assert.Equal((null, 0), CraftableCatalog.Craft(ring, ring));
    }
}
