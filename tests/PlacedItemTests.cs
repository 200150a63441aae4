/*
 * Checks what happens to an item after precision placement: how far surface clearance pushes it
 * back out of a panel it was sunk into, how a frozen item resists physics wakes and furniture
 * resets, the once-a-session heal pass, and how a frozen item that leaves the hand is put back at
 * its stored pose. Most tests build on PlaceAfter or Placed. Each carries a fresh crate, opens a
 * session with V, presses keys and confirms with Return, so every test starts from the same known
 * pose.
 */
using UnityEngine;
using Xunit;

namespace PlacementPlus.Tests
{
    // Jobs 4, 6 and 7: surface clearance on placing, frozen items staying put, the heal pass and
    // put-back.
    public class PlacedItemTests : PluginTest
    {
        // A panel whose face is 1.65 m ahead: a session begins with the item's back to it, its
        // front 0.2 m short of the face, at z 1.45.
        void Panel(float depth = 0.2f) => Scene.Surface("Panel", new Vector3(0f, 1.5f, 1.65f + depth / 2f), new Vector3(4f, 3f, depth));

        /// <summary>
        /// Carries a new crate, so each call starts a fresh session from the same start, and
        /// returns only the z the item ends at; each plain Up adds 0.1 m, so three of them take z
        /// from 1.45 to 1.75 before any clearance.
        /// </summary>
        float PlaceAfter(params KeyCode[][] presses)
        {
            Interactable item = Carry();
            Press(KeyCode.V);
            foreach (var keys in presses) Press(keys);
            Press(KeyCode.Return);
            return item.controller.transform.position.z;
        }

        /// <summary>
        /// Chords for one forward step: plain moves 0.1 m, Shift 0.3 m and Alt 0.01 m, the step
        /// sizes the precision tests show.
        /// </summary>
        static readonly KeyCode[] Up = { KeyCode.UpArrow }, CoarseUp = { KeyCode.LeftShift, KeyCode.UpArrow }, FineUp = { KeyCode.LeftAlt, KeyCode.UpArrow };

        [Fact]
        public void Item_placed_into_a_wall_is_pushed_out_along_its_normal()
        {
            // With the default 0.2 m panel the face is at z 1.65; the expected 1.445 is 0.305 m
            // back from 1.75 and leaves the 0.4 m cube's front, 0.2 m ahead of its centre, at
            // 1.645, 5 mm short of the face.
            Panel();
            // 0.1 m into the panel: out by that plus 5 mm.
            Assert.Equal(1.445f, PlaceAfter(Up, Up, Up), 3);
        }

        [Fact]
        public void Clearance_tolerates_5_cm_caps_at_half_a_metre_and_can_be_switched_off()
        {
            // A 1 m deep panel keeps every push inside it; four Alt steps reach z 1.49, 4 cm past
            // the start, and nothing moves because that lies within the 5 cm tolerance.
            Panel(1f);
            Assert.Equal(1.49f, PlaceAfter(FineUp, FineUp, FineUp, FineUp), 3);
            // 0.6 m deep: only 0.5 m out.
            Assert.Equal(1.55f, PlaceAfter(CoarseUp, CoarseUp), 3);
            // The two Shift steps above gave z 2.05, 0.6 m past the start, and the cap pulled it
            // back only to 1.55; with the setting off, three plain steps leave the item at 1.75,
            // inside the panel.
            PlacementConfig.SurfaceClearance.Value = false;
            Assert.Equal(1.75f, PlaceAfter(Up, Up, Up), 3);
        }

        /// <summary>
        /// Places a freshly carried crate with one 15° yaw step and no move, which leaves it frozen
        /// at (0, 1.6, 1.5) with yaw 15, the pose the later asserts expect.
        /// </summary>
        Interactable Placed()
        {
            Interactable item = Carry();
            Press(KeyCode.V);
            Press(KeyCode.Period);
            Press(KeyCode.Return);
            return item;
        }

        [Fact]
        public void Frozen_item_refuses_a_physics_wake_and_a_furniture_reset()
        {
            Interactable item = Placed();
            var shelf = new GameObject("Shelf");
            shelf.transform.position = new Vector3(3f, 0f, 3f);
            // The spawned object sits far from the placed pose, so a reset that went through would
            // visibly move the item to (3, 0, 3).
            item.furnitureParent = new FurnitureLocation { spawnedObject = shelf };

            // Neither a wake at the frozen pose nor a furniture reset takes effect: the body stays
            // kinematic and the item stays where it was placed.
            item.controller.SetPhysics(true, null);
            item.ResetToFurnitureObject();
            Assert.True(item.controller.rb.isKinematic);
            Near(new Vector3(0f, 1.6f, 1.5f), item.controller.transform.position);

            // Once the frozen mark is cleared, the same reset goes through and moves the item onto
            // the shelf.
            FrozenMark.ClearFrozen(item);
            item.ResetToFurnitureObject();
            Near(shelf.transform.position, item.controller.transform.position);
        }

