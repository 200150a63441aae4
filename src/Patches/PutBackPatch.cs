using System;
using HarmonyLib;
using UnityEngine;
using BepInEx.Logging;

namespace PlacementPlus.Patches;

/// <summary>
/// Restores the pose of a frozen item when it is put back out of an inventory slot.
///
/// Prefix: when the held item carries a frozen mark within 2.5 m of the player camera, a requested
/// throw is cancelled so the item is not thrown. Any other throw is left to native behaviour.
///
/// Postfix: if the item is still near its stored pose, or the camera was within range, the stored
/// position and rotation are reapplied, physics is switched off and the controller disabled.
/// Otherwise the frozen mark is cleared.
/// </summary>
[HarmonyPatch(typeof(FirstPersonItemController), nameof(FirstPersonItemController.EmptySlot))]
internal static class PutBackPatch
{
    // State captured in the Prefix and handed to the Postfix.
    internal struct Cap
    {
        public bool valid;
        public Interactable inter;
        public bool frozen;
        public Vector3 pos;
        public Vector3 euler;
        public float camDist;
    }

    private static void Prefix(FirstPersonItemController.InventorySlot emptySlot,
        ref bool throwObject, bool destroyObject, out Cap __state)
    {
        __state = default;
        try
        {
            if (!(PlacementConfig.PutBackRestorePose?.Value ?? true)) return;
            if (destroyObject) return;
            // Skipped while the other placement entry point is running, so the two paths do not
            // both move the same item.
            if (PlacementController.HandEntryInProgress) return;

            Interactable inter = emptySlot != null ? emptySlot.GetInteractable() : null;
            if (inter == null) return;

            bool hasPose = FrozenMark.TryGetPose(inter, out Vector3 pos, out Vector3 euler);

            // Distance from the player camera to the stored pose.
            float camDist = 999f;
            try
            {
                if (hasPose && Player.Instance != null && Player.Instance.cam != null)
                    camDist = Vector3.Distance(Player.Instance.cam.transform.position, pos);
            }
            catch { }

            // This must come after camDist is computed. Clearing throwObject here turns the call
            // into a plain drop, and Postfix then sees false and restores the pose.
            if (throwObject)
            {
                // Only a frozen item within reach has its throw cancelled; every other throw is untouched.
                if (hasPose && camDist <= 2.5f)
                    throwObject = false;
                else
                    return;
            }

            // Only reached when no throw remains, either because none was asked for or because it
            // was cancelled. A throw that is allowed returns earlier, so Postfix does nothing for
            // it.
            __state.valid = true;
            __state.inter = inter;
            __state.frozen = hasPose;
            __state.pos = pos;
            __state.euler = euler;
            __state.camDist = camDist;
        }
        catch
        {
            // Any failure leaves valid false, so Postfix skips the item rather than acting on
            // partial state.
            __state = default;
        }
    }

    private static void Postfix(bool throwObject, bool destroyObject, Cap __state)
    {
        try
        {
            // Non-short-circuit ORs; every condition is cheap and none can throw. A throw that
            // went ahead or a destroyed item never gets its pose restored.
            if (!__state.valid | throwObject | destroyObject) return;
            if (PlacementController.HandEntryInProgress) return;
            Interactable inter = __state.inter;
            if (inter == null || !__state.frozen) return;

            // The 2 m tolerance still restores an item that native code dropped near its stored
            // spot even though the camera was out of reach. For example, with camDist 4 and the
            // item landing 1.5 m from the stored pose, the pose is restored.
            bool restored = __state.camDist <= 2.5f || Vector3.Distance(inter.wPos, __state.pos) <= 2f;

            if (PlacementController.Verbose)
                Plugin.Logger.LogWarning($"[PlacementPlus] PUTBACK {PlacementController.PresetName(inter)}: " +
                    $"stored={PlacementController.V(__state.pos)} euler={PlacementController.V(__state.euler)} " +
                    $"finalWPos={PlacementController.V(inter.wPos)} dist={Vector3.Distance(inter.wPos, __state.pos):0.###} " +
                    $"camDist={__state.camDist:0.##} -> {(restored ? "RESTORE" : "CLEAR")}");

            if (restored)
            {
                Diag.DumpPhysState("PUTBACK-NATIVE", inter);
                Quaternion rot = Quaternion.Euler(__state.euler);
                InteractableController c = inter.controller;
                // When the controller has an alternative physics parent, that transform is the one
                // that gets moved.
                Transform root = c != null ? (c.alternativePhysicsParent != null ? c.alternativePhysicsParent : c.transform) : null;
                // The pose is set once here, then set again after physics is switched off.
                // SetPhysics may move the root, and the second call puts it back.
                if (root != null) root.SetPositionAndRotation(__state.pos, rot);
                if (c != null)
                {
                    // Velocities are zeroed before physics is switched off, so no leftover motion
                    // carries over from the drop.
                    try { if (c.rb != null) { c.rb.velocity = Vector3.zero; c.rb.angularVelocity = Vector3.zero; } } catch { }
                    c.SetPhysics(false, null);
                    c.enabled = false;
                    try { if (root != null) root.SetPositionAndRotation(__state.pos, rot); } catch { }
                }
                // Both the world pose and the spawn pose are overwritten, so the item keeps the
                // stored pose from here on.
                try { inter.wPos = __state.pos; inter.wEuler = __state.euler; inter.spWPos = __state.pos; inter.spWEuler = __state.euler; } catch { }
                inter.SetSpawnPositionRelevent(true);
                if (PlacementController.Verbose)
                {
                    Vector3 altPos = root != null ? root.position : Vector3.zero;
                    Plugin.Logger.LogWarning($"[PlacementPlus] PUTBACK {PlacementController.PresetName(inter)} restored: altParent={PlacementController.V(altPos)} wPos={PlacementController.V(inter.wPos)}");
                }
                Diag.DumpAnchors("PUTBACK-POST", inter);
                PlacementController.PendingDiag = inter;
                PlacementController.WatchAfterPutback(inter);
            }
            else
            {
                // Neither the reach test nor the distance test passed, so the item ended up
                // elsewhere and its mark no longer describes where it is.
                FrozenMark.ClearFrozen(inter);                     // stale mark
            }
        }
        catch { }
    }
}

