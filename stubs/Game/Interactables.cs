// Stand-in for the game's interactable objects (Interactable, InteractableController,
// InteractablePreset): the game cannot be had here. Bodies do the plain thing their names say;
// the objects themselves are made by the host.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class InteractablePreset : ScriptableObject
{
    public enum SpecialCase { None, Window, Breaker, PowerBreaker, PowerBreakerSlave }
    public enum ApartmentPlacementMode { None, Vertical, Ceiling }

    public class InteractionAction
    {
        public AIActionPreset action;
        public string interactionName;
    }

    public SpecialCase specialCaseFlag;
    public ApartmentPlacementMode apartmentPlacementMode;
    public bool isInventoryItem, allowInApartmentStorage;
    public List<FurniturePreset> mustTouchFurniture = new List<FurniturePreset>();
    public InteractablePreset includeLock;
    public bool startingLockState, startingSwitchState, resetSwitchStates;
    public float resetTimer;
    public List<InteractionAction> actions = new List<InteractionAction>();

    public List<InteractionAction> GetActions(int lockState) => actions;
}

public class AIActionPreset : ScriptableObject { }

public class Interactable
{
    public enum PassedVarType { None }

    public class Passed
    {
        public PassedVarType varType;
        public float value;
        public string str;
        public Passed(PassedVarType varType, float value, string str) { this.varType = varType; this.value = value; this.str = str; }
    }

    public int id;
    public InteractablePreset preset;
    public InteractableController controller;
    public GameObject spawnedObject;
    public NewNode node;
    public FurnitureLocation furnitureParent;
    public Vector3 wPos, wEuler, spWPos, spWEuler;
    public List<Passed> pv = new List<Passed>();
    public bool sw0, locked, force;
    public float mtr = -1f;   // trash time; negative when not marked
    bool _spawnRelevant = true;

    public bool IsSpawnPositionRelevent() => _spawnRelevant;
    public void SetSpawnPositionRelevent(bool val) => _spawnRelevant = val;

    public void SetPhysicsPickupState(bool val, Actor who, bool forceUpdate, bool setPhysics) => controller.SetPhysics(val, who);

    public void MoveInteractable(Vector3 newPosition, Vector3 newEuler, bool updateSpawnPosition)
    {
        wPos = newPosition;
        wEuler = newEuler;
        if (controller != null)
            (controller.alternativePhysicsParent ?? controller.transform).SetPositionAndRotation(newPosition, Quaternion.Euler(newEuler));
    }

    public void MarkAsTrash(bool val, bool forced, float time) => mtr = val ? time : -1f;

    // A breaker's switch is the floor's power: switching one off sets off the alarm lockdown.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSwitchState(bool val, Actor interactor, bool silent, bool forceUpdate, bool ignoreLinks)
    {
        sw0 = val;
        if (preset.specialCaseFlag == InteractablePreset.SpecialCase.Breaker && node?.floor != null)
            node.floor.SetAlarmLockdown(!val);
    }

    public void SetLockedState(bool val, Actor interactor, bool playSound, bool forceUpdate) => locked = val;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetToFurnitureObject()
    {
        if (furnitureParent?.spawnedObject == null) return;
        Transform t = furnitureParent.spawnedObject.transform;
        MoveInteractable(t.position, t.eulerAngles, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Delete()
    {
        CityData.Instance?.interactableDirectory.Remove(this);
        if (node?.room != null && node.room.specialCaseInteractables.TryGetValue(preset.specialCaseFlag, out var bucket)) bucket.Remove(this);
        if (spawnedObject != null) spawnedObject.activeSelf = false;
    }
}

public class InteractableController : MonoBehaviour
{
    public Interactable interactable;
    public Transform alternativePhysicsParent;
    public Rigidbody rb;
    public Collider coll;
    public bool isCarriedByPlayer, apartmentPlacementIsValid;
    public Vector3 colliderExtents;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetPhysics(bool val, Actor interactor)
    {
        if (rb == null) return;
        rb.isKinematic = !val;
        rb.useGravity = val;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropThis(bool throwThis)
    {
        if (InteractionController.Instance?.carryingObject == this) InteractionController.Instance.carryingObject = null;
        isCarriedByPlayer = false;
        SetPhysics(true, null);
        if (throwThis && rb != null) rb.velocity = Player.Instance.cam.transform.forward * 10f;
    }

    // Holds a carried item: 1.5 m in front of the camera, or a ceiling-mode one with its centre
    // 1 m under the ceiling of the player's node, where alone it can be placed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (!isCarriedByPlayer) return;
        Transform cam = Player.Instance.cam.transform;
        Vector3 hold = cam.position + cam.forward * 1.5f;
        NewNode node = Player.Instance.currentNode;
        apartmentPlacementIsValid = node != null;
        if (interactable.preset.apartmentPlacementMode == InteractablePreset.ApartmentPlacementMode.Ceiling && node != null)
            hold.y = node.position.y + node.floor.defaultCeilingHeight * 0.1f - node.floorHeight * 0.1f - 1f;
        (alternativePhysicsParent ?? transform).position = hold;
        interactable.wPos = hold;
    }
}
