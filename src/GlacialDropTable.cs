/*
 * Supplies a single pickup, the registered Glacial item, for any roll, or reports no pickups while
 * that item is unset or has no catalog index.
 */
using System.Collections.Generic;
using RoR2;

namespace GlacialPerforator {
    public sealed class GlacialDropTable : PickupDropTable {
        PickupIndex Pickup => Plugin.Item && Plugin.Item.itemIndex != ItemIndex.None ? PickupCatalog.FindPickupIndex(Plugin.Item.itemIndex) : PickupIndex.none;
        public override int GetPickupCount() => Pickup == PickupIndex.none ? 0 : 1;
        protected override UniquePickup GeneratePickupPreReplacement(Xoroshiro128Plus rng) => new UniquePickup(Pickup);
        /// <summary>
        /// Adds at most one pickup, whatever count asks for.
        /// </summary>
        protected override void GenerateDistinctPickupsPreReplacement(List<UniquePickup> output, int count, Xoroshiro128Plus rng) { if (count > 0 && GetPickupCount() > 0) output.Add(new UniquePickup(Pickup)); }
    }
}