/// <summary>Preset names of the security fixtures handled by the placement guard.</summary>
internal static class SecurityFixtures
{
    /// <summary>
    /// Matching ignores case, so preset names that differ only in letter case still count as
    /// security fixtures.
    /// </summary>
    internal static readonly System.Collections.Generic.HashSet<string> Names =
        new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SecurityCamera", "SentryGun", "ScoutLaser", "AlarmSwitch", "AlarmSiren"
        };
}

/// <summary>
/// After native per-frame revalidation, when a known security fixture is being placed and native
/// placement is invalid, but the placement node lies in the placement room, validity is re-asserted
/// and the preview materials are tinted with the valid colour.
/// </summary>
[HarmonyPatch(typeof(PlayerApartmentController), nameof(PlayerApartmentController.Update))]
internal static class SecurityDecorPlaceablePatch
{
    private static float _lastLog;

    private static void Postfix(PlayerApartmentController __instance)
    {
        try
        {
            if (!(PlacementConfig.IncludeSecurity?.Value ?? true)) return;
            if (__instance == null || !__instance.furniturePlacementMode) return;
            var fp = __instance.furnPlacement;
            if (fp == null || fp.preset == null) return;
            string preset = fp.preset.name ?? "";
            if (!SecurityFixtures.Names.Contains(preset)) return;

            var node = __instance.placementNode;
            var covers = fp.coversNodes;
            int coverCount = covers != null ? covers.Count : -1;
            bool nodeOk = node != null && node.room != null;
            bool roomOk = nodeOk && __instance.furnPlacementRoom != null && node.room == __instance.furnPlacementRoom;
            bool nativeValid = __instance.isPlacementValid;

            // Logging is limited to about one line every 0.75 s, because this runs every frame.
            if (PlacementController.Verbose && Time.time - _lastLog > 0.75f)
            {
                _lastLog = Time.time;
                Plugin.Logger.LogInfo($"[PlacementPlus] security placement {preset}: validBefore={nativeValid} " +
                    $"node={node != null} roomMatch={roomOk} covers={coverCount}");
            }

            if (nativeValid) return;                               // native already valid
            // Validity is only forced when the node is in the same room as the placement. Anywhere
            // else the native rejection stands.
            if (!nodeOk || !roomOk) return;                        // outside the placement room: keep native result

            fp.anchorNode = node;
            // An empty cover list gets the anchor node added, so the placement covers at least one
            // node. A null list is left as it is.
            if (covers != null && covers.Count == 0) covers.Add(node);

            __instance.isPlacementValid = true;
            try
            {
                var mats = __instance.cloneMaterials;              // tint preview with the valid colour
                if (mats != null)
                {
                    var valid = __instance.placementValidLerpColour;
                    for (int i = 0; i < mats.Count; i++)
                    {
                        var m = mats[i];
                        if (m == null) continue;
                        // Both emission property spellings are set, so the tint shows whichever
                        // one the shader uses.
                        m.SetColor("_EmissionColour", valid);
                        m.SetColor("_EmissiveColor", valid);
                    }
                }
            }
            catch { }
        }
        catch (System.Exception e)
        {
            Plugin.Logger.LogWarning($"[PlacementPlus] security placement guard error: {e.Message}");
        }
    }
}

/// <summary>
/// Clears the frozen mark when the item is thrown (DropThis with throwThis == true); other drops
/// leave the mark in place.
/// </summary>
[HarmonyPatch(typeof(InteractableController), nameof(InteractableController.DropThis))]
internal static class ThrowUnmarkPatch
{
    private static void Postfix(InteractableController __instance, bool throwThis)
    {
        try
        {
            // Only a real throw clears the mark. Drops with throwThis false, including the ones
            // PutBackPatch turns into drops, keep it.
            if (!throwThis || __instance == null) return;
            FrozenMark.ClearFrozen(__instance.interactable);
        }
        catch { }
    }
}
