using HarmonyLib;
using UnityEngine;

namespace PlacementPlus.Patches
{
    // ---------------------------------------------------------------------
    // Own-path breaker actions — ActionController.CloseBreaker / OpenBreaker
    //
    // For our breakers the action is replaced by a direct switch flip;
    // every other breaker takes the stock path.
    // ---------------------------------------------------------------------
    [HarmonyPatch(typeof(ActionController), "CloseBreaker")]
    internal static class ShutterCloseBreakerPatch
    {
        private static bool Prefix(Interactable what, Actor who)
        {
            try
            {
                // When shutters are disabled, even our breakers take the stock path.
                if (!ApartmentShutters.Enabled) return true;
                if (ApartmentShutters.IsOurBreaker(what))
                {
                    // false is the closed state; the open action below passes true. Both still go
                    // through the SetSwitchState patches.
                    what.SetSwitchState(false, who, true, false, false);
                    return false;
                }
            }
            catch { }
            return true;
        }
    }

    [HarmonyPatch(typeof(ActionController), "OpenBreaker")]
    internal static class ShutterOpenBreakerPatch
    {
        private static bool Prefix(Interactable what, Actor who)
        {
            try
            {
                if (!ApartmentShutters.Enabled) return true;
                if (ApartmentShutters.IsOurBreaker(what))
                {
                    what.SetSwitchState(true, who, true, false, false);
                    return false;
                }
            }
            catch { }
            return true;
        }
    }

    // ---------------------------------------------------------------------
    // Placement — unlock the lockable parts of a placed shutter breaker
    //
    // When a user-placed furniture carries one of our breakers, every
    // integrated interactable with a lock (or a locked starting state) is
    // set unlocked.
    // ---------------------------------------------------------------------
    [HarmonyPatch(typeof(NewRoom), "AddFurnitureCustom", new System.Type[] { typeof(PlayerApartmentController.FurniturePlacement) })]
    internal static class ShutterBreakerPlacePatch
    {
        private static void Postfix(FurnitureLocation __result)
        {
            try
            {
                // Only player-placed furniture is considered.
                if (!ApartmentShutters.Enabled || __result == null || !__result.userPlaced) return;
                var list = __result.integratedInteractables;
                if (list == null) return;

                // Only continue if this placement carries one of our breakers.
                bool ours = false;
                for (int i = 0; i < list.Count; i++)
                    if (list[i] != null && list[i].preset != null && ApartmentShutters.IsOurBreaker(list[i])) ours = true;
                if (!ours) return;

                for (int i = 0; i < list.Count; i++)
                {
                    Interactable io = list[i];
                    if (io == null || io.preset == null) continue;
                    // Items with no lock and a starting state of unlocked are left alone.
                    if (io.preset.includeLock != null || io.preset.startingLockState)
                    {
                        // Each unlock is isolated so one failure doesn't stop the rest.
                        try { io.SetLockedState(false, null, true, false); } catch { }
                    }
                }
            }
            catch { }
        }
    }

    // ---------------------------------------------------------------------
    // Uninstall — force-open the shutter door before the breaker is removed
    // ---------------------------------------------------------------------
    internal static class ShutterBreakerRemoval
    {
        /// <summary>Open the breaker's window door (unlock) before teardown.</summary>
        internal static void OpenBefore(Interactable inter)
        {
            try
            {
                if (inter == null || inter.preset == null) return;
                if (ApartmentShutters.IsOurBreaker(inter) &&
                    inter.preset.specialCaseFlag == InteractablePreset.SpecialCase.Breaker)
                {
                    // Opening the door first keeps a removed breaker from leaving its window
                    // sealed.
                    ApartmentShutters.DriveDoors(inter, true);
                }
            }
            catch { }
        }
    }

    // Open the shutter door before the interactable is deleted.
    [HarmonyPatch(typeof(Interactable), "Delete")]
    internal static class ShutterDeletePatch
    {
        private static void Prefix(Interactable __instance)
        {
            // The prefix has no return value, so Delete always runs afterwards.
            ShutterBreakerRemoval.OpenBefore(__instance);
        }
    }
}