        [Fact]
        public void Frozen_item_wakes_past_a_quarter_metre_when_carried_or_with_precision_placement_off()
        {
            Interactable item = Placed();
            Transform t = item.controller.transform;
            // 0.2 m from the frozen pose is within the quarter metre, so the wake is refused; at
            // 1.8, 0.3 m off, it goes through.
            t.position = new Vector3(0f, 1.6f, 1.7f);
            item.controller.SetPhysics(true, null);
            Assert.True(item.controller.rb.isKinematic);
            t.position = new Vector3(0f, 1.6f, 1.8f);
            item.controller.SetPhysics(true, null);
            Assert.False(item.controller.rb.isKinematic);

            // Back at the pose and made kinematic again, so the next wake is allowed only because
            // of the carried flag.
            t.position = new Vector3(0f, 1.6f, 1.5f);
            item.controller.SetPhysics(false, null);
            item.controller.isCarriedByPlayer = true;
            item.controller.SetPhysics(true, null);
            Assert.False(item.controller.rb.isKinematic);

            item.controller.isCarriedByPlayer = false;
            item.controller.SetPhysics(false, null);
            // With precision placement off, even a wake at the pose itself is no longer refused.
            PlacementConfig.PrecisionPlacement.Value = false;
            item.controller.SetPhysics(true, null);
            Assert.False(item.controller.rb.isKinematic);
        }

        [Fact]
        public void Heal_pass_reforces_frozen_items_once_a_session()
        {
            // The frozen mark is set straight on a scene item at its current position with zero
            // rotation, without placement, and mtr is made positive so the heal pass has something
            // to change.
            Interactable item = Scene.AddItem("Vase", new Vector3(1f, 0f, 1f), Cube);
            FrozenMark.SetFrozen(item, item.wPos, Vector3.zero);
            item.mtr = 12f;
            // The first frame runs the heal pass: it sets force, makes mtr negative and logs how
            // many items it re-forced.
            Engine.Step();
            Assert.True(item.force);
            Assert.True(item.mtr < 0f);
            Assert.Contains("re-forced 1 frozen item(s)", Log);

            // Clearing force and stepping again shows the pass does not repeat within a session;
            // adding a new Player starts another session, and its first frame re-forces the item.
            item.force = false;
            Engine.Step();
            Assert.False(item.force);
            new GameObject("NextPlayer").AddComponent<Player>();
            Engine.Step();
            Assert.True(item.force);
        }

        /// <summary>
        /// Puts the item into the hand through the game's own pickup and returns the selected
        /// inventory slot that now holds it.
        /// </summary>
        FirstPersonItemController.InventorySlot ToHand(Interactable item)
        {
            FirstPersonItemController.Instance.PickUpItem(item, true, false, true, true, true);
            return BioScreenController.Instance.selectedSlot;
        }

        /// <summary>
        /// Empties the slot through the game's EmptySlot; throwIt chooses a throw over a drop.
        /// </summary>
        void Empty(FirstPersonItemController.InventorySlot slot, bool throwIt) =>
            FirstPersonItemController.Instance.EmptySlot(slot, throwIt, false, false, false);

        [Fact]
        public void Frozen_item_thrown_out_of_the_hand_within_reach_is_put_back_at_its_pose()
        {
            // The player has not moved, so the pose is within reach and even a throw ends with the
            // item back at its pose: still, disabled, frozen, and with spWPos set to that pose.
            Interactable item = Placed();
            Empty(ToHand(item), true);
            Transform t = item.controller.transform;
            Near(new Vector3(0f, 1.6f, 1.5f), t.position);
            Near(new Vector3(0f, 15f, 0f), t.eulerAngles);
            Assert.True(item.controller.rb.isKinematic);
            Assert.Equal(Vector3.zero, item.controller.rb.velocity);
            Assert.False(item.controller.enabled);
            Near(new Vector3(0f, 1.6f, 1.5f), item.spWPos);
            Assert.True(FrozenMark.IsFrozen(item));
        }

        [Fact]
        public void Out_of_reach_the_pose_comes_back_only_when_landing_within_2_m_and_a_throw_clears_the_mark()
        {
            Interactable item = Placed();
            // The drop lands 1 m ahead of the body, here at z −0.2, 1.7 m from the pose; that is
            // within 2 m, so the item is put back even though the body is out of reach.
            Transform body = Scene.Player.transform;
            body.position = new Vector3(0f, 0f, -1.2f);   // 2.7 m away; the drop lands 1.7 m off
            Empty(ToHand(item), false);
            Near(new Vector3(0f, 1.6f, 1.5f), item.controller.transform.position);

            // From z −4 the drop lands at z −3, 4.5 m from the pose, so the item stays where it
            // fell and its frozen mark is cleared.
            body.position = new Vector3(0f, 0f, -4f);
            Empty(ToHand(item), false);
            Near(new Vector3(0f, 1.6f, -3f), item.controller.transform.position);
            Assert.False(FrozenMark.IsFrozen(item));

            // A throw from far away clears a second placed item's mark and leaves it moving
            // instead of put back.
            Interactable other = Placed();
            body.position = new Vector3(0f, 0f, -8f);
            Empty(ToHand(other), true);
            Assert.False(FrozenMark.IsFrozen(other));
            Assert.NotEqual(Vector3.zero, other.controller.rb.velocity);
        }

        [Fact]
        public void With_Debug_Enabled_a_put_back_is_logged_and_watched_for_90_frames()
        {
            // Reloads the plug-in with Debug turned on before anything is placed.
            Load("[Debug]\nEnabled = true\n");
            Interactable item = Placed();
            Empty(ToHand(item), false);
            Assert.Contains("[DIAG PUTBACK-POST] Crate", Log);
            // 91 frames, so the watch stage 90 frames after the put-back has been logged.
            for (int i = 0; i < 91; i++) Engine.Step();
            Assert.Contains("[DIAG PUTBACK-NEXTFRAME] Crate", Log);
            foreach (string stage in new[] { "PB+15f", "PB+45f", "PB+90f" })
                Assert.Contains($"[WATCH {stage}] Crate", Log);
        }
    }
}
