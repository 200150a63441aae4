/*
 * Tests furniture placement in decor mode and the fixtures that LoadAll adds to the decor shop.
 * Decor opens placement on the PlayerApartmentController singleton and steps one frame. After
 * that, arrow presses move a fixture offset, LoadAll marks allowlisted presets purchasable, and
 * security cameras are checked for a valid placement. Config values are set through Load text or
 * directly on PlacementConfig entries before the action under test.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace PlacementPlus.Tests
{
    // Jobs 8, 9 and 10: fixture move-away, hidden fixtures in the decor shop and security fixture
    // placement. The game's cursor sits 1.2 m ahead of the player, over the node at z 1.2.
    public class DecorTests : PluginTest
    {
        static FurniturePreset Preset(string name, FurnitureClass cls = null) =>
            new FurniturePreset { name = name, prefab = new GameObject(name), classes = { cls ?? new FurnitureClass() } };

        /// <summary>
        /// Sets the preset, the room (the scene's room when none is given) and the mode flag. It
        /// then steps once so the plug-in acts on the open mode before the test reads the
        /// placement.
        /// </summary>
        PlayerApartmentController Decor(FurniturePreset preset, NewRoom room = null)
        {
            var decor = PlayerApartmentController.Instance;
            decor.furnPlacement = new PlayerApartmentController.FurniturePlacement { preset = preset };
            decor.furnPlacementRoom = room ?? Scene.Room;
            decor.furniturePlacementMode = true;
            Engine.Step();
            return decor;
        }

        [Fact]
        public void Arrows_move_the_furniture_cursor_onto_another_node()
        {
            var decor = Decor(Preset("Table"));
            Assert.Equal(1.2f, decor.placementNode.position.z, 3);
            // Each UpArrow moves the cursor 0.3 m, so two presses take it from 1.2 to 1.8, and the
            // node follows.
            Press(KeyCode.UpArrow);
            Press(KeyCode.UpArrow);
            Assert.Equal(1.8f, decor.placementCursor.position.z, 3);
            Assert.Equal(1.8f, decor.placementNode.position.z, 3);
            Assert.True(decor.isPlacementValid);
        }

        [Fact]
        public void Offset_is_clamped_reset_and_cleared_when_the_mode_opens()
        {
            Load("[Items]\nMaxDistance = 2\n");
            var decor = Decor(Preset("Table"));
            // Three Shift steps of 0.9 m give 2.7 m of X, which is cut to MaxDistance 2. Z ends at
            // -0.9 after four DownArrow presses.
            for (int i = 0; i < 4; i++) Press(KeyCode.DownArrow);
            for (int i = 0; i < 3; i++) Press(KeyCode.LeftShift, KeyCode.RightArrow);
            Assert.Equal(-0.9f, PlacementController.FixtureOffsetZ, 3);
            Assert.Equal(2f, PlacementController.FixtureOffsetX, 3);
            Press(KeyCode.Backspace);
            Assert.Equal(0f, PlacementController.FixtureOffsetX);

            // LeftArrow makes X non-zero again, so the check after closing and reopening the mode
            // shows that reopening cleared it.
            Press(KeyCode.LeftArrow);
            decor.furniturePlacementMode = false;
            Engine.Step();
            decor.furniturePlacementMode = true;
            Engine.Step();
            Assert.Equal(0f, PlacementController.FixtureOffsetX);
        }

        [Fact]
        public void Wall_pieces_keep_the_game_cursor_and_no_node_makes_the_placement_invalid()
        {
            var decor = Decor(Preset("Mirror", new FurnitureClass { wallPiece = true }));
            // A wall piece ignores the arrows, so the node stays at the game's 1.2.
            Press(KeyCode.UpArrow);
            Press(KeyCode.UpArrow);
            Assert.Equal(1.2f, decor.placementNode.position.z, 3);

            decor = Decor(Preset("Table"));
            for (int i = 0; i < 8; i++) Press(KeyCode.LeftShift, KeyCode.RightArrow);   // 7.2 m: past the room's nodes
            Assert.False(decor.isPlacementValid);
        }

        Dictionary<string, Strings.DisplayString> Names => Strings.stringTable["evidence.names"];

        [Fact]
        public void LoadAll_surfaces_an_allowlisted_fixture_with_its_price_and_name()
        {
            // The allowlist match ignores case and the spaces around names. Tree has no preset in
            // this test, so only one fixture is surfaced.
            Load("[Fixtures]\nAllowlist =  wallLampTV ,Tree\nPrice = 75\n");
            FurniturePreset lamp = Preset("WallLampTV"), sofa = Preset("Sofa");
            Toolbox.Instance.LoadAll();
            Assert.True(lamp.purchasable);
            Assert.Equal(75, lamp.cost);
            // The name key is the lower-cased preset name, and the display string splits the
            // camel-case name into words.
            Assert.Equal("Wall Lamp TV", Names["walllamptv"].displayStr);
            Assert.False(sofa.purchasable);
            Assert.Contains("surfaced 1 fixtures into the decor shop", Log);
        }

        [Fact]
        public void Ceiling_pieces_are_skipped_but_security_fixtures_always_added()
        {
            FurniturePreset rot = Preset("StaticCeilingRotLong", new FurnitureClass { ceilingPiece = true });
            FurniturePreset sign = Preset("OpenSign", new FurnitureClass { requiresCeiling = true });
            FurniturePreset camera = Preset("SecurityCamera", new FurnitureClass { ceilingPiece = true });
            var noPrefab = new FurniturePreset { name = "Tree", classes = { new FurnitureClass() } };
            PlacementConfig.Allowlist.Value = "StaticCeilingRotLong,OpenSign,Tree";
            Toolbox.Instance.LoadAll();
            // Ceiling-mounted and ceiling-requiring presets are left out and logged. Tree is left
            // out for having no prefab and does not appear in that log. SecurityCamera is added
            // even though it is not on the list.
            Assert.False(rot.purchasable || sign.purchasable || noPrefab.purchasable);
            Assert.True(camera.purchasable);
            Assert.Contains("skipped 2 un-placeable (ceiling-mounted) fixtures: StaticCeilingRotLong, OpenSign", Log);

            // With HideUnplaceable off, the ceiling piece is surfaced too.
            PlacementConfig.HideUnplaceable.Value = false;
            Toolbox.Instance.LoadAll();
            Assert.True(rot.purchasable);
        }

        [Fact]
        public void Nothing_is_surfaced_when_switched_off_or_the_list_is_only_commas()
        {
            FurniturePreset tree = Preset("Tree"), camera = Preset("SecurityCamera");
            PlacementConfig.SurfaceHidden.Value = false;
            Toolbox.Instance.LoadAll();
            // A list of only commas and spaces counts as empty. Then even the security camera is
            // not added and no display names are written.
            PlacementConfig.SurfaceHidden.Value = true;
            PlacementConfig.Allowlist.Value = " , ,";
            Toolbox.Instance.LoadAll();
            Assert.False(tree.purchasable || camera.purchasable);
            Assert.Empty(Names);
        }

        static FurniturePreset SecurityCamera() => Preset("SecurityCamera", new FurnitureClass { ceilingPiece = true });

        [Fact]
        public void Security_camera_in_the_placement_room_is_made_valid()
        {
            // The valid colour is expected on this clone material's _EmissionColour property.
            var material = new Material();
            PlayerApartmentController.Instance.cloneMaterials.Add(material);
            var decor = Decor(SecurityCamera());
            Assert.True(decor.isPlacementValid);
            // The camera is anchored on the placement node and covers only that node.
            Assert.Same(decor.placementNode, decor.furnPlacement.anchorNode);
            Assert.Equal(new[] { decor.placementNode }, decor.furnPlacement.coversNodes);
            Assert.Equal(decor.placementValidLerpColour, material.GetColor("_EmissionColour"));
        }

        [Fact]
        public void Security_camera_stays_invalid_outside_the_room_or_with_IncludeSecurity_off()
        {
            // A room other than the scene's room keeps the camera invalid.
            Assert.False(Decor(SecurityCamera(), new NewRoom { name = "Hall" }).isPlacementValid);
            PlacementConfig.IncludeSecurity.Value = false;
            Assert.False(Decor(SecurityCamera()).isPlacementValid);
        }
    }
}
