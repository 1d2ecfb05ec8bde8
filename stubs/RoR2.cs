// Stand-in for Risk of Rain 2 (plain): the members Glacial Perforator, its Worm and the start use.
using R2API;
using RoR2.Orbs;
using RoR2.Projectile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace RoR2 {
public enum ItemIndex { None = -1 }
public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier }
public enum ItemTag { Damage, Utility }
public enum BodyIndex { None = -1 }
public enum TeamIndex { None = -1, Neutral, Player, Monster }
public enum DamageColorIndex { Default, Bleed }
public enum DamageType { Generic, SlowOnHit }
public enum AttackerFiltering { Default, NeverHitSelf }
public enum IngredientTypeIndex { Item, Equipment }
public enum ConVarFlags { None, SenderMustBeServer }
public record struct PickupIndex(int value) { public static readonly PickupIndex none = new(-1); }
public struct UniquePickup(PickupIndex pickupIndex) { public PickupIndex pickupIndex = pickupIndex; }
public struct ProcChainMask { internal ulong modded; }
public class Xoroshiro128Plus { public Xoroshiro128Plus(ulong seed) { } }
public struct LayerIndex { public int intVal; public int mask => 1 << intVal; public static readonly LayerIndex world = new() { intVal = 11 }; }

public class ItemTierDef : ScriptableObject { public ItemTier tier; }
public class ItemDef : ScriptableObject {
    public string nameToken, pickupToken, descriptionToken, loreToken; internal ItemTierDef _itemTierDef;
    public ItemTier tier => _itemTierDef ? _itemTierDef.tier : ItemTier.NoTier;
    public bool canRemove; public ItemTag[] tags; public Sprite pickupIconSprite; public GameObject pickupModelPrefab;
    public AssetReference pickupIconSpriteReference, pickupModelReference; public ItemIndex itemIndex = ItemIndex.None;
}
public class BuffDef : ScriptableObject { }
public static class RoR2Content { public static class Buffs { public static readonly BuffDef Slow80 = new() { name = "bdSlow80" }; } }

public static class ItemCatalog { internal static ItemDef[] items; }
public static class BodyCatalog {
    internal static GameObject[] bodies;
    public static IEnumerable<GameObject> allBodyPrefabs => bodies;
    public static BodyIndex FindBodyIndex(string name) => (BodyIndex)Array.FindIndex(bodies, b => b.name == name);
}
public static class MasterCatalog {
    public record struct MasterIndex(int value) { public static readonly MasterIndex none = new(-1); }
    internal static GameObject[] masters;
    public static MasterIndex FindMasterIndex(string name) => new(Array.FindIndex(masters, m => m.name == name));
}
public static class PickupCatalog { public static PickupIndex FindPickupIndex(ItemIndex item) => item >= 0 && (int)item < ItemCatalog.items.Length ? new((int)item) : PickupIndex.none; }
public static class CraftableCatalog {
    internal static CraftableDef[] craftables;
    // What these items make: the recipe whose item ingredients are exactly these, in any order.
    public static (ItemDef pickup, int count) Craft(params ItemDef[] items) {
        foreach (var craftable in craftables) foreach (var recipe in craftable.recipes) {
            var left = items.ToList();
            if (recipe.ingredients.All(i => i.type == IngredientTypeIndex.Item && left.Remove(i.pickup)) && left.Count == 0) return (craftable.pickup, recipe.amountToDrop);
        }
        return (null, 0);
    }
}
public static class RoR2Application {
    public static event Action onLoad;
    // Catalogs from native content and what mods added, then onLoad.
    public static void Load() {
        ItemCatalog.items = NativeContent.All<ItemDef>().Concat(ContentAddition.items).ToArray();
        for (int i = 0; i < ItemCatalog.items.Length; i++) ItemCatalog.items[i].itemIndex = (ItemIndex)i;
        BodyCatalog.bodies = NativeContent.All<GameObject>().Where(g => g.GetComponent<CharacterBody>()).Concat(ContentAddition.bodies).ToArray();
        MasterCatalog.masters = NativeContent.All<GameObject>().Where(g => g.GetComponent<CharacterMaster>()).Concat(ContentAddition.masters).ToArray();
        CraftableCatalog.craftables = ContentAddition.craftables.ToArray();
        onLoad?.Invoke();
    }
    // Every object is destroyed (OnDestroy runs); the next Load starts afresh, as a new process.
    public static void Quit() {
        foreach (var obj in Object.scene.ToArray()) Object.Destroy(obj);
        NetworkServer.active = false; ContentAddition.Clear(); NativeContent.assets = null;
    }
}

