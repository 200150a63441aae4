using HarmonyLib;

namespace PlacementPlus.Patches
{
    // ---------------------------------------------------------------------
    // Registration skips for the shutter breakers and doors PlacementPlus
    // places: they are kept out of the floor/address security and breaker
    // registration, so only their own switch drives them.
    // ---------------------------------------------------------------------

    internal static class ShutterBreakerRegister
    {
        /// <summary>False (skip the original) for a breaker PlacementPlus placed.</summary>
        internal static bool Skip(Interactable newObject)
        {
            // Any exception falls through to true, so the stock registration runs.
            try { if (ApartmentShutters.IsOurBreaker(newObject)) return false; } catch { }
            return true;
        }
    }

    [HarmonyPatch(typeof(NewFloor), "AddSecurityDoor")]
    internal static class ShutterDoorRegisterPatch
    {
        // Skip the door driven by one of our shutter breakers; every other door
        // gets its stock registration.
        private static bool Prefix(Interactable newInteractable)
        {
            // An exception falls through to stock door registration.
            try { if (ApartmentShutters.IsOurDoor(newInteractable)) return false; }
            catch { }
            return true;
        }
    }

    // ---------------------------------------------------------------------
    // Floor breaker registration
    // ---------------------------------------------------------------------
    [HarmonyPatch(typeof(NewFloor), "SetBreakerDoors")]
    internal static class FloorSetBreakerDoorsPatch
    {
        /// <summary>
        /// The same skip rule is used for all six floor and address breaker hooks, so our breakers
        /// are kept out of every one.
        /// </summary>
        private static bool Prefix(Interactable newObject) { return ShutterBreakerRegister.Skip(newObject); }
    }

    [HarmonyPatch(typeof(NewFloor), "SetBreakerLights")]
    internal static class FloorSetBreakerLightsPatch
    {
        private static bool Prefix(Interactable newObject) { return ShutterBreakerRegister.Skip(newObject); }
    }

    [HarmonyPatch(typeof(NewFloor), "SetBreakerSecurity")]
    internal static class FloorSetBreakerSecurityPatch
    {
        private static bool Prefix(Interactable newObject) { return ShutterBreakerRegister.Skip(newObject); }
    }

    // ---------------------------------------------------------------------
    // Address breaker registration
    // ---------------------------------------------------------------------
    [HarmonyPatch(typeof(NewAddress), "SetBreakerDoors")]
    internal static class AddrSetBreakerDoorsPatch
    {
        private static bool Prefix(Interactable newObject) { return ShutterBreakerRegister.Skip(newObject); }
    }

    [HarmonyPatch(typeof(NewAddress), "SetBreakerLights")]
    internal static class AddrSetBreakerLightsPatch
    {
        private static bool Prefix(Interactable newObject) { return ShutterBreakerRegister.Skip(newObject); }
    }

    [HarmonyPatch(typeof(NewAddress), "SetBreakerSecurity")]
    internal static class AddrSetBreakerSecurityPatch
    {
        private static bool Prefix(Interactable newObject) { return ShutterBreakerRegister.Skip(newObject); }
    }

    // ---------------------------------------------------------------------
    // Installed shutter breaker — drives its window door on switch
    //
    // Stock toggles the breaker first; then, if it is one of our shutter
    // switches, its doors are driven to match the new switch state.
    // ---------------------------------------------------------------------
    [HarmonyPatch(typeof(Interactable), "SetSwitchState")]
    internal static class ShutterBreakerSwitchPatch
    {
        // Mark that we own this breaker so the lockdown guard below suppresses
        // any alarm lockdown this call would otherwise set off.
        private static void Prefix(Interactable __instance, out bool __state)
        {
            // __state stays false unless the counter was raised, so the finalizer decrements only
            // what this call added.
            __state = false;
            try
            {
                if (ApartmentShutters.IsOurBreaker(__instance))
                {
                    // A counter rather than a flag, so nested switch calls stay suppressed until
                    // the outermost one finishes.
                    ApartmentShutters.SuppressLockdown++;
                    __state = true;
                }
            }
            catch { }
        }

        private static void Postfix(Interactable __instance, bool val, bool __state)
        {
            try
            {
                // Doors are driven only after the stock switch has applied the new state.
                if (!__state || !ApartmentShutters.Enabled) return;
                if (__instance == null || __instance.preset == null) return;
                // Only Breaker presets drive doors; other switches of ours (the power breakers)
                // only get lockdown suppression.
                if (__instance.preset.specialCaseFlag != InteractablePreset.SpecialCase.Breaker) return;

                ApartmentShutters.DriveDoors(__instance, val);
            }
            catch { }
        }

        // Release the suppression even when the switch throws.
        private static void Finalizer(bool __state)
        {
            try
            {
                // The > 0 check keeps the counter from going negative.
                if (__state && ApartmentShutters.SuppressLockdown > 0) ApartmentShutters.SuppressLockdown--;
            }
            catch { }
        }
    }

    // ---------------------------------------------------------------------
    // Keep the floor alarm lockdown off our breakers
    // ---------------------------------------------------------------------
    [HarmonyPatch(typeof(NewFloor), "SetAlarmLockdown")]
    internal static class ShutterAlarmLockdownGuardPatch
    {
        private static bool Prefix()
        {
            try
            {
                // SuppressLockdown is raised only while one of our breakers is
                // being switched; every other lockdown runs as stock.
                if (ApartmentShutters.SuppressLockdown > 0) return false;
            }
            catch { }
            return true;
        }
    }
}
