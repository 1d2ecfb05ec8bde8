// Stand-in content: the game's native assets src/ loads by address, survivors and stages; placeholder art of solid pixels.
using RoR2.Projectile;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Object = UnityEngine.Object;

namespace RoR2 {
internal static class NativeContent {
    internal static Dictionary<string, Object> assets;
    const string Perforator = "RoR2/Base/LightningStrikeOnHit/", Worm = "RoR2/Base/ElectricWorm/", Magma = "RoR2/Base/MagmaWorm/";
    internal static Object Get(string key) { if (assets == null) Build(); return key != null && assets.TryGetValue(key, out var asset) ? asset : null; }
    internal static IEnumerable<T> All<T>() where T : Object { Get(null); return assets.Values.OfType<T>(); }

    static T Add<T>(string key, T asset) where T : Object { asset.name = key.Substring(key.LastIndexOf('/') + 1).Split('.')[0]; assets[key] = asset; return asset; }
    static Texture2D Art(Color color) { var art = new Texture2D(2, 2); art.SetPixels32(Enumerable.Repeat((Color32)color, 4).ToArray()); return art; }
    // A root whose model child renders that colour, with particles and a light where asked.
    static GameObject Prefab(Color color, bool particles = true) {
        var root = new GameObject(); var model = new GameObject("Model"); root.transform.Attach(model);
        var material = new Material("matPlaceholder", new() { ["_MainTex"] = Art(color), ["_Color"] = color, ["_EmPower"] = 2f });
        model.AddComponent<Renderer>().sharedMaterials = new[] { material };
        if (!particles) return root;
        var system = model.AddComponent<ParticleSystem>(); system.on[1] = system.on[2] = true; system.colors = new ParticleSystem.MinMaxGradient[] { color, new(color, Color.white), new Gradient() };
        model.AddComponent<ParticleSystemRenderer>().sharedMaterials = new[] { material }; var light = model.AddComponent<Light>(); light.color = color; light.intensity = 4f; light.range = 30f;
        return root;
    }
    static GameObject Body(string key, Color color, float damage, float health) {
        var body = Add(key, Prefab(color, key.Contains("Worm"))); body.AddComponent<CharacterBody>().damage = damage; body.AddComponent<HealthComponent>().health = health;
        body.AddComponent<HurtBox>(); body.AddComponent<TeamComponent>().teamIndex = TeamIndex.Monster; body.AddComponent<InputBankTest>(); body.AddComponent<DeathRewards>();
        var model = body.transform.children[0].gameObject; var renderer = model.GetComponent<Renderer>();
        model.AddComponent<CharacterModel>().baseRendererInfos = new[] { new CharacterModel.RendererInfo { defaultMaterial = renderer.sharedMaterials[0], renderer = renderer } };
        return body;
    }
    static GameObject Projectile(string name, GameObject ghost, GameObject impact) {
        var projectile = new GameObject(name); projectile.AddComponent<ProjectileController>().ghostPrefab = ghost; projectile.AddComponent<ProjectileDamage>();
        projectile.AddComponent<ProjectileImpactExplosion>().impactEffect = impact; return projectile;
    }

