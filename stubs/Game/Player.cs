// Stand-in for the game's player and the controllers around it (Actor, Player, SessionData,
// InteractionController, FirstPersonItemController, BioScreenController, ActionController,
// InterfaceController, PopupMessageController, DialogController): the game cannot be had here.
// Bodies do the plain thing their names say; the host makes each one and sets its state.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Actor : MonoBehaviour { }

public class Player : Actor
{
    public static Player Instance;
    public Camera cam;
    public NewNode currentNode;
    public NewRoom currentRoom;
    public NewAddress home;
    public List<NewAddress> apartmentsOwned = new List<NewAddress>();
    public Interactable computerInteractable;
    public bool isDead;

    void Awake() => Instance = this;
}

public class SessionData : MonoBehaviour
{
    public static SessionData Instance;
    public bool play, startedGame, isDecorEdit;

    void Awake() => Instance = this;
}

public class InterfaceController : MonoBehaviour
{
    public static InterfaceController Instance;
    public bool playerTextInputActive;

    void Awake() => Instance = this;
}

public class PopupMessageController : MonoBehaviour
{
    public static PopupMessageController Instance;
    public bool active;

    void Awake() => Instance = this;
}

public class InteractionController : MonoBehaviour
{
    public static InteractionController Instance;
    public InteractableController carryingObject;

    void Awake() => Instance = this;
}

public class BioScreenController : MonoBehaviour
{
    public static BioScreenController Instance;
    public FirstPersonItemController.InventorySlot selectedSlot = new FirstPersonItemController.InventorySlot();

    void Awake() => Instance = this;
}

public class FirstPersonItemController : MonoBehaviour
{
    public class InventorySlot
    {
        internal Interactable item;
        public Interactable GetInteractable() => item;
    }

    public static FirstPersonItemController Instance;

    void Awake() => Instance = this;

    // Into the selected slot: the item leaves the world.
    public bool PickUpItem(Interactable pickUpThis, bool autoSelect, bool addToInventory, bool playSound, bool updateUI, bool forceSelect)
    {
        InventorySlot slot = BioScreenController.Instance.selectedSlot;
        if (slot.item != null) return false;
        slot.item = pickUpThis;
        pickUpThis.spawnedObject.activeSelf = false;
        return true;
    }

    // Out of the slot: destroyed, or dropped 1 m in front of the player, facing the player's way
    // (thrown when asked).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EmptySlot(InventorySlot emptySlot, bool throwObject, bool destroyObject, bool playSound, bool updateUI)
    {
        Interactable inter = emptySlot.GetInteractable();
        if (inter == null) return;
        emptySlot.item = null;
        if (destroyObject) { inter.Delete(); return; }
        inter.spawnedObject.activeSelf = true;
        Transform cam = Player.Instance.cam.transform;
        inter.MoveInteractable(cam.position + cam.forward, new Vector3(0f, cam.eulerAngles.y, 0f), false);
        inter.controller.enabled = true;
        inter.controller.DropThis(throwObject);
    }
}

public class ActionController : MonoBehaviour
{
    public static ActionController Instance;

    void Awake() => Instance = this;

    public void PickUp(Interactable what, NewNode where, Actor who)
    {
        InteractionController.Instance.carryingObject = what.controller;
        what.controller.isCarriedByPlayer = true;
        what.controller.enabled = true;
    }

    public void PutDown(Interactable what, NewNode where, Actor who)
    {
        InteractionController.Instance.carryingObject = null;
        what.controller.isCarriedByPlayer = false;
        what.wPos = (what.controller.alternativePhysicsParent ?? what.controller.transform).position;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseBreaker(Interactable what, NewNode where, Actor who) => what.SetSwitchState(false, who, true, false, false);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenBreaker(Interactable what, NewNode where, Actor who) => what.SetSwitchState(true, who, true, false, false);
}

// The hospital dialog's choices; what they cost the player does not matter here.
public class DialogController : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)] public void PayMedicalFees() { }
    [MethodImpl(MethodImplOptions.NoInlining)] public void Escape() { }
}
