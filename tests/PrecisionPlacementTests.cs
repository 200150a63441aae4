/*
 * Drives precision placement sessions from the keyboard. V starts or cancels a session on the
 * carried item or the item in the hand. Arrow and page keys move the anchor, Comma and Period turn
 * it about the axis T selects, and Return places the item frozen at the previewed pose. Each test
 * carries a fresh crate from PluginTest, presses keys one frame at a time, and checks the
 * transform, the carry and inventory state, the frozen mark and the log. Further tests cover step
 * modifiers, key repeat, levelling, copying rotation, the distance limit, the overlay and the ways
 * a session ends.
 */
using UnityEngine;
using Xunit;

namespace PlacementPlus.Tests
{
    // Jobs 2, 3 and 5: precision placement of a carried item, from the hand, and the overlay.
    // The camera is at (0, 1.6, 0) facing +z with no surface within 4 m, so a session begins with
    // the anchor 1.5 m ahead.
    public class PrecisionPlacementTests : PluginTest
    {
        /// <summary>
        /// Every expected position in the movement tests is an offset from this start.
        /// </summary>
        static readonly Vector3 Start = new Vector3(0f, 1.6f, 1.5f);

        [Fact]
        public void Carried_item_is_moved_rotated_and_placed_at_the_previewed_pose()
        {
            Interactable item = Carry();
            // A positive mtr, so the check after Return shows that placing turned it negative.
            item.mtr = 3f;
            Press(KeyCode.V);
            Assert.True(PlacementController.ModeActive);
            // One plain Up moves the anchor 0.1 m along z and Period adds 15° of yaw; the preview
            // shows the move before Return.
            Press(KeyCode.UpArrow);
            Press(KeyCode.Period);
            Near(Start + new Vector3(0f, 0f, 0.1f), item.controller.transform.position);
            Press(KeyCode.Return);

            // The stored pose must match the transform, since the put-back tests restore the item
            // to exactly that pose.
            Assert.False(PlacementController.ModeActive);
            Transform t = item.controller.transform;
            Near(new Vector3(0f, 1.6f, 1.6f), t.position);
            Near(new Vector3(0f, 15f, 0f), t.eulerAngles);
            Assert.Null(InteractionController.Instance.carryingObject);
            Assert.True(item.controller.rb.isKinematic);
            Assert.False(item.controller.enabled);
            Assert.True(FrozenMark.TryGetPose(item, out Vector3 pos, out Vector3 euler));
            Near(t.position, pos);
            Near(new Vector3(0f, 15f, 0f), euler);
            Assert.True(item.force);
            Assert.True(item.mtr < 0f);
            Assert.Contains("placed item at the previewed pose", Log);
        }

        [Fact]
        public void Item_in_the_hand_is_picked_up_for_placement_and_goes_back_on_cancel()
        {
            Interactable item = Scene.AddItem("Lighter", new Vector3(0f, 1f, 1f), Cube);
            // The item goes into an inventory slot first, so V has to take it out of the hand
            // rather than find it already carried.
            FirstPersonItemController.Instance.PickUpItem(item, true, false, true, true, true);
            var slot = BioScreenController.Instance.selectedSlot;

            // V moves the item from the slot into the carry; the spawn-position flag is checked
            // here and again after the cancel to show neither path loses it.
            Press(KeyCode.V);
            Assert.True(PlacementController.ModeActive);
            Assert.Null(slot.GetInteractable());
            Assert.Same(item.controller, InteractionController.Instance.carryingObject);
            Assert.True(item.IsSpawnPositionRelevent());

            // A second V cancels and returns the item to the same slot it came from.
            Press(KeyCode.V);
            Assert.False(PlacementController.ModeActive);
            Assert.Same(item, slot.GetInteractable());
            Assert.Null(InteractionController.Instance.carryingObject);
            Assert.True(item.IsSpawnPositionRelevent());
        }

        [Fact]
        public void Overlay_shows_the_keys_while_placing_and_the_hint_in_fixture_mode()
        {
            Carry();
            // A frame of carrying alone prints no overlay; only an open session does.
            Engine.Step();
            Assert.DoesNotContain("[GUI]", Log);
            Press(KeyCode.V);
            Assert.Contains("[GUI] PlacementPlus - precision place", Log);
            Assert.Contains("[GUI] Rotate Yaw:   Comma / Period", Log);

            // V ends the session before fixture mode opens, because decor mode also ends a
            // session; the hint is read on the frame after the furniture placement is set.
            Press(KeyCode.V);
            var decor = PlayerApartmentController.Instance;
            decor.furniturePlacementMode = true;
            decor.furnPlacement = new PlayerApartmentController.FurniturePlacement
            {
                preset = new FurniturePreset { name = "Table", classes = { new FurnitureClass() } }
            };
            Engine.Step();
            Assert.Contains("[GUI] PlacementPlus - move furniture", Log);

            PlacementConfig.ShowOverlay.Value = false;
            // Only output written after this point is searched, since the earlier overlay lines
            // stay in the log.
            int before = Log.Length;
            Engine.Step();
            Assert.DoesNotContain("[GUI]", Log.Substring(before));
        }

