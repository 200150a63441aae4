using HarmonyLib;
using UnityEngine;

namespace PlacementPlus.Patches
{
    // ---------------------------------------------------------------------
    // Ceiling-Item Drop Fix.
    //
    // A carried ceiling-mode item is held with its centre 1.0 under the
    // ceiling, so an item whose collider half-height is below 1.0 hangs with
    // its top below the ceiling. After each controller Update the carried
    // item is lifted by 1.0 - half-height, so its top meets the ceiling.
    // ---------------------------------------------------------------------
    [HarmonyPatch(typeof(InteractableController), "Update")]
    internal static class CeilingItemFixPatch
    {
        static void Postfix(InteractableController __instance)
        {
            try
            {
                // A missing CeilingFixItems entry counts as on.
                if (!(PlacementConfig.CeilingFixItems?.Value ?? true)) return;
                if (__instance == null || !__instance.isCarriedByPlayer) return;

                // Leave the item alone while the placement mode is active.
                if (PlacementController.ModeActive) return;

                Interactable inter = __instance.interactable;
                if (inter == null || inter.preset == null) return;

                // Only items using the ceiling placement mode.
                if (inter.preset.apartmentPlacementMode != InteractablePreset.ApartmentPlacementMode.Ceiling)
                    return;

                // Only while the carried placement is valid.
                if (!__instance.apartmentPlacementIsValid) return;

                float extY = __instance.colliderExtents.y;
                // Zero or negative extents would give a lift of the full 1.0, so they are skipped.
                if (extY <= 0f) return;

                // Example: a half-height of 0.4 gives a 0.6 lift, so the centre sits 0.4 under the
                // ceiling and the top meets it.
                float delta = 1.0f - extY;

                // Apply when the half-height is under 1.0, i.e. the top
                // would hang below the ceiling.
                if (delta > 0.01f)
                {
                    // Cap >2m lifts — degenerate geometry guard.
                    delta = Mathf.Min(delta, 2.0f);

                    // Lift the visual/physics object.
                    Transform physT = __instance.alternativePhysicsParent != null
                        ? __instance.alternativePhysicsParent : __instance.transform;
                    Vector3 p = physT.position;
                    physT.position = new Vector3(p.x, p.y + delta, p.z);

                    // Keep the interactable's world position in sync.
                    Vector3 lsp = inter.wPos;
                    // Without this the interactable's stored position would lag behind the lifted
                    // transform.
                    inter.wPos = new Vector3(lsp.x, lsp.y + delta, lsp.z);
                }
            }
            catch { }
        }
    }
}
