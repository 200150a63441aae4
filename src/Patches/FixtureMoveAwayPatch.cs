using HarmonyLib;
using UnityEngine;

namespace PlacementPlus.Patches
{
    // ---------------------------------------------------------------------
    // Precision Placement (furniture ghost).
    // After the game positions the decor ghost, the cursor is shifted by the
    // configured fixture offset and snapped back onto the 0.3m grid.
    // ---------------------------------------------------------------------
    [HarmonyPatch(typeof(PlayerApartmentController), "UpdateFurnitureDesiredPosition")]
    internal static class FixtureMoveAwayPatch
    {
        // The returned NewNode is replaced by the node under the corrected
        // cursor; if there is none, the placement is flagged invalid.
        static void Postfix(PlayerApartmentController __instance, ref NewNode __result)
        {
            try
            {
                if (!(PlacementConfig.FixtureMoveAway?.Value ?? true)) return;
                if (__instance == null || !__instance.furniturePlacementMode) return;
                // A zero offset leaves the vanilla ghost and its node untouched.
                if (PlacementController.FixtureOffsetX == 0f && PlacementController.FixtureOffsetZ == 0f) return;

                PlayerApartmentController.FurniturePlacement f = __instance.furnPlacement;
                if (f == null || f.preset == null || f.preset.classes == null || f.preset.classes.Count == 0) return;
                FurnitureClass c = f.preset.classes[0];
                // Wall pieces and wall-snapping pieces keep their vanilla position.
                if (c == null || c.wallPiece || c.useWallSnappingInDecorMode) return;

                Transform cur = __instance.placementCursor;
                if (cur == null) return;

                // Shift the cursor by the offset, then snap it back to the grid.
                Vector3 l = cur.localPosition;
                // The offset is applied in the cursor's local space, then the snap below is done
                // in world space.
                cur.localPosition = new Vector3(l.x + PlacementController.FixtureOffsetX, l.y,
                                                l.z + PlacementController.FixtureOffsetZ);
                Vector3 sp = cur.position;
                // Example: a world x of 1.37 becomes round(4.57) * 0.3 = 1.5. The y value is not
                // snapped.
                cur.position = new Vector3(Mathf.Round(sp.x / 0.3f) * 0.3f,
                                           sp.y,
                                           Mathf.Round(sp.z / 0.3f) * 0.3f);

                // Look up the node under the corrected cursor.
                // CityData and PathFinder singletons are assumed live; a null throws and is
                // swallowed, leaving the vanilla result.
                Vector3Int nodePos = CityData.Instance.RealPosToNodeInt(cur.position);
                // When no node is found, __result keeps the vanilla node but the placement is
                // marked invalid.
                if (PathFinder.Instance.nodeMap.TryGetValue(nodePos, out NewNode node) && node != null)
                    __result = node;
                else
                    __instance.isPlacementValid = false;
            }
            catch { }
        }
    }
}
