/*
 * Builds icy and snowy copies of native game art. Textures are drawn through a temporary render
 * texture, read back to the CPU and re-tinted pixel by pixel. Materials are cloned with those
 * textures and recolored. Whole prefab hierarchies then get their renderers, CharacterModel and
 * ItemDisplay renderer infos, lights, particles and post-processing rewritten. Every derived
 * texture, material and display prefab is cached in a static dictionary keyed by its source, so
 * repeated calls share one copy. AddDisplays copies the display rules of Plugin.SourceItem into
 * Plugin.Item with frosted follower prefabs.
 */
using R2API;
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace GlacialPerforator
{
    internal static class Visuals
    {
        /// <summary>
        /// Pale blue used as the frost tint: FrostMaterial scales its red and green by a color's
        /// brightest channel, and particles and lights take it directly.
        /// </summary>
        internal static readonly Color Ice = new Color(0.78f, 0.92f, 1f, 1f);
        internal static readonly Color Snow = new Color(0.94f, 0.95f, 0.96f, 1f);
        /// <summary>
        /// One texture cache per FrostTexture mode, so a source frosted in one mode is never served
        /// from another mode's cache.
        /// </summary>
        private static readonly Dictionary<Texture, Texture2D> textures = new Dictionary<Texture, Texture2D>();
        private static readonly Dictionary<Texture, Texture2D> iconTextures = new Dictionary<Texture, Texture2D>();
        private static readonly Dictionary<Texture, Texture2D> wormTextures = new Dictionary<Texture, Texture2D>();
        private static readonly Dictionary<Texture, Texture2D> snowTextures = new Dictionary<Texture, Texture2D>();
        /// <summary>
        /// Material caches keyed by the native source material; FrostWormMaterial's result is built
        /// from the entry FrostMaterial stores here.
        /// </summary>
        private static readonly Dictionary<Material, Material> materials = new Dictionary<Material, Material>();
        private static readonly Dictionary<Material, Material> wormMaterials = new Dictionary<Material, Material>();
        private static readonly Dictionary<Material, Material> snowMaterials = new Dictionary<Material, Material>();
        /// <summary>
        /// Maps each native follower prefab to its frosted clone, so a prefab used by several rule
        /// sets is cloned only once.
        /// </summary>
        private static readonly Dictionary<GameObject, GameObject> displays = new Dictionary<GameObject, GameObject>();
        /// <summary>
        /// Created on first use and then shared by every PostProcessVolume that
        /// NeutralWormEnvironment touches.
        /// </summary>
        private static PostProcessProfile neutralWormProfile;

        /// <summary>
        /// Swaps every post-process volume under root, inactive ones included, to one nearly
        /// neutral profile, and turns lights white while capping their strength.
        /// </summary>
        internal static void NeutralWormEnvironment(GameObject root)
        {
            foreach (var volume in root.GetComponentsInChildren<PostProcessVolume>(true))
            {
                // The profile is only built once a volume is found, so a root with no volumes
                // creates nothing.
                if (!neutralWormProfile)
                {
                    neutralWormProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
                    neutralWormProfile.name = "GlacialNeutralWeather";
                    // Color grading with a near-white filter and saturation at -6 takes out most
                    // of the native weather tint.
                    var grading = neutralWormProfile.AddSettings<ColorGrading>();
                    grading.enabled.Override(true);
                    grading.colorFilter.Override(new Color(0.98f, 0.98f, 0.98f));
                    grading.saturation.Override(-6f);
                }
                volume.sharedProfile = neutralWormProfile;
            }
            foreach (var light in root.GetComponentsInChildren<Light>(true))
            {
                light.color = Snow;
                // The caps only lower values: intensity 3 becomes 1 while 0.5 stays, and range 20
                // becomes 14.
                light.intensity = Mathf.Min(light.intensity, 1f);
                light.range = Mathf.Min(light.range, 14f);
            }
        }

        /// <summary>
        /// Gives a hierarchy neutral gray-white snow materials and particle colors, then runs
        /// NeutralWormEnvironment on the same root.
        /// </summary>
        internal static void SnowModel(GameObject root)
        {
            foreach (var renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                // Unity's sharedMaterials returns a copy of the array, so edits are made here and
                // written back at the end.
                var shared = renderer.sharedMaterials;
                for (var i = 0; i < shared.Length; i++)
                {
                    var source = shared[i];
                    // Empty material slots are left empty.
                    if (!source) continue;
                    if (!snowMaterials.TryGetValue(source, out var snow))
                    {
                        snow = new Material(source);
                        snow.name = "GlacialSnow_" + source.name;
                        // Textures are read from the source and rebuilt in FrostTexture's
                        // neutralSnow mode, which strips all tint and keeps only grayscale.
                        foreach (var property in new[] { "_MainTex", "_RemapTex", "_FresnelRemapTex", "_EmTex", "_EmissionMap" })
                            if (source.HasProperty(property) && source.GetTexture(property))
                                snow.SetTexture(property, FrostTexture(source.GetTexture(property), false, false, true));
                        // The clone keeps the source's shader, so a property present on the clone
                        // is present on the source it is read from.
                        foreach (var property in new[] { "_Color", "_TintColor", "_EmColor", "_EmissionColor", "_FresnelTintColor" })
                            if (snow.HasProperty(property))
                                snow.SetColor(property, NeutralProjectileColor(source.GetColor(property)));
                        // Emission power and boost are capped at 1, never raised.
                        if (snow.HasProperty("_EmPower")) snow.SetFloat("_EmPower", Mathf.Min(source.GetFloat("_EmPower"), 1f));
                        if (snow.HasProperty("_Boost")) snow.SetFloat("_Boost", Mathf.Min(source.GetFloat("_Boost"), 1f));
                        snowMaterials.Add(source, snow);
                    }
                    // Every non-null slot ends up holding the snow material.
                    shared[i] = snow;
                }
                renderer.sharedMaterials = shared;
            }
            foreach (var particle in root.GetComponentsInChildren<ParticleSystem>(true))
            {
                // Particle modules are accessor structs; setting a color on the local copy writes
                // into the particle system.
                var main = particle.main;
                main.startColor = NeutralProjectileGradient(main.startColor);
                var speed = particle.colorBySpeed;
                if (speed.enabled) speed.color = NeutralProjectileGradient(speed.color);
                var life = particle.colorOverLifetime;
                if (life.enabled) life.color = NeutralProjectileGradient(life.color);
            }
            NeutralWormEnvironment(root);
        }

        /// <summary>
        /// Takes the brightest channel, clamped to 1, and scales it by 0.86, 0.88 and 0.9 for a
        /// slightly cool gray, keeping alpha. Example: (1.5, 0.2, 0.1, 0.5) gives lightness 1, then
        /// (0.86, 0.88, 0.9, 0.5).
        /// </summary>
        private static Color NeutralProjectileColor(Color source)
        {
            var lightness = Mathf.Min(1f, Mathf.Max(source.r, Mathf.Max(source.g, source.b)));
            return new Color(lightness * .86f, lightness * .88f, lightness * .9f, source.a);
        }
        /// <summary>
        /// Builds a new gradient instead of editing the source. It keeps the blend mode and alpha
        /// keys and neutralizes each color key.
        /// </summary>
        private static Gradient NeutralProjectileGradient(Gradient source)
        {
            var keys = source.colorKeys;
            for (var i = 0; i < keys.Length; i++) keys[i].color = NeutralProjectileColor(keys[i].color);
            var gradient = new Gradient { mode = source.mode };
            gradient.SetKeys(keys, source.alphaKeys);
            return gradient;
        }
        private static ParticleSystem.MinMaxGradient NeutralProjectileGradient(ParticleSystem.MinMaxGradient source)
        {
            // Each gradient mode is rebuilt with the same shape so the particle keeps its
            // variation; only the colors are neutralized.
            switch (source.mode)
            {
                case ParticleSystemGradientMode.TwoColors: return new ParticleSystem.MinMaxGradient(NeutralProjectileColor(source.colorMin), NeutralProjectileColor(source.colorMax));
                case ParticleSystemGradientMode.TwoGradients: return new ParticleSystem.MinMaxGradient(NeutralProjectileGradient(source.gradientMin), NeutralProjectileGradient(source.gradientMax));
                case ParticleSystemGradientMode.Gradient: return new ParticleSystem.MinMaxGradient(NeutralProjectileGradient(source.gradient));
                // The single-gradient constructor sets Gradient mode, so RandomColor has to be set
                // again.
                case ParticleSystemGradientMode.RandomColor: return new ParticleSystem.MinMaxGradient(NeutralProjectileGradient(source.gradient)) { mode = ParticleSystemGradientMode.RandomColor };
                // Covers the plain Color mode.
                default: return new ParticleSystem.MinMaxGradient(NeutralProjectileColor(source.color));
            }
        }

        /// <summary>
        /// Blocks until the Addressables load finishes and throws with the key in the message if
        /// nothing was loaded, so callers never get null.
        /// </summary>
        internal static T Load<T>(object key) where T : UnityEngine.Object
        {
            var loaded = Addressables.LoadAssetAsync<T>(key).WaitForCompletion();
            if (!loaded) throw new InvalidOperationException("Missing native asset: " + key);
            return loaded;
        }

        /// <summary>
        /// Returns a cached readable copy of the source, re-tinted per pixel. The first true flag
        /// picks the mode in this order: preserveBossOutline, then neutralSnow, then wormAlbedo,
        /// then plain frost.
        /// </summary>
        internal static Texture2D FrostTexture(Texture source, bool preserveBossOutline = false, bool wormAlbedo = false, bool neutralSnow = false)
        {
            if (!source) return null;
            var cache = preserveBossOutline ? iconTextures : neutralSnow ? snowTextures : wormAlbedo ? wormTextures : textures;
            if (cache.TryGetValue(source, out var cached)) return cached;
            // With no graphics device the source comes back unchanged if it is a Texture2D, or
            // null otherwise, and nothing is cached.
            if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null) return source as Texture2D;
            var previous = RenderTexture.active;
            // Blitting into a temporary ARGB32 sRGB target gives readable pixels even when the
            // source texture itself is not CPU-readable.
            var tmp = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            Texture2D tex = null;
            try
            {
                Graphics.Blit(source, tmp);
                // ReadPixels copies from the active render texture, so the target must be active
                // first.
                RenderTexture.active = tmp;
                tex = new Texture2D(source.width, source.height, TextureFormat.RGBA32, true, false);
                tex.name = "Glacial_" + source.name;
                tex.filterMode = source.filterMode; tex.wrapMode = source.wrapMode;
                tex.ReadPixels(new Rect(0f, 0f, source.width, source.height), 0, 0);
                var pixels = tex.GetPixels32();
                for (var i = 0; i < pixels.Length; i++)
                {
                    var p = pixels[i];
                    // In icon mode, yellowish pixels are left untouched. A pixel counts when
                    // min(r,g) exceeds b by more than 12 and r and g are each above 65% of the
                    // other. Example: (200,180,40) gives 140 > 12, 200 > 117 and 180 > 130, so it
                    // is kept.
                    if (preserveBossOutline && (Mathf.Min(p.r, p.g) - p.b > 12 && p.r > p.g * .65f && p.g > p.r * .65f)) continue;
                    // Preserve icon relief. Linear blue from 0.55 through 0.86 reads as flat metal.
                    var lightness = Mathf.Pow(Mathf.Max(p.r, Mathf.Max(p.g, p.b)) / 255f, .72f);
                    // Snow mode uses the raw brightest channel with no curve. Example: a maximum
                    // of 128 gives 0.502 gray.
                    if (neutralSnow)
                    {
                        // Native albedo is white with grayscale contour data. Keep that data, but with no blue or steel tint.
                        var snow = Mathf.Max(p.r, Mathf.Max(p.g, p.b)) / 255f;
                        pixels[i] = new Color(snow, snow, snow, p.a / 255f);
                        continue;
                    }
                    // Worm mode blends slate (0.38,0.55,0.64) toward near-white by the curved
                    // lightness; max 128 gives 0.502^0.72 ≈ 0.61. Plain frost scales red by
                    // 0.82+0.18L and green by 0.94+0.06L, so L=0.61 gives about (0.57, 0.60,
                    // 0.61): shadows lean blue, highlights go white.
                    if (wormAlbedo)
                    {
                        var color = Color.Lerp(new Color(.38f, .55f, .64f), new Color(.94f, .98f, 1f), lightness);
                        color.a = p.a / 255f;
                        pixels[i] = color;
                    }
                    else
                        pixels[i] = new Color(lightness * (.82f + .18f * lightness), lightness * (.94f + .06f * lightness), lightness, p.a / 255f);
                }
                tex.SetPixels32(pixels);
                // Rebuilds mipmaps from the edited pixels and keeps the texture readable.
                tex.Apply(true, false);
                // Only a fully built texture is cached.
                cache.Add(source, tex);
                return tex;
            }
            catch
            {
                // A texture that was created but not finished is destroyed before the exception
                // goes on.
                if (tex) UnityEngine.Object.Destroy(tex);
                throw;
            }
            finally
            {
                // Runs on every path: restores the render target that was active before and
                // returns the temporary one to Unity's pool.
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(tmp);
            }
        }

        /// <summary>
        /// Builds a new sprite on each call over the cached icon-mode texture. Sprite.Create wants
        /// a pivot normalized to the rect, so the pixel pivot is divided by the rect's size.
        /// </summary>
        internal static Sprite FrostIcon(Sprite source)
        {
            if (!source) throw new InvalidOperationException("Native Perforator icon missing.");
            var sprite = Sprite.Create(FrostTexture(source.texture, true), source.rect, new Vector2(source.pivot.x / source.rect.width, source.pivot.y / source.rect.height), source.pixelsPerUnit);
            sprite.name = "Glacial_" + source.name;
            return sprite;
        }

        /// <summary>
        /// Clones a material once, frosts its textures in plain mode and recolors its tints. A
        /// material already named with the Glacial_ prefix is returned as is, so reprocessing does
        /// not frost it twice.
        /// </summary>
        internal static Material FrostMaterial(Material source)
        {
            if (!source) return null;
            if (source.name.StartsWith("Glacial_", StringComparison.Ordinal)) return source;
            if (materials.TryGetValue(source, out var cached)) return cached;
            var mat = new Material(source) { name = "Glacial_" + source.name };
            foreach (var property in new[] { "_MainTex", "_EmTex", "_EmissionMap", "_RemapTex" })
                if (mat.HasProperty(property) && mat.GetTexture(property))
                    mat.SetTexture(property, FrostTexture(mat.GetTexture(property)));
            foreach (var property in new[] { "_Color", "_TintColor", "_EmColor", "_EmissionColor" })
                if (mat.HasProperty(property))
                {
                    var c = mat.GetColor(property);
                    var lightness = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
                    // Colors are mapped through Ice by their brightest channel with no clamp, so
                    // HDR values stay bright. Example: (0.8,0.4,0.2) gives (0.624, 0.736, 0.8).
                    mat.SetColor(property, new Color(Ice.r * lightness, Ice.g * lightness, lightness, c.a));
                }
            materials.Add(source, mat);
            return mat;
        }

        /// <summary>
        /// Starts from FrostMaterial's clone, then replaces the albedo with worm-mode frost and
        /// sets fixed specular, rim, emission and flow values. The result is cached separately
        /// under the same native source.
        /// </summary>
        private static Material FrostWormMaterial(Material source)
        {
            if (!source) return null;
            // Materials that already carry the worm prefix are returned unchanged.
            if (source.name.StartsWith("GlacialWorm_", StringComparison.Ordinal)) return source;
            if (wormMaterials.TryGetValue(source, out var cached)) return cached;
            // Preserve only native normal data. Its native detail albedo multiplies at about 20% intensity;
            // combining that with another detailed albedo makes the entire worm indistinguishable from its floor.
            var mat = new Material(FrostMaterial(source)) { name = "GlacialWorm_" + source.name };
            // The albedo is read from the native source, not the frosted clone, so worm mode
            // recolors the original pixels.
            if (source.HasProperty("_MainTex") && source.GetTexture("_MainTex"))
                mat.SetTexture("_MainTex", FrostTexture(source.GetTexture("_MainTex"), false, true));
            if (source.HasProperty("_FlowHeightRamp") && source.GetTexture("_FlowHeightRamp"))
                mat.SetTexture("_FlowHeightRamp", FrostTexture(source.GetTexture("_FlowHeightRamp")));
            // During roar/detonation these textures tell shader graph where to paint flow-map content.
            // Keep them as snow: blue flow values otherwise overwrite the new albedo everywhere during special attacks.
            if (mat.HasProperty("_FlowEmissionStrength")) mat.SetFloat("_FlowEmissionStrength", 2.2f);
            // Fixed flow strengths, applied only where the shader exposes them.
            if (mat.HasProperty("_FlowDiffuseStrength")) mat.SetFloat("_FlowDiffuseStrength", .5f);
            // A white main color leaves the worm-mode albedo texture as the only source of the
            // body's color.
            if (mat.HasProperty("_Color")) mat.SetColor("_Color", Color.white);
            if (mat.HasProperty("_SpecularTint")) mat.SetColor("_SpecularTint", Ice);
            if (mat.HasProperty("_RimTint")) mat.SetColor("_RimTint", Ice);
            if (mat.HasProperty("_EmColor")) mat.SetColor("_EmColor", new Color(.72f, .93f, 1f));
            // Emission power is capped at 1.4, never raised.
            if (mat.HasProperty("_EmPower")) mat.SetFloat("_EmPower", Mathf.Min(mat.GetFloat("_EmPower"), 1.4f));
            if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", .65f);
            if (mat.HasProperty("_SpecularStrength")) mat.SetFloat("_SpecularStrength", .25f);
            wormMaterials.Add(source, mat);
            return mat;
        }

        /// <summary>
        /// Throws when the source is missing, so callers get either a frosted clone or an
        /// exception.
        /// </summary>
        internal static GameObject FrostPrefab(GameObject source, string name)
        {
            if (!source) throw new InvalidOperationException("Native model missing: " + name);
            // The clone is made without network registration and frosted in place; the source
            // prefab's materials are replaced only in the clone.
            var clone = PrefabAPI.InstantiateClone(source, name, false);
            FrostModel(clone);
            return clone;
        }

        /// <summary>
        /// Frosts every renderer, renderer-info list, light and particle system under root. With
        /// wormBody, non-particle renderers get worm materials and particle renderers still get
        /// plain frost.
        /// </summary>
        internal static void FrostModel(GameObject root, bool wormBody = false)
        {
            foreach (var renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                var shared = renderer.sharedMaterials;
                for (var i = 0; i < shared.Length; i++)
                    shared[i] = wormBody && !(renderer is ParticleSystemRenderer) ? FrostWormMaterial(shared[i]) : FrostMaterial(shared[i]);
                // Written back because the array is a copy.
                renderer.sharedMaterials = shared;
            }
            // Some loadout/display models publish their default material through CharacterModel.RendererInfo,
            // not only Renderer.sharedMaterials. Cover those too.
            foreach (var model in root.GetComponentsInChildren<CharacterModel>(true))
            {
                if (model.baseRendererInfos == null) continue;
                // RendererInfo is a struct, so the entries are edited in a cloned array and the
                // whole array is assigned back.
                var infos = (CharacterModel.RendererInfo[])model.baseRendererInfos.Clone();
                for (var i = 0; i < infos.Length; i++)
                {
                    var original = infos[i].defaultMaterial;
                    // When only an Addressables reference is set, the native material is loaded
                    // synchronously so it can be frosted.
                    if (!original && infos[i].defaultMaterialAddress != null && infos[i].defaultMaterialAddress.RuntimeKeyIsValid())
                        original = Load<Material>(infos[i].defaultMaterialAddress.RuntimeKey);
                    infos[i].defaultMaterial = wormBody && !(infos[i].renderer is ParticleSystemRenderer) ? FrostWormMaterial(original) : FrostMaterial(original);
                    // The address is cleared so the entry holds only the frosted material.
                    infos[i].defaultMaterialAddress = null;
                }
                model.baseRendererInfos = infos;
                // Asks the CharacterModel to apply the replaced renderer infos.
                model.forceUpdate = true;
            }
            foreach (var display in root.GetComponentsInChildren<ItemDisplay>(true))
            {
                if (display.rendererInfos == null) continue;
                var infos = (CharacterModel.RendererInfo[])display.rendererInfos.Clone();
                for (var i = 0; i < infos.Length; i++)
                {
                    var original = infos[i].defaultMaterial;
                    if (!original && infos[i].defaultMaterialAddress != null && infos[i].defaultMaterialAddress.RuntimeKeyIsValid())
                        original = Load<Material>(infos[i].defaultMaterialAddress.RuntimeKey);
                    infos[i].defaultMaterial = FrostMaterial(original);
                    infos[i].defaultMaterialAddress = null;
                }
                display.rendererInfos = infos;
                // Elite recoloring is turned off so the frosted display keeps its own colors.
                display.canBeEliteRecolored = false;
            }
            foreach (var light in root.GetComponentsInChildren<Light>(true)) light.color = Ice;
            foreach (var particle in root.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = particle.main;
                main.startColor = Ice;
                var colors = particle.colorOverLifetime;
                if (colors.enabled)
                {
                    var native = colors.color;
                    var gradient = new Gradient();
                    // The native alpha keys are kept when there is a gradient; otherwise a fade
                    // from fully opaque to transparent is used.
                    var alpha = native.gradient != null ? native.gradient.alphaKeys : new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) };
                    gradient.SetKeys(new[] { new GradientColorKey(Ice, 0f), new GradientColorKey(Color.white, 1f) }, alpha);
                    colors.color = gradient;
                }
            }
        }

        /// <summary>
        /// Returns how many distinct rule sets received display rules for Plugin.Item.
        /// </summary>
        internal static int AddDisplays()
        {
            var added = 0;
            // Several bodies or models can share one rule set; the set is used to handle each one
            // only once.
            var sets = new HashSet<ItemDisplayRuleSet>();
            foreach (var body in BodyCatalog.allBodyPrefabs)
                foreach (var model in body.GetComponentsInChildren<CharacterModel>(true))
                {
                    var set = model.itemDisplayRuleSet;
                    if (!set || !sets.Add(set)) continue;
                    var group = set.GetItemDisplayRuleGroup(Plugin.SourceItem.itemIndex);
                    // Rule sets with no rules for the source item are skipped and not counted.
                    if (group.rules == null || group.rules.Length == 0) continue;
                    // Rules are edited in a cloned array, so the source item's rule group keeps
                    // its native prefabs.
                    var rules = (ItemDisplayRule[])group.rules.Clone();
                    for (var i = 0; i < rules.Length; i++)
                    {
                        var source = rules[i].followerPrefab;
                        // Rules that hold only an address are resolved by a synchronous load;
                        // rules with neither prefab nor valid address are left as they are.
                        if (!source && rules[i].followerPrefabAddress != null && rules[i].followerPrefabAddress.RuntimeKeyIsValid())
                            source = Load<GameObject>(rules[i].followerPrefabAddress.RuntimeKey);
                        if (!source) continue;
                        if (!displays.TryGetValue(source, out var frosted))
                        {
                            frosted = FrostPrefab(source, "DisplayGlacial_" + source.name);
                            displays.Add(source, frosted);
                        }
                        rules[i].followerPrefab = frosted; rules[i].followerPrefabAddress = null;
                    }
                    // The copied, frosted rules become Plugin.Item's group in the same rule set.
                    set.SetDisplayRuleGroup(Plugin.Item, new DisplayRuleGroup { rules = rules });
                    // Runtime values are regenerated after the group changes so the set's lookup
                    // data includes the new rules.
                    set.GenerateRuntimeValues();
                    added++;
                }
            return added;
        }
    }
}
