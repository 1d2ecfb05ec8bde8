// Stand-in for R2API (a small working replacement): content, language, prefabs, proc types and director calls.
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace R2API {
public static class ContentAddition {
    internal static readonly List<ItemDef> items = new(); internal static readonly List<CraftableDef> craftables = new();
    internal static readonly List<GameObject> bodies = new(), masters = new(), prefabs = new();
    // False for a name added before.
    static bool Add<T>(List<T> list, T asset) where T : UnityEngine.Object {
        if (!asset || list.Exists(a => a.name == asset.name)) return false;
        list.Add(asset); return true;
    }
    public static bool AddItemDef(ItemDef item) => Add(items, item);
    public static bool AddCraftableDef(CraftableDef craftable) => Add(craftables, craftable);
    public static bool AddBody(GameObject body) => Add(bodies, body);
    public static bool AddMaster(GameObject master) => Add(masters, master);
    public static bool AddEffect(GameObject effect) => Add(prefabs, effect);
    public static bool AddProjectile(GameObject projectile) => Add(prefabs, projectile);
    internal static void Clear() { items.Clear(); craftables.Clear(); bodies.Clear(); masters.Clear(); prefabs.Clear(); LanguageAPI.strings.Clear(); ProcTypeAPI.reserved = 0; }
}
public static class LanguageAPI { internal static readonly Dictionary<string, string> strings = new(); public static void Add(string token, string text) => strings[token] = text; }
public static class PrefabAPI {
    // A renamed copy that stays a prefab; with no networking here, registerNetwork has nothing to do.
    public static GameObject InstantiateClone(GameObject prefab, string name, bool registerNetwork = true) { var clone = UnityEngine.Object.Instantiate(prefab).Live(false); clone.name = name; return clone; }
}
public enum ModdedProcType { Invalid = -1 }
public static class ProcTypeAPI {
    internal static int reserved;
    public static ModdedProcType ReserveProcType() => (ModdedProcType)reserved++;
    public static bool HasModdedProc(ProcChainMask mask, ModdedProcType type) => (mask.modded >> (int)type & 1) != 0;
    public static void AddModdedProc(ref ProcChainMask mask, ModdedProcType type) => mask.modded |= 1UL << (int)type;
}
public static class DirectorAPI {
    public enum Stage { Custom, TitanicPlains, AbyssalDepths, RallypointDelta }
    public struct StageInfo { public Stage stage; public string CustomStageName; }
    public class DirectorCardHolder { }
    public static event Action<DccsPool, List<DirectorCardHolder>, StageInfo> MonsterActions;
    // When a stage starts; the Dissonance list is empty (artifact off).
    internal static void StageStart(string scene, DccsPool pool) => MonsterActions?.Invoke(pool, new List<DirectorCardHolder>(), new StageInfo {
        CustomStageName = scene, stage = scene switch { "frozenwall" => Stage.RallypointDelta, "dampcavesimple" => Stage.AbyssalDepths, "golemplains" => Stage.TitanicPlains, _ => Stage.Custom } });
}
}

namespace R2API.Utils {
public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }
public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }
public class NetworkCompatibility(CompatibilityLevel level, VersionStrictness strictness) : Attribute { }
}