    static void Build() {
        assets = new(); var live = Object.scene.Count; Color gold = new(.9f, .75f, .2f), blue = new(.3f, .5f, 1f), orange = new(1f, .45f, .1f);
        var boss = Add("RoR2/Base/Common/BossTierDef.asset", new ItemTierDef { tier = ItemTier.Boss }); var tier2 = new ItemTierDef { tier = ItemTier.Tier2 };
        Add(Perforator + "texLightningStrikeOnHitIcon.png", Sprite.Create(Art(gold), new Rect(0, 0, 2, 2), new Vector2(.5f, .5f), 100f));
        Add(Perforator + "PickupLightningStrikeOnHit.prefab", Prefab(gold));
        var display = Add(Perforator + "DisplayLightningStrikeOnHit.prefab", Prefab(gold, false)); var shown = display.GetComponentsInChildren<Renderer>()[0];
        display.AddComponent<ItemDisplay>().rendererInfos = new[] { new CharacterModel.RendererInfo { defaultMaterial = shown.sharedMaterials[0], renderer = shown } };
        var perforator = Add(Perforator + "LightningStrikeOnHit.asset", new ItemDef { _itemTierDef = boss, pickupIconSpriteReference = new(Perforator + "texLightningStrikeOnHitIcon.png"), pickupModelReference = new(Perforator + "PickupLightningStrikeOnHit.prefab") });
        Add("RoR2/Base/ElementalRings/IceRing.asset", new ItemDef { _itemTierDef = tier2 }); Add("RoR2/Base/Missile/Missile.asset", new ItemDef { _itemTierDef = tier2 });
        // Survivors wearing Charged Perforator: by prefab, and by address.
        foreach (var (key, rule) in new[] { ("Commando/CommandoBody", new ItemDisplayRule { followerPrefab = display }), ("Huntress/HuntressBody", new ItemDisplayRule { followerPrefabAddress = new(Perforator + "DisplayLightningStrikeOnHit.prefab") }) }) {
            var rules = new ItemDisplayRuleSet(); rules.SetDisplayRuleGroup(perforator, new DisplayRuleGroup { rules = new[] { rule } });
            Body("RoR2/Base/" + key + ".prefab", Color.white, 12f, 110f).GetComponentsInChildren<CharacterModel>()[0].itemDisplayRuleSet = rules;
        }
        var delay = Add("RoR2/Base/EliteIce/AffixWhiteDelayEffect.prefab", Prefab(Color.white)); var effect = delay.AddComponent<EffectComponent>();
        effect.positionAtReferencedTransform = effect.parentToReferencedTransform = true; effect.soundName = "Play_elite_antiHeal_urchin_explode";
        delay.AddComponent<AkEvent>(); delay.AddComponent<RTPCController>(); delay.AddComponent<ObjectScaleCurve>().timeMax = 1f;
        Add("RoR2/Base/EliteIce/AffixWhiteExplosion.prefab", Prefab(Color.white)).AddComponent<EffectComponent>();

        var electricOrb = Projectile("ElectricOrbProjectile", Prefab(blue), Prefab(blue));
        var magmaOrb = Projectile("MagmaOrbProjectile", null, Prefab(orange)); var controller = magmaOrb.GetComponent<ProjectileController>(); Add(Magma + "MagmaOrbGhost.prefab", Prefab(orange));
        controller.ghostPrefabAddress = new(Magma + "MagmaOrbGhost.prefab"); controller.startSound = "Play_magmaWorm_M1";
        var explosion = magmaOrb.GetComponent<ProjectileImpactExplosion>(); explosion.expiredEffect = explosion.explosionEffect = explosion.impactEffect; explosion.fireChildren = explosion.applyDot = true;
        explosion.childrenProjectilePrefab = electricOrb; explosion.childrenCount = 3; explosion.dotIndex = DotController.DotIndex.Burn; explosion.timedDebuffs = new() { RoR2Content.Buffs.Slow80 };
        foreach (var (key, meatball, color) in new[] { (Worm + "ElectricWormBody.prefab", electricOrb, blue), (Magma + "MagmaWormBody.prefab", magmaOrb, orange) }) {
            var worm = Body(key, color, 20f, 2000f); worm.AddComponent<WormBodyPositions2>().meatballProjectile = meatball;
            worm.transform.children[0].gameObject.AddComponent<PostProcessVolume>().sharedProfile = new PostProcessProfile();
        }
        // The Overloading Worm's model names its material by address.
        var infos = ((GameObject)assets[Worm + "ElectricWormBody.prefab"]).GetComponentsInChildren<CharacterModel>()[0].baseRendererInfos;
        Add(Worm + "matElectricWorm.mat", infos[0].defaultMaterial); infos[0] = new CharacterModel.RendererInfo { defaultMaterialAddress = new(Worm + "matElectricWorm.mat"), renderer = infos[0].renderer };
        var master = Add(Worm + "ElectricWormMaster.prefab", new GameObject()).AddComponent<CharacterMaster>(); master.gameObject.AddComponent<Inventory>();
        master.bodyPrefab = (GameObject)assets[Worm + "ElectricWormBody.prefab"]; master.teamIndex = TeamIndex.Monster;
        Add(Worm + "cscElectricWorm.asset", new CharacterSpawnCard { prefab = master.gameObject, directorCreditCost = 800 });
        // These two cards carry no prefab, unlike the game's spawn cards, which each point at a
        // master; here nothing can be spawned from them.
        Add(Magma + "cscMagmaWorm.asset", new CharacterSpawnCard { directorCreditCost = 800 }); Add("RoR2/Base/Beetle/cscBeetle.asset", new CharacterSpawnCard { directorCreditCost = 10 });
        Object.scene.RemoveRange(live, Object.scene.Count - live);
    }

    // A stage's monster pool, made anew each run; Titanic Plains has no Overloading Worm.
    internal static DccsPool Pool(string scene) {
        DirectorCard Card(string key, int weight, int stages = 0) => new() { spawnCard = (SpawnCard)Get(key), selectionWeight = weight, minimumStageCompletions = stages, spawnDistance = DirectorCore.MonsterSpawnDistance.Far };
        DccsPool.PoolEntry[] Entries(string name, params DirectorCard[] champions) => name == null ? new DccsPool.PoolEntry[0] : new[] { new DccsPool.PoolEntry { dccs = new DirectorCardCategorySelection { name = name, categories = new DirectorCardCategorySelection.Category[] {
            new() { name = "Champions", selectionWeight = 2f, cards = champions }, new() { name = "Basic Monsters", selectionWeight = 4f, cards = new[] { Card("RoR2/Base/Beetle/cscBeetle.asset", 1) } } } } } };
        bool damp = scene == "dampcavesimple", frozen = scene == "frozenwall";
        DirectorCard magma = Card(Magma + "cscMagmaWorm.asset", 1), electric = Card(Worm + "cscElectricWorm.asset", frozen ? 1 : 2, 4);
        return new DccsPool { name = "dp" + scene, poolCategories = new[] { new DccsPool.Category { name = "Standard",
            alwaysIncluded = damp ? Entries(null) : frozen ? Entries("dccsFrozenWallMonsters", magma, electric) : Entries("dccsGolemplainsMonsters"),
            includedIfConditionsMet = damp ? Entries("dccsDampCaveMonstersDLC1", magma, electric) : Entries(null), includedIfNoConditionsMet = damp ? Entries("dccsDampCaveMonsters", electric) : Entries(null) } } };
    }
}
}
