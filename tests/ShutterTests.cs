/*
 * Checks that a breaker and security doors placed as furniture in the player's home work as a
 * shutter. Switching the breaker drives only the placed doors of the same address, without the
 * floor's alarm lockdown. Place builds each part as the integrated interactable of a one-item
 * furniture preset added through AddFurnitureCustom. Building makes a bare interactable standing
 * for the building's own parts, whose registration and lockdown must still work. Further tests
 * cover syncing at session start, deleting the breaker, the medical-fees and escape actions, and
 * the ApartmentShutters switch.
 */
using UnityEngine;
using Xunit;

namespace PlacementPlus.Tests
{
    // Job 12: a breaker box and security doors placed in the player's home work as a shutter.
    public class ShutterTests : PluginTest
    {
        /// <summary>
        /// Parts start switched on, so a door reading false shows that the breaker drove it.
        /// </summary>
        static InteractablePreset Part(string name, InteractablePreset.SpecialCase flag) =>
            new InteractablePreset { name = name, specialCaseFlag = flag, startingSwitchState = true };

        /// <summary>
        /// Wraps the part as the only integrated interactable of a furniture preset and returns the
        /// interactable created when that furniture is added at the node.
        /// </summary>
        static Interactable Place(NewRoom room, NewNode node, InteractablePreset part)
        {
            var preset = new FurniturePreset { name = part.name + "Box", integratedInteractables = { new FurniturePreset.IntegratedInteractable { preset = part } } };
            return room.AddFurnitureCustom(new PlayerApartmentController.FurniturePlacement { preset = preset, anchorNode = node }).integratedInteractables[0];
        }

        NewNode Node => Scene.Player.currentNode;
        Interactable Breaker() => Place(Scene.Room, Node, Part("BreakerSwitch", InteractablePreset.SpecialCase.Breaker));
        /// <summary>
        /// Security doors carry the Window special case, which is why the building's own window
        /// below has to be told apart from placed doors.
        /// </summary>
        Interactable Door(NewRoom room, NewNode node) => Place(room, node, Part("SecurityDoor", InteractablePreset.SpecialCase.Window));

        // An interactable of the building's own, not placed by the player.
        static Interactable Building(InteractablePreset.SpecialCase flag, NewNode node) =>
            new Interactable { preset = Part("Building" + flag, flag), node = node, sw0 = true, furnitureParent = new FurnitureLocation() };

        [Fact]
        public void Placed_breaker_flipped_off_closes_only_its_apartments_placed_doors_without_lockdown()
        {
            Interactable breaker = Breaker(), door = Door(Scene.Room, Node);
            Interactable window = Building(InteractablePreset.SpecialCase.Window, Node);
            // Registered in the room's Window list, the same special case a placed door has, to
            // show it still stays open.
            Scene.Room.specialCaseInteractables[InteractablePreset.SpecialCase.Window].Add(window);
            // A placed door in another address's room, which the breaker must not reach.
            var neighbour = new NewAddress();
            var hall = new NewRoom { name = "Neighbour" };
            neighbour.rooms.Add(hall);
            Interactable other = Door(hall, new NewNode { room = hall, floor = Scene.Floor, gameLocation = neighbour });

            ActionController.Instance.CloseBreaker(breaker, Node, Scene.Player);
            Assert.False(breaker.sw0);
            Assert.False(door.sw0);
            Assert.True(window.sw0 && other.sw0);
            Assert.False(Scene.Floor.alarmLockdown);

            // Opening the breaker switches its door back on as well.
            ActionController.Instance.OpenBreaker(breaker, Node, Scene.Player);
            Assert.True(breaker.sw0 && door.sw0);
        }

        [Fact]
        public void Placed_breaker_and_doors_stay_out_of_the_buildings_registration_and_get_unlocked()
        {
            InteractablePreset part = Part("BreakerSwitch", InteractablePreset.SpecialCase.Breaker);
            // A padlock that would start locked; the placed breaker must come out unlocked.
            part.includeLock = new InteractablePreset { name = "Padlock" };
            part.startingLockState = true;
            Interactable breaker = Place(Scene.Room, Node, part);
            Door(Scene.Room, Node);
            Assert.False(breaker.locked);
            // Each ?? chain is null only when all three breaker fields are null, so no placed part
            // registered with the floor or the home.
            Assert.Null(Scene.Floor.breakerDoors ?? Scene.Floor.breakerLights ?? Scene.Floor.breakerSecurity);
            Assert.Null(Scene.Home.breakerDoors ?? Scene.Home.breakerLights ?? Scene.Home.breakerSecurity);
            Assert.Empty(Scene.Floor.securityDoors);

            // A building's own breaker still registers as before, and closing it does start the
            // lockdown.
            Interactable own = Building(InteractablePreset.SpecialCase.Breaker, Node);
            Scene.Floor.SetBreakerSecurity(own);
            Scene.Home.SetBreakerDoors(own);
            Scene.Floor.AddSecurityDoor(Building(InteractablePreset.SpecialCase.Window, Node));
            Assert.Same(own, Scene.Floor.breakerSecurity);
            Assert.Same(own, Scene.Home.breakerDoors);
            Assert.Single(Scene.Floor.securityDoors);
            ActionController.Instance.CloseBreaker(own, Node, Scene.Player);
            Assert.True(Scene.Floor.alarmLockdown);
        }

        [Fact]
        public void Doors_follow_their_breaker_once_the_session_starts()
        {
            Interactable breaker = Breaker(), door = Door(Scene.Room, Node);
            breaker.sw0 = false;   // as a save left it
            // The first frame starts the session, which switches the door to match the breaker.
            Engine.Step();
            Assert.False(door.sw0);
        }

        [Fact]
        public void Deleting_the_breaker_opens_its_doors()
        {
            Interactable breaker = Breaker(), door = Door(Scene.Room, Node);
            // Switches the breaker off directly, which closes the door just as a flip would.
            breaker.SetSwitchState(false, null, true, false, false);
            Assert.False(door.sw0);
            breaker.Delete();
            Assert.True(door.sw0);
        }

        [Fact]
        public void Medical_fees_or_escape_reopen_a_sealed_home()
        {
            // A DialogController is created in the scene so its medical-fees and escape actions
            // can be called.
            var dialog = new GameObject("Dialog").AddComponent<DialogController>();
            Interactable breaker = Breaker(), door = Door(Scene.Room, Node);
            breaker.SetSwitchState(false, null, true, false, false);
            dialog.PayMedicalFees();
            Assert.True(breaker.sw0 && door.sw0);

            // Sealed again for the escape case.
            breaker.SetSwitchState(false, null, true, false, false);
            dialog.Escape();
            Assert.True(breaker.sw0 && door.sw0);
        }

        [Fact]
        public void With_ApartmentShutters_off_a_flip_drives_no_door()
        {
            // Reloads with shutters turned off: the breaker still flips, but the door keeps its
            // state.
            Load("[Security]\nApartmentShutters = false\n");
            Interactable breaker = Breaker(), door = Door(Scene.Room, Node);
            ActionController.Instance.CloseBreaker(breaker, Node, Scene.Player);
            Assert.False(breaker.sw0);
            Assert.True(door.sw0);
        }
    }
}
