/*
 * Adds a host-side console command that summons one hostile Glacial Worm. It places the worm on
 * the ground about 35 m ahead of where the caller faces. It does nothing without an active server,
 * a run and a living caller body.
 */
using RoR2;
using UnityEngine.Networking;
using UnityEngine;

namespace GlacialPerforator;

internal static class TestCommands {
    [ConCommand(commandName = "glacial_spawn", flags = ConVarFlags.SenderMustBeServer, helpText = "Spawn one hostile Glacial Worm near the host. Requires an active run and a living player. Does not add teleporter rewards.")]
    static void Spawn(ConCommandArgs args) {
        if (!NetworkServer.active || !Run.instance) { Debug.Log("glacial_spawn: start a single-player run or host a multiplayer run first."); return; }
        var body = args.senderBody; if (!body || !body.healthComponent || !body.healthComponent.alive) { Debug.Log("glacial_spawn: you must be alive in the run."); return; }
        // The aim direction is flattened to the horizontal plane. Aiming straight up or down
        // leaves a near-zero vector, so the next line falls back to world forward.
        Vector3 forward = Vector3.ProjectOnPlane(body.inputBank ? body.inputBank.aimDirection : body.transform.forward, Vector3.up).normalized;
        if (forward.sqrMagnitude < .01f) forward = Vector3.forward;
        Vector3 position = body.footPosition + forward * 35f;
        // The ray starts 100 m above the target point and travels 300 m down. Ground from 100 m
        // above to 200 m below the caller's feet is found; triggers and non-world layers are
        // ignored.
        if (!Physics.Raycast(position + Vector3.up * 100f, Vector3.down, out RaycastHit hit, 300f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) {
            Debug.Log("glacial_spawn: no terrain ahead. Face an open area of the stage and try again."); return;
        }
        // The spawn point is raised 2 m above the hit point.
        position = hit.point + Vector3.up * 2f;

        // With no summoner body and the Monster team, the worm spawns as an ordinary enemy at the
        // run's ambient level, even when the team is at its member limit.
        bool success = new MasterSummon {
            masterPrefab = Worm.Master,
            position = position,
            rotation = Quaternion.identity,
            teamIndexOverride = TeamIndex.Monster,
            useAmbientLevel = true,
            ignoreTeamMemberLimit = true,
            summonerBodyObject = null
        }.Perform();
        Debug.Log(success ? "Glacial Worm spawned ahead. This test spawn is not a teleporter encounter; use Tricorn to test its boss item." : "glacial_spawn: summon failed; check the BepInEx log.");
    }
}
