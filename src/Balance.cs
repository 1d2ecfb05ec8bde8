/*
 * Holds the item's tuning constants and guards that turn a proc coefficient into a percent chance
 * and a hit plus stack count into burst damage, returning zero for nonpositive, infinite or NaN
 * input.
 */
using System;

namespace GlacialPerforator;

internal static class Balance {
    internal const float Chance = 10f;
    internal const float DamagePerStack = 6f;
    internal const float Radius = 6f;
    internal const float SlowDuration = 3f;
    internal const float Delay = .35f; internal const float ProcCoefficient = .7f; internal const float WormDelay = .9f; internal const float WormRadius = 13f;

    internal static bool PositiveFinite(float x) => x > 0f && !float.IsInfinity(x) && !float.IsNaN(x);
    /// <summary>
    /// A coefficient of 1 gives a 10 percent chance, and a coefficient of 0.7 gives 7 percent; the
    /// result is capped at 100.
    /// </summary>
    internal static float RollChance(float coefficient) => PositiveFinite(coefficient) ? Math.Min(100f, Chance * coefficient) : 0f;
    internal static float Damage(float hit, int count) {
        if (!PositiveFinite(hit) || count <= 0) return 0f;
        // The product is computed in double so that overflow can be detected. For example, a hit
        // of 20 with 3 stacks gives 20*6*3 = 360.
        double total = (double)hit * DamagePerStack * count;
        return total > float.MaxValue ? 0f : (float)total;
    }
}
