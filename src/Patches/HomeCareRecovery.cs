/*
 * Two Harmony postfixes, on DialogController.PayMedicalFees and Escape, call
 * ApartmentShutters.OpenSealedHomes after the stock method runs.
 */
using HarmonyLib;

namespace PlacementPlus.Patches
{
    // ---------------------------------------------------------------------
    // Sealed-home recovery: after paying medical fees or escaping, reopen
    // any sealed homes.
    // ---------------------------------------------------------------------
    [HarmonyPatch(typeof(DialogController), "PayMedicalFees")]
    internal static class ShutterMedicalRecoveryPatch
    {
        private static void Postfix()
        {
            // Exceptions are swallowed so the stock dialog flow is not disturbed.
            try { ApartmentShutters.OpenSealedHomes(); } catch { }
        }
    }

    [HarmonyPatch(typeof(DialogController), "Escape")]
    internal static class ShutterEscapeRecoveryPatch
    {
        private static void Postfix()
        {
            try { ApartmentShutters.OpenSealedHomes(); } catch { }
        }
    }
}
