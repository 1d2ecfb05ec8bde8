/*
 * Sets up the mod when it loads. Awake reads the config and builds a boss-tier item that reuses
 * the Overloading Worm item's icon and model after passing them through Visuals. It registers that
 * item and its text, then hands off to Crafting and Worm, applies Harmony patches, and subscribes
 * Combat.OnDamage to server damage events. Verify runs once the game has loaded. It checks the
 * item, the worm and the worm's drop table, then adds display rules. The static fields carry the
 * item, proc type and logging switch to the other classes. OnDestroy removes the hooks and
 * patches.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using R2API;
using R2API.Utils;
using RoR2;
using System;
using System.Reflection;
using UnityEngine;

namespace GlacialPerforator;

[BepInPlugin(Guid, "Glacial Perforator", Version)]
[BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("com.bepis.r2api.director", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("com.bepis.r2api.proctype", BepInDependency.DependencyFlags.HardDependency)]
[NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
public sealed class Plugin : BaseUnityPlugin {
    public const string Guid = "obdeza.glacialperforator", Version = "0.1.9";
    internal static Plugin Instance;
    /// <summary>
    /// Item is what GlacialDropTable resolves, so it must be built and registered before any drop
    /// is rolled. SourceItem is used only as the source of the base icon and model.
    /// </summary>
    internal static ItemDef Item, SourceItem;
    internal static ModdedProcType Proc;
    internal static ConfigEntry<bool> LogActivations;
    Harmony harmony;

    void Awake() {
        Instance = this;
        // This entry is kept rather than read once, and Trace reads its Value on every call. The
        // other settings take .Value immediately, which is why they ask for a restart.
        LogActivations = Config.Bind("Debug", "LogActivations", false, "Log item procs and worm frost attacks.");
        bool naturalWorms = Config.Bind("Worm", "EnableNaturalSpawns", true, "Add Glacial Worms to normal pools that already contain Overloading Worms. Restart required.").Value;
        // The range restricts the configured value to 1 through 10.
        int rallypointMultiplier = Config.Bind("Worm", "RallypointDeltaWeightMultiplier", 3, new ConfigDescription("Glacial Worm selection weight multiplier on Rallypoint Delta. 1 restores the normal weight. Existing stage and director-credit requirements still apply. Restart required.", new AcceptableValueRange<int>(1, 10))).Value;
        bool snowballs = Config.Bind("Worm", "EnableSnowballs", true, "Fire arcing snowballs when the Glacial Worm enters and leaves the ground. Restart required.").Value;
        Proc = ProcTypeAPI.ReserveProcType(); Effects.Register();
        SourceItem = Visuals.Load<ItemDef>("RoR2/Base/LightningStrikeOnHit/LightningStrikeOnHit.asset");
        Item = ScriptableObject.CreateInstance<ItemDef>(); Item.name = "GlacialPerforator"; Item.nameToken = "GLACIAL_PERFORATOR_NAME"; Item.pickupToken = "GLACIAL_PERFORATOR_PICKUP"; Item.descriptionToken = "GLACIAL_PERFORATOR_DESCRIPTION"; Item.loreToken = "GLACIAL_PERFORATOR_LORE";
        // The tier is written into the private field by reflection. If the field is missing, the
        // exception ends Awake, so nothing after this line runs.
        var tier = typeof(ItemDef).GetField("_itemTierDef", BindingFlags.Instance | BindingFlags.NonPublic); if (tier == null) throw new MissingFieldException("ItemDef._itemTierDef"); tier.SetValue(Item, Visuals.Load<ItemTierDef>("RoR2/Base/Common/BossTierDef.asset")); Item.canRemove = true;
        Item.tags = new[] { ItemTag.Damage, ItemTag.Utility };
        Item.pickupIconSprite = Visuals.FrostIcon(Visuals.Load<Sprite>(SourceItem.pickupIconSpriteReference.RuntimeKey)); Item.pickupModelPrefab = Visuals.FrostPrefab(Visuals.Load<GameObject>(SourceItem.pickupModelReference.RuntimeKey), "PickupGlacialPerforator");
        // A failed registration throws here as well. The text, crafting, worm, patches and event
        // hooks are then never set up.
        if (!ContentAddition.AddItemDef(Item)) throw new InvalidOperationException("Item registration failed.");
        LanguageAPI.Add(Item.nameToken, "Glacial Perforator"); LanguageAPI.Add(Item.pickupToken, "Chance on hit to erupt ice shards, damaging and slowing nearby enemies.");
        LanguageAPI.Add(Item.descriptionToken, "<style=cIsDamage>10%</style> chance on hit to erupt ice shards after <style=cIsUtility>0.35 seconds</style>, dealing <style=cIsDamage>600%</style> <style=cStack>(+600% per stack)</style> TOTAL damage within <style=cIsDamage>6m</style> and <style=cIsUtility>slowing</style> enemies by <style=cIsUtility>80%</style> for <style=cIsUtility>3 seconds</style>.");
        LanguageAPI.Add(Item.loreToken, "The tooth never thawed.\n\nWe wrapped it in cloth, then sealed it in steel. By morning the hinges had frozen solid. Beneath our camp, something enormous shifted in its sleep.");
        Crafting.Register();
        Worm.Register(naturalWorms, rallypointMultiplier, snowballs);
        // PatchAll applies the patch classes in this assembly. The Harmony instance is kept so
        // OnDestroy can undo exactly these patches.
        harmony = new Harmony(Guid); harmony.PatchAll(typeof(Plugin).Assembly);
        // Verify is deferred to onLoad because it looks up indices in the item, body, master and
        // pickup catalogs.
        GlobalEventManager.onServerDamageDealt += Combat.OnDamage; RoR2Application.onLoad += Verify;
        Logger.LogInfo("Glacial Perforator loaded; native Perforator geometry, white/cyan recolor, dedicated Glacial Worm.");
    }

    void Verify() {
        try {
            // Any missing index, or a tier other than Boss, counts as a registration failure.
            // Control then jumps to the catch, which logs the error instead of rethrowing.
            if (Item.itemIndex == ItemIndex.None || Item.tier != ItemTier.Boss || BodyCatalog.FindBodyIndex("GlacialWormBody") == BodyIndex.None || MasterCatalog.FindMasterIndex("GlacialWormMaster") == MasterCatalog.MasterIndex.none) throw new InvalidOperationException("Item or worm catalog registration failed.");
            // The seed does not matter because the table yields only one pickup. The check
            // confirms that the worm's table and the catalog agree on the item's pickup index.
            if (Worm.DropTable.GeneratePickup(new Xoroshiro128Plus(1)).pickupIndex != PickupCatalog.FindPickupIndex(Item.itemIndex)) throw new InvalidOperationException("Worm boss drop table does not resolve Glacial Perforator.");
            // Display rules are added only after both checks pass, since a throw above skips this
            // line.
            int displays = Visuals.AddDisplays(); Logger.LogInfo("CATALOG CHECK PASSED: yellow item, worm body/master, boss drop, and " + displays + " worn display rule sets.");
        } catch (Exception exception) { Logger.LogError("GLACIAL VALIDATION FAILED: " + exception); }
    }
    /// <summary>
    /// This depends on Awake having set Instance and LogActivations first.
    /// </summary>
    internal static void Trace(string text) { if (LogActivations.Value) Instance.Logger.LogInfo(text); }
    internal static void Warn(string text) => Instance.Logger.LogWarning(text);
    void OnDestroy() { GlobalEventManager.onServerDamageDealt -= Combat.OnDamage; RoR2Application.onLoad -= Verify; Worm.Unregister(); harmony?.UnpatchSelf(); }
}
