using HarmonyLib;
using UnityEngine;

namespace PlacementPlus.Patches
{
    // ---------------------------------------------------------------------
    // Furniture revert guard.
    // Blocks the reset to the furniture object for a frozen interactable, so
    // the saved offset is kept.
    // ---------------------------------------------------------------------
    [HarmonyPatch(typeof(Interactable), "ResetToFurnitureObject")]
    internal static class FurnitureRevertGuardPatch
    {
        static bool Prefix(Interactable __instance)
        {
            try
            {
                if (!(PlacementConfig.PrecisionPlacement?.Value ?? true)) return true;
                if (__instance == null) return true;
                // Only frozen interactables are guarded; all others reset as stock.
                if (!FrozenMark.IsFrozen(__instance)) return true;

                if (PlacementController.Verbose)
                    Plugin.Logger.LogInfo($"[PlacementPlus] furniture-revert guard blocked reset on {PlacementController.PresetName(__instance)}");
                // Returning false skips the original reset entirely.
                return false; // keep the saved offset
            }
            catch { return true; }
        }
    }
}
