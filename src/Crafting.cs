/*
 * Builds and registers a crafting definition with one recipe that takes the ItemDefs loaded from
 * the IceRing and Missile addresses and drops one of this item. It throws if registration is
 * refused.
 */
using RoR2;
using R2API;

namespace GlacialPerforator;

internal static class Crafting {
    internal static CraftableDef Definition;

    internal static void Register() {
        Definition = UnityEngine.ScriptableObject.CreateInstance<CraftableDef>();
        Definition.name = "CraftableGlacialPerforator";
        // Register must run after Plugin.Item is assigned, because its current value is stored
        // here as the output.
        Definition.pickup = Plugin.Item;
        Definition.recipes = new[] {
            new Recipe {
                amountToDrop = 1,
                ingredients = new[] {
                    Ingredient("RoR2/Base/ElementalRings/IceRing.asset"),
                    Ingredient("RoR2/Base/Missile/Missile.asset")
                }
            }
        };
        if (!ContentAddition.AddCraftableDef(Definition)) throw new System.InvalidOperationException("Glacial Perforator recipe registration failed.");
    }

    /// <summary>
    /// Each ingredient matches one item by its loaded ItemDef, and its empty tag arrays add no
    /// required or forbidden tags.
    /// </summary>
    static RecipeIngredient Ingredient(string address) => new RecipeIngredient {
        type = IngredientTypeIndex.Item,
        pickup = Visuals.Load<ItemDef>(address),
        requiredTags = System.Array.Empty<ItemTag>(),
        forbiddenTags = System.Array.Empty<ItemTag>()
    };
}