public class DamageInfo {
    public GameObject attacker, inflictor; public float damage, procCoefficient = 1f; public bool crit, rejected, delayedDamageSecondHalf; public Vector3 position;
    public ProcChainMask procChainMask; public DotController.DotIndex dotIndex = DotController.DotIndex.None; public DamageColorIndex damageColorIndex; public DamageType damageType;
}
public class DotController { public enum DotIndex { None = -1, Bleed, Burn } }
public class DamageReport {
    public DamageInfo damageInfo; public HealthComponent victim; public CharacterBody attackerBody, victimBody; public TeamIndex attackerTeamIndex = TeamIndex.None, victimTeamIndex; public float damageDealt;
    public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt) {
        this.damageInfo = damageInfo; this.victim = victim; this.damageDealt = damageDealt; victimBody = victim.body; victimTeamIndex = victimBody.teamComponent.teamIndex;
        attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null; if (attackerBody) attackerTeamIndex = attackerBody.teamComponent.teamIndex;
    }
}
public static class GlobalEventManager { public static event Action<DamageReport> onServerDamageDealt; internal static void ServerDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report); }
/// <summary>
/// The master argument is ignored, so luck never changes a roll, unlike the game's CheckRoll, which
/// rolls again by the master's luck.
/// </summary>
public static class Util { static readonly System.Random random = new(); public static bool CheckRoll(float percent, CharacterMaster master = null) => percent >= 100f || percent > 0f && random.NextDouble() * 100.0 < percent; }

public class TeamComponent : MonoBehaviour { public TeamIndex teamIndex; }
public class InputBankTest : MonoBehaviour { public Vector3 aimDirection; }
public class HurtBox : MonoBehaviour { public HealthComponent healthComponent => GetComponent<HealthComponent>(); }
public class DeathRewards : MonoBehaviour { public PickupDropTable bossDropTable; }
public class Inventory : MonoBehaviour {
    readonly Dictionary<ItemDef, int> items = new();
    public void GiveItem(ItemDef item, int count = 1) => items[item] = GetItemCountEffective(item) + count;
    public int GetItemCountEffective(ItemDef item) => items.TryGetValue(item, out var count) ? count : 0;
}
public class HealthComponent : MonoBehaviour {
    public float health = 100f;
    public bool alive => health > 0f;
    public CharacterBody body => GetComponent<CharacterBody>();
    // Health lost (double on a crit), then the server's hit reported.
    public void TakeDamage(DamageInfo info) {
        if (!alive || info.rejected) return;
        // Damage here is the raw number, doubled on a crit, with no armor, shield, barrier or
        // block, unlike the game, which applies those and multiplies a crit by the attacker's crit
        // multiplier.
        var dealt = info.crit ? info.damage * 2f : info.damage; health -= dealt;
        GlobalEventManager.ServerDamageDealt(new DamageReport(info, this, dealt));
    }
}
public class CharacterBody : MonoBehaviour {
    public string baseNameToken; public float damage = 12f, crit; public CharacterMaster master;
    public readonly Dictionary<BuffDef, float> timedBuffs = new();
    public Inventory inventory => master ? master.inventory : null;
    public HealthComponent healthComponent => GetComponent<HealthComponent>();
    public TeamComponent teamComponent => GetComponent<TeamComponent>();
    public InputBankTest inputBank => GetComponent<InputBankTest>();
    public Vector3 footPosition => transform.position;
    /// <summary>
    /// The buff is only recorded with its duration, which never counts down and changes no stats,
    /// unlike the game, where a timed buff expires.
    /// </summary>
    public void AddTimedBuff(BuffDef buff, float duration) => timedBuffs[buff] = duration;
}
public class CharacterMaster : MonoBehaviour {
    public GameObject bodyPrefab; public TeamIndex teamIndex;
    public Inventory inventory => GetComponent<Inventory>();
    public CharacterBody SpawnBody(Vector3 position, Quaternion rotation) {
        var body = Object.Instantiate(bodyPrefab).GetComponent<CharacterBody>(); body.master = this; body.transform.position = position; body.teamComponent.teamIndex = teamIndex; return body;
    }
}
public class MasterSummon {
    public GameObject masterPrefab, summonerBodyObject; public Vector3 position; public Quaternion rotation; public TeamIndex? teamIndexOverride; public bool? useAmbientLevel; public bool ignoreTeamMemberLimit;
    public CharacterMaster Perform() {
        var prefab = masterPrefab ? masterPrefab.GetComponent<CharacterMaster>() : null; if (!prefab || !prefab.bodyPrefab) return null;
        var master = Object.Instantiate(masterPrefab).GetComponent<CharacterMaster>(); master.teamIndex = teamIndexOverride ?? master.teamIndex; master.SpawnBody(position, rotation); return master;
    }
}