        [Fact]
        public void Modifiers_set_the_step_and_a_held_key_repeats()
        {
            Interactable item = Carry();
            Press(KeyCode.V);
            // Shift gives the 0.3 m step and Alt the 0.01 m one, here downward with PageDown;
            // Shift with Alt on Comma takes yaw to 315, that is −45°.
            Press(KeyCode.LeftShift, KeyCode.UpArrow);
            Near(Start + new Vector3(0f, 0f, 0.3f), item.controller.transform.position);
            Press(KeyCode.LeftAlt, KeyCode.PageDown);
            Near(Start + new Vector3(0f, -0.01f, 0.3f), item.controller.transform.position);
            Press(KeyCode.LeftShift, KeyCode.LeftAlt, KeyCode.Comma);
            Assert.Equal(315f, item.controller.transform.eulerAngles.y, 2);

            // Fires at once, then from 0.35 s on every 0.05 s (a frame is 0.02 s).
            for (int frame = 0; frame < 25; frame++) Engine.Step(KeyCode.RightArrow);
            // 25 frames of 0.02 s cover 0.48 s: the first frame fires, then repeats fire at 0.35,
            // 0.40 and 0.45 s, four 0.1 m steps that make x 0.4.
            Near(Start + new Vector3(0.4f, -0.01f, 0.3f), item.controller.transform.position);
        }

        [Fact]
        public void Key_held_from_before_the_session_repeats_after_the_delay()
        {
            Interactable item = Carry();
            // UpArrow is already down when V opens the session, so that frame brings no step.
            Engine.Step(KeyCode.UpArrow);
            Engine.Step(KeyCode.UpArrow, KeyCode.V);
            // Held for 20 more frames, 0.4 s, the run ends with one 0.1 m step, the repeat that
            // fires once the delay has passed.
            for (int frame = 0; frame < 20; frame++) Engine.Step(KeyCode.UpArrow);
            Near(Start + new Vector3(0f, 0f, 0.1f), item.controller.transform.position);
        }

        [Fact]
        public void Axis_cycling_stays_on_yaw_without_pitch_and_roll()
        {
            Interactable item = Carry();
            // With pitch and roll disallowed, T leaves the axis on yaw, so Period still turns
            // about y.
            PlacementConfig.AllowPitchRoll.Value = false;
            Press(KeyCode.V);
            Press(KeyCode.T);
            Press(KeyCode.Period);
            Assert.Contains("rotation axis: Yaw", Log);
            Near(new Vector3(0f, 15f, 0f), item.controller.transform.eulerAngles);
        }

        [Fact]
        public void Backspace_levels_to_the_nearest_45_degrees_of_yaw()
        {
            Interactable item = Carry();
            Press(KeyCode.V);
            // Shift+Period adds 45° and Period 15° of yaw, making 60; T then moves to pitch, where
            // Period adds 15°. Backspace rounds yaw 60 to 45 and clears the pitch.
            Press(KeyCode.LeftShift, KeyCode.Period);
            Press(KeyCode.Period);
            Press(KeyCode.T);
            Press(KeyCode.Period);
            Near(new Vector3(15f, 60f, 0f), item.controller.transform.eulerAngles);
            Press(KeyCode.Backspace);
            Near(new Vector3(0f, 45f, 0f), item.controller.transform.eulerAngles);
        }

        [Fact]
        public void Copied_rotation_is_pasted_onto_the_next_item()
        {
            Carry();
            Press(KeyCode.V);
            // T switches to pitch and Comma turns it −15°; O copies that rotation before Return.
            Press(KeyCode.T);
            Press(KeyCode.Comma);
            Press(KeyCode.O);
            Press(KeyCode.Return);

            Interactable next = Carry("Bed");
            Press(KeyCode.V);
            // P pastes onto the new item, whose −15° pitch reads back as 345 in eulerAngles.
            Press(KeyCode.P);
            Press(KeyCode.Return);
            Near(new Vector3(345f, 0f, 0f), next.controller.transform.eulerAngles);
            Assert.Contains("pasted rotation (-15,0,0)", Log);
        }

        [Fact]
        public void Anchor_stays_within_MaxDistance_of_the_camera()
        {
            // Reloads with a 2 m limit: three Shift steps would take the anchor to z 2.4, 2.4 m
            // from the camera, so it stops at 2.
            Load("[Items]\nMaxDistance = 2\n");
            Interactable item = Carry();
            Press(KeyCode.V);
            for (int i = 0; i < 3; i++) Press(KeyCode.LeftShift, KeyCode.UpArrow);
            Near(new Vector3(0f, 1.6f, 2f), item.controller.transform.position);
        }

        [Fact]
        public void Session_ends_when_carrying_stops_or_a_popup_or_decor_mode_opens()
        {
            Interactable item = Carry();
            Press(KeyCode.V);
            // Dropping the item ends the session on the next frame.
            item.controller.DropThis(false);
            Engine.Step();
            Assert.False(PlacementController.ModeActive);

            // Each later case reopens a session first, so the popup or decor mode alone ends it;
            // once the popup closes, V starts a session again.
            ActionController.Instance.PickUp(item, Scene.Player.currentNode, Scene.Player);
            Press(KeyCode.V);
            PopupMessageController.Instance.active = true;
            Engine.Step();
            Assert.False(PlacementController.ModeActive);

            PopupMessageController.Instance.active = false;
            Press(KeyCode.V);
            Assert.True(PlacementController.ModeActive);
            PlayerApartmentController.Instance.furniturePlacementMode = true;
            Engine.Step();
            Assert.False(PlacementController.ModeActive);
        }
    }
}
