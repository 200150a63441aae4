/*
 * Checks that a carried ceiling-mode item is raised until its rendered top reaches the 3 m
 * ceiling. Checks that the lift stays off for other modes, precision placement, a missing player
 * node or the config switch. Checks that F9, with the debug probe on, logs and saves a decor
 * census. Each test builds its scene, drives frames with Engine.Step and keys with Press, then
 * checks heights or the captured Log.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace PlacementPlus.Tests
{
    // Jobs 11 and 13: the ceiling fix and the decor census. The room's ceiling is at 3 m and the
    // game holds a carried ceiling-mode item with its centre 1 m under it.
    public class CeilingAndCensusTests : PluginTest
    {
        const InteractablePreset.ApartmentPlacementMode Ceiling = InteractablePreset.ApartmentPlacementMode.Ceiling;

        [Fact]
        public void Carried_ceiling_light_is_lifted_until_its_top_meets_the_ceiling()
        {
            Interactable lamp = Carry("CeilingLamp", Ceiling);
            // After three frames the renderer top is at the ceiling and the lamp's position is 0.2
            // m below it, at 2.8, instead of the game's 2.
            for (int i = 0; i < 3; i++) Engine.Step();
            var renderer = lamp.controller.GetComponentsInChildren<Renderer>(true)[0];
            Assert.Equal(3f, renderer.bounds.max.y, 3);
            Assert.Equal(2.8f, lamp.wPos.y, 3);
        }

        [Fact]
        public void No_lift_for_other_modes_an_invalid_placement_precision_placement_or_the_switch_off()
        {
            Interactable crate = Carry();
            Engine.Step();
            Assert.Equal(1.6f, crate.wPos.y, 3);
            crate.controller.DropThis(false);

            Interactable lamp = Carry("CeilingLamp", Ceiling);
            // In precision placement, which V toggles, the lamp stays at the game's 2 m.
            Press(KeyCode.V);
            Assert.Equal(2f, lamp.wPos.y, 3);
            Press(KeyCode.V);

            // With no node under the player the lamp sits at 1.6 m, the same height as the
            // ordinary crate above.
            Scene.Player.currentNode = null;
            Engine.Step();
            Assert.Equal(1.6f, lamp.wPos.y, 3);

            // With the node back but CeilingFixItems off, the unlifted 2 m returns.
            Scene.Player.currentNode = PathFinder.Instance.nodeMap[new Vector3Int(0, 0, 0)];
            PlacementConfig.CeilingFixItems.Value = false;
            Engine.Step();
            Assert.Equal(2f, lamp.wPos.y, 3);
        }

        static FurniturePreset Furniture(string name, bool purchasable, bool prefab = true) =>
            new FurniturePreset { name = name, purchasable = purchasable, prefab = prefab ? new GameObject(name) : null, classes = { new FurnitureClass() } };

        [Fact]
        public void F9_writes_the_census_to_the_log_and_a_file()
        {
            Load("[Debug]\nEnabled = true\n");
            // These give the census line: Sofa is visible, Vent and FuseCabinet are hidden-shop
            // because they are not purchasable, and Ghost, with no prefab, is unplaceable, making
            // 4 in total.
            Furniture("Sofa", true);
            Furniture("Vent", false);
            Furniture("Ghost", false, prefab: false);
            var breaker = new InteractablePreset { name = "FuseSwitch", specialCaseFlag = InteractablePreset.SpecialCase.Breaker };
            breaker.actions.Add(new InteractablePreset.InteractionAction { action = new AIActionPreset { name = "SwitchOff" } });
            Furniture("FuseCabinet", false).integratedInteractables.Add(new FurniturePreset.IntegratedInteractable { preset = breaker });
            Toolbox.Instance.LoadAll();
            Scene.Room.mainLights.Add(new Interactable { preset = new InteractablePreset { name = "Chandelier" }, node = Scene.Player.currentNode, wPos = new Vector3(0f, 2.5f, 0f) });
            Carry("CeilingLamp", Ceiling);
            Engine.Step();

            Press(KeyCode.F9);
            Assert.Contains("furniture: 4 total | 1 visible | 2 hidden-shop | 0 hidden-menu | 1 unplaceable", Log);
            Assert.Contains("ceiling-mode items (Path C targets): CeilingLamp", Log);
            // Each gap is the 3 m ceiling minus a height: 0.5 for the chandelier at 2.5, and 0 for
            // the lifted lamp's top.
            Assert.Contains("mainLight 'Chandelier': y=2.5 trueCeiling=3 gap=0.5m (Path A)", Log);
            Assert.Contains("CARRIED ceiling item 'CeilingLamp': objY=2.8 top=3 trueCeiling=3 gap(top->ceil)=0m", Log);
            Assert.Contains("layer29(wall/shell): hit='WallNorth' layer=29(Layer29) tag=Untagged dist=6", Log);
            Assert.Contains("actions: SwitchOff", Log);
            Assert.Contains("security fixtures found: 1", Log);

            string file = Assert.Single(Directory.GetFiles("BepInEx/PlacementPlus", "decor_census_*.txt"));
            Assert.Contains("VISIBLE | Sofa", File.ReadAllText(file));
            Assert.Contains("full census written to: ", Log);
        }

        [Fact]
        public void F9_is_ignored_while_a_computer_is_in_use()
        {
            Load("[Debug]\nEnabled = true\n");
            Scene.Player.computerInteractable = new Interactable();
            Press(KeyCode.F9);
            Assert.DoesNotContain("DecorProbe dump", Log);
        }
    }
}
