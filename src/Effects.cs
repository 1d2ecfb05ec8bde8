/*
 * Creates three effect prefabs for the frost burst. Two are warnings cloned from the ice elite
 * delay effect and timed to the item and worm delays; one is a burst cloned from the ice elite
 * explosion. Setup gives each one applied scale, a destroy timer and pooling turned off, then
 * registers it, throwing on failure.
 */
using R2API; using RoR2; using UnityEngine;

namespace GlacialPerforator;

internal static class Effects {
    internal static GameObject ItemWarning, WormWarning, Burst;
    internal static void Register() {
        ItemWarning = Warning("GlacialPerforatorWarning", Balance.Delay);
        WormWarning = Warning("GlacialWormWarning", Balance.WormDelay);
        Burst = PrefabAPI.InstantiateClone(Visuals.Load<GameObject>("RoR2/Base/EliteIce/AffixWhiteExplosion.prefab"), "GlacialIceShardBurst", false);
        Setup(Burst, 2f);
    }

    static GameObject Warning(string name, float time) {
        var obj = PrefabAPI.InstantiateClone(Visuals.Load<GameObject>("RoR2/Base/EliteIce/AffixWhiteDelayEffect.prefab"), name, false);
        // The sound components are removed so the warning plays silently.
        foreach (var sound in obj.GetComponentsInChildren<AkEvent>(true)) Object.DestroyImmediate(sound);
        foreach (var rtpc in obj.GetComponentsInChildren<RTPCController>(true)) Object.DestroyImmediate(rtpc);
        // The scale curves are stretched to the delay, so the ring grows over exactly the wait
        // before the burst.
        foreach (var curve in obj.GetComponentsInChildren<ObjectScaleCurve>(true)) curve.timeMax = time;
        // With the referenced transform ignored, the effect stays at its EffectData origin.
        var effect = obj.GetComponent<EffectComponent>(); effect.positionAtReferencedTransform = false; effect.parentToReferencedTransform = false; effect.soundName = "";
        Setup(obj, time); return obj;
    }

    static void Setup(GameObject obj, float time) {
        (obj.GetComponent<EffectComponent>() ?? obj.AddComponent<EffectComponent>()).applyScale = true;
        (obj.GetComponent<DestroyOnTimer>() ?? obj.AddComponent<DestroyOnTimer>()).duration = time;
        (obj.GetComponent<VFXAttributes>() ?? obj.AddComponent<VFXAttributes>()).DoNotPool = true;
        if (!ContentAddition.AddEffect(obj)) throw new System.InvalidOperationException("Effect registration failed: " + obj.name);
    }
}