public class EffectData { public Vector3 origin; public float scale = 1f; }
public static class EffectManager {
    /// <summary>
    /// The transmit argument is ignored, unlike the game, where it decides whether the effect is
    /// sent to clients.
    /// </summary>
    public static void SpawnEffect(GameObject prefab, EffectData data, bool transmit) {
        var effect = Object.Instantiate(prefab); effect.transform.position = data.origin;
        if (effect.GetComponent<EffectComponent>() is { applyScale: true }) effect.transform.localScale = Vector3.one * data.scale;
    }
}
public class AkEvent : MonoBehaviour { }
public class RTPCController : MonoBehaviour { }
public class ObjectScaleCurve : MonoBehaviour { public float timeMax; }
public class EffectComponent : MonoBehaviour { public bool positionAtReferencedTransform, parentToReferencedTransform, applyScale; public string soundName; }
public class DestroyOnTimer : MonoBehaviour { public float duration; }
public class VFXAttributes : MonoBehaviour { public bool DoNotPool; }
public class BlastAttack {
    public GameObject attacker, inflictor; public TeamIndex teamIndex; public Vector3 position; public float baseDamage, radius, baseForce, procCoefficient = 1f; public bool crit;
    public ProcChainMask procChainMask; public DamageColorIndex damageColorIndex; public DamageType damageType; public FalloffModel falloffModel; public AttackerFiltering attackerFiltering;
    public enum FalloffModel { None, Linear, SweetSpot }
    public struct HitPoint { public HurtBox hurtBox; }
    public struct Result { public HitPoint[] hitPoints; }
    public Result Fire() {
        // Targets are live HurtBoxes within radius of their own transform, one per
        // HealthComponent; baseForce and falloffModel are ignored, so every target takes the full
        // baseDamage, unlike the game, which lowers damage with distance under Linear or SweetSpot
        // falloff.
        var hits = Object.FindObjectsOfType<HurtBox>().Where(h => h.healthComponent is { alive: true } health && (h.transform.position - position).sqrMagnitude <= radius * radius && health.body.teamComponent.teamIndex != teamIndex && !(attackerFiltering == AttackerFiltering.NeverHitSelf && h.gameObject == attacker))
            .GroupBy(h => h.healthComponent).Select(g => new HitPoint { hurtBox = g.First() }).ToArray();
        foreach (var hit in hits) hit.hurtBox.healthComponent.TakeDamage(new DamageInfo { attacker = attacker, inflictor = inflictor, damage = baseDamage, crit = crit, position = hit.hurtBox.transform.position, procCoefficient = procCoefficient, procChainMask = procChainMask, damageColorIndex = damageColorIndex, damageType = damageType });
        return new Result { hitPoints = hits };
    }
}
public class WormBodyPositions2 : MonoBehaviour {
    public GameObject meatballProjectile; public bool shouldFireMeatballsOnImpact = true, shouldFireBlastAttackOnImpact = true; public int meatballCount = 3;
    public float blastAttackRadius = 10f, blastAttackDamageCoefficient = 1f, blastAttackProcCoefficient = 1f, meatballDamageCoefficient = 1f;
    // Called by the host as the worm enters and leaves the ground.
    public void OnEnterSurface(Vector3 point, Vector3 normal) { if (shouldFireMeatballsOnImpact) FireMeatballs(point, normal); if (shouldFireBlastAttackOnImpact) FireImpactBlastAttack(point + normal); }
    public void OnExitSurface(Vector3 point, Vector3 normal) { if (shouldFireMeatballsOnImpact) FireMeatballs(point, normal); }
    void FireMeatballs(Vector3 point, Vector3 normal) { var body = GetComponent<CharacterBody>(); for (int i = 0; i < meatballCount; i++) ProjectileManager.instance.FireProjectile(meatballProjectile, point + normal, Quaternion.identity, gameObject, body.damage * meatballDamageCoefficient, 0f, Util.CheckRoll(body.crit, body.master)); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    void FireImpactBlastAttack(Vector3 impactPosition) {
        var body = GetComponent<CharacterBody>();
        new BlastAttack { attacker = gameObject, inflictor = gameObject, teamIndex = body.teamComponent.teamIndex, position = impactPosition, baseDamage = body.damage * blastAttackDamageCoefficient, crit = Util.CheckRoll(body.crit, body.master), radius = blastAttackRadius, procCoefficient = blastAttackProcCoefficient, attackerFiltering = AttackerFiltering.NeverHitSelf }.Fire();
    }
}

public class CharacterModel : MonoBehaviour {
    public RendererInfo[] baseRendererInfos; public bool forceUpdate; public ItemDisplayRuleSet itemDisplayRuleSet;
    public struct RendererInfo { public Material defaultMaterial; public AssetReference defaultMaterialAddress; public Renderer renderer; }
}
public class ItemDisplay : MonoBehaviour { public CharacterModel.RendererInfo[] rendererInfos; public bool canBeEliteRecolored = true; }
public struct ItemDisplayRule { public GameObject followerPrefab; public AssetReference followerPrefabAddress; }
public struct DisplayRuleGroup { public ItemDisplayRule[] rules; }
public class ItemDisplayRuleSet : ScriptableObject {
    readonly Dictionary<ItemDef, DisplayRuleGroup> keyAssetRuleGroups = new();
    public DisplayRuleGroup GetItemDisplayRuleGroup(ItemIndex item) => keyAssetRuleGroups.FirstOrDefault(k => k.Key.itemIndex == item).Value;
    public void SetDisplayRuleGroup(ItemDef key, DisplayRuleGroup group) => keyAssetRuleGroups[key] = group;
    public void GenerateRuntimeValues() { } // lookups go through the item catalog's indices as they are
}

public class CraftableDef : ScriptableObject { public ItemDef pickup; public Recipe[] recipes; }
public class Recipe { public int amountToDrop; public RecipeIngredient[] ingredients; }
public class RecipeIngredient { public IngredientTypeIndex type; public ItemDef pickup; public ItemTag[] requiredTags, forbiddenTags; }
public abstract class PickupDropTable : ScriptableObject {
    public UniquePickup GeneratePickup(Xoroshiro128Plus rng) => GeneratePickupPreReplacement(rng);
    public abstract int GetPickupCount();
    protected abstract UniquePickup GeneratePickupPreReplacement(Xoroshiro128Plus rng);
    protected abstract void GenerateDistinctPickupsPreReplacement(List<UniquePickup> output, int count, Xoroshiro128Plus rng);
}

public class SpawnCard : ScriptableObject { public GameObject prefab; public int directorCreditCost; }
public class CharacterSpawnCard : SpawnCard { }
public static class DirectorCore { public enum MonsterSpawnDistance { Standard, Close, Far } }
public class DirectorCard { public SpawnCard spawnCard; public int selectionWeight, minimumStageCompletions; public DirectorCore.MonsterSpawnDistance spawnDistance; public bool preventOverhead; }
public class DirectorCardCategorySelection : ScriptableObject {
    public Category[] categories;
    public struct Category { public string name; public float selectionWeight; public DirectorCard[] cards; }
    public int AddCard(int categoryIndex, DirectorCard card) { var cards = categories[categoryIndex].cards; categories[categoryIndex].cards = cards.Append(card).ToArray(); return cards.Length; }
}
public class DccsPool : ScriptableObject {
    public Category[] poolCategories;
    public class Category { public string name; public PoolEntry[] alwaysIncluded, includedIfConditionsMet, includedIfNoConditionsMet; }
    public class PoolEntry { public DirectorCardCategorySelection dccs; }
}

public class ConCommandAttribute : Attribute { public string commandName, helpText; public ConVarFlags flags; }
public struct ConCommandArgs { public CharacterBody senderBody; }
public static class Console {
    // Runs the mods' [ConCommand] that the line's first word names.
    public static void Submit(CharacterBody sender, string line) {
        var name = line.Trim().Split(' ')[0]; if (name.Length == 0) return;
        var command = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "Stubs")).SelectMany(a => a.GetTypes())
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)).FirstOrDefault(m => m.GetCustomAttribute<ConCommandAttribute>()?.commandName == name);
        // Only senderBody is filled in, so words after the command name never reach the command,
        // and flags such as SenderMustBeServer go unchecked, unlike the game's console.
        if (command == null) Debug.Log($"Command \"{name}\" not found."); else command.Invoke(null, new object[] { new ConCommandArgs { senderBody = sender } });
    }
}
public class Run : MonoBehaviour {
    public static Run instance;
    public CharacterBody player; public DccsPool monsters;
    // A hosted run on frozenwall, dampcavesimple or golemplains: ground, one player at the origin aiming +z, the monster pool.
    public static Run Begin(string scene) {
        NetworkServer.active = true; instance = new GameObject("Run").AddComponent<Run>(); OrbManager.instance = new GameObject("OrbManager").AddComponent<OrbManager>();
        var ground = new GameObject("Ground") { layer = LayerIndex.world.intVal }.AddComponent<BoxCollider>(); ground.center = new(0, -1, 0); ground.size = new(200, 2, 200);
        var master = new GameObject("PlayerMaster").AddComponent<CharacterMaster>(); master.gameObject.AddComponent<Inventory>(); master.teamIndex = TeamIndex.Player; master.bodyPrefab = (GameObject)NativeContent.Get("RoR2/Base/Commando/CommandoBody.prefab");
        instance.player = master.SpawnBody(Vector3.zero, Quaternion.identity); instance.player.inputBank.aimDirection = Vector3.forward;
        instance.monsters = NativeContent.Pool(scene); DirectorAPI.StageStart(scene, instance.monsters); return instance;
    }
}
}

