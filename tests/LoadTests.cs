/*
 * Tests the plug-in's start-up: the config file it writes, the Harmony patches it applies and the
 * components it creates.
 */
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace PlacementPlus.Tests
{
    public class LoadTests : PluginTest
    {
        [Fact]
        public void Load_writes_the_config_applies_every_patch_and_starts_the_controller()
        {
            foreach (string section in new[] { "[Debug]", "[Items]", "[Fixtures]", "[CeilingFix]", "[Security]", "[PutBack]", "[Keys]" })
                Assert.Contains(section, ConfigText);
            Assert.Contains("## Master switch for precision item placement", ConfigText);
            Assert.Contains("EnterPlacement = V", ConfigText);

            // The 23 types with a HarmonyPatch attribute must be exactly the set of types whose
            // prefixes, postfixes or finalizers are registered under the plug-in's Harmony ID.
            var declared = typeof(Plugin).Assembly.GetTypes().Where(t => t.GetCustomAttributes<HarmonyPatch>().Any()).ToHashSet();
            var applied = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
                .SelectMany(i => i.Prefixes.Concat(i.Postfixes).Concat(i.Finalizers))
                .Where(p => p.owner == "Velvenex.PlacementPlus").Select(p => p.PatchMethod.DeclaringType).ToHashSet();
            Assert.Equal(23, declared.Count);
            Assert.True(declared.SetEquals(applied));

            Assert.Contains("loaded (patchesOk=True)", Log);
            // One PlacementController is created by default, and a DecorProbe only when Debug
            // Enabled is set.
            Assert.Single(Resources.FindObjectsOfTypeAll<PlacementController>());
            Assert.Empty(Resources.FindObjectsOfTypeAll<DecorProbe>());
        }

        [Fact]
        public void DecorProbe_starts_only_with_Debug_Enabled_in_the_config_file()
        {
            Load("[Debug]\nEnabled = true\n");
            Assert.Single(Resources.FindObjectsOfTypeAll<DecorProbe>());
            Assert.Contains("DecorProbe active — press F9", Log);
            // The written config keeps the Enabled = true given in the loaded text.
            Assert.Contains("Enabled = true", ConfigText);
        }
    }
}
