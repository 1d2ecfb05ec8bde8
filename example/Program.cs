// The start: the host's part. BepInEx loads the plug-in, the game loads, a run starts, typed lines go to the console, then quitting.
using RoR2;
using System.Linq;
using UnityEngine;

new GameObject("BepInEx_Manager").AddComponent<GlacialPerforator.Plugin>();
RoR2Application.Load();
var run = Run.Begin("frozenwall");
foreach (var category in run.monsters.poolCategories.SelectMany(c => c.alwaysIncluded.Concat(c.includedIfConditionsMet).Concat(c.includedIfNoConditionsMet)).SelectMany(e => e.dccs.categories))
    System.Console.WriteLine($"{category.name}: " + string.Join(", ", category.cards.Select(c => $"{c.spawnCard.name} x{c.selectionWeight}")));
// After each line, a second of game time: each worm crashes into the ground where it is and leaves it.
for (string line; (line = System.Console.ReadLine()) != null; RoR2.Orbs.OrbManager.instance.Advance(1f)) {
    RoR2.Console.Submit(run.player, line);
    foreach (var worm in Object.FindObjectsOfType<WormBodyPositions2>()) { worm.OnEnterSurface(worm.transform.position, Vector3.up); worm.OnExitSurface(worm.transform.position, Vector3.up); }
}
RoR2Application.Quit();