namespace RoR2.Orbs {
public abstract class Orb { public Vector3 origin; public float duration; public virtual void Begin() { } public virtual void OnArrival() { } }
public class OrbManager : MonoBehaviour {
    public static OrbManager instance;
    readonly List<(Orb orb, double arrival)> orbs = new(); double time;
    public void AddOrb(Orb orb) { orb.Begin(); orbs.Add((orb, time + orb.duration)); }
    // Game time passes: each orb whose duration has passed arrives.
    public void Advance(float seconds) { time += seconds; foreach (var o in orbs.FindAll(o => o.arrival <= time)) { orbs.Remove(o); o.orb.OnArrival(); } }
}
}

namespace RoR2.Projectile {
public class ProjectileController : MonoBehaviour { public GameObject ghostPrefab, owner; public AssetReference ghostPrefabAddress; public string startSound; }
public class ProjectileDamage : MonoBehaviour { public float damage; public bool crit; public DamageType damageType; }
public class ProjectileImpactExplosion : MonoBehaviour {
    public GameObject impactEffect, expiredEffect, explosionEffect, blastImpactEffect, childrenProjectilePrefab; public bool fireChildren, applyDot; public int childrenCount;
    public DotController.DotIndex dotIndex; public List<BuffDef> timedDebuffs;
}
public class ProjectileManager {
    public static readonly ProjectileManager instance = new();
    // Its flight is not simulated.
    public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit) {
        // The rotation and force arguments are dropped, unlike the game, which spawns the
        // projectile facing that rotation.
        var projectile = Object.Instantiate(prefab); projectile.transform.position = position; projectile.GetComponent<ProjectileController>().owner = owner;
        var hit = projectile.GetComponent<ProjectileDamage>(); hit.damage = damage; hit.crit = crit;
    }
}
}
