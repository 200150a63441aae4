using HarmonyLib;
using UnityEngine;

namespace PlacementPlus.Patches
{
    // ---------------------------------------------------------------------
    // Physics freeze guard.
    // A frozen interactable that is not carried and still sits within 0.25m
    // of its saved pose is kept asleep when something tries to turn physics on.
    // ---------------------------------------------------------------------
    [HarmonyPatch(typeof(InteractableController), "SetPhysics")]
    internal static class PhysicsFreezeGuardPatch
    {
        static bool Prefix(InteractableController __instance, bool val)
        {
            try
            {
                // Turning physics off is never blocked.
                if (!val) return true;
                if (!(PlacementConfig.PrecisionPlacement?.Value ?? true)) return true;
                // A carried item always gets physics so it can be moved.
                if (__instance == null || __instance.isCarriedByPlayer) return true;

                Interactable inter = __instance.interactable;
                if (inter == null) return true;
                if (!FrozenMark.IsFrozen(inter)) return true;

                if (FrozenMark.TryGetPose(inter, out Vector3 savedPos, out Vector3 _))
                {
                    // The distance is measured on the object that physics actually moves.
                    Transform physT = __instance.alternativePhysicsParent != null
                        ? __instance.alternativePhysicsParent : __instance.transform;
                    float dist = Vector3.Distance(physT.position, savedPos);
                    // Beyond 0.25m the object is treated as moved away, for example knocked, and
                    // is allowed to wake.
                    if (dist > 0.25f) return true; // moved away: let it wake

                    if (PlacementController.Verbose)
                        Plugin.Logger.LogInfo($"[PlacementPlus] guard blocked wake on {PlacementController.PresetName(inter)} dist={dist:0.###}");
                }
                // A frozen item with no saved pose is also kept asleep.
                return false;
            }
            catch { return true; }
        }
    }
}
