/*
 * BepInEx IL2CPP entry point. Load applies every Harmony patch in this assembly and injects
 * PlacementController as a component. DecorProbe is added only when Enabled is on. Logger and
 * PlacementConfig are set before patching, because the patched methods log and read config. Each
 * stage catches its own failure, so a failed stage is logged and the later ones still run.
 */
using BepInEx;
using BepInEx.Unity.IL2CPP;
using Il2CppInterop.Runtime.Injection;
using HarmonyLib;

namespace PlacementPlus
{
    [BepInPlugin("Velvenex.PlacementPlus", "PlacementPlus", "1.0.2")]
    public class Plugin : BasePlugin
    {
        internal static BepInEx.Logging.ManualLogSource Logger;
        internal static Harmony HarmonyInstance;
        internal static bool PatchesOk;

        public override void Load()
        {
            Logger = Log;
            PlacementConfig.Init(Config);
            Logger.LogWarning("[PlacementPlus] loading — precision placement + put-back + ceiling fix.");

            bool patchOk = false;
            HarmonyInstance = new Harmony("Velvenex.PlacementPlus");
            try { HarmonyInstance.PatchAll(typeof(Plugin).Assembly); patchOk = true; }
            catch (System.Exception e) { Logger.LogError($"[PlacementPlus] Harmony patch FAILED: {e.Message}"); }

            bool injOk = false;
            try
            {
                // The type must be registered with the IL2CPP runtime before AddComponent can
                // create it.
                ClassInjector.RegisterTypeInIl2Cpp<PlacementController>();
                AddComponent<PlacementController>();
                injOk = true;
            }
            catch (System.Exception e) { Logger.LogError($"[PlacementPlus] PlacementController injection FAILED: {e.Message}"); }

            // True only when patching and injection both succeeded; the probe's outcome is not
            // counted.
            PatchesOk = patchOk && injOk;

            // Diagnostic probe — its key dumps the decor census to the log.
            if (PlacementConfig.Enabled?.Value ?? false)
            {
                try
                {
                    ClassInjector.RegisterTypeInIl2Cpp<DecorProbe>();
                    AddComponent<DecorProbe>();
                    Logger.LogWarning($"[PlacementPlus] DecorProbe active — press {PlacementConfig.ProbeKey.Value} to dump the decor census.");
                }
                catch (System.Exception e) { Logger.LogError($"[PlacementPlus] DecorProbe injection FAILED: {e.Message}"); }
            }

            Logger.LogWarning($"[PlacementPlus] loaded (patchesOk={PatchesOk}). Precision place key = {PlacementConfig.EnterKey.Value}, " +
                            $"ceiling fix = {PlacementConfig.CeilingFixItems.Value}, put-back restore = {PlacementConfig.PutBackRestorePose.Value}.");
        }
    }
}
