// Stand-in for the game's city structure (NewRoom, NewNode, NewFloor, NewGameLocation,
// NewAddress, CityData, PathFinder): the game cannot be had here. Bodies do the plain thing their
// names say; rooms, nodes and addresses are made by the host.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class RoomConfiguration : ScriptableObject { }

public class NewRoom
{
    public string name;
    public RoomConfiguration preset;
    public List<Interactable> mainLights = new List<Interactable>();
    public List<FurnitureLocation> individualFurniture = new List<FurnitureLocation>();
    public Dictionary<InteractablePreset.SpecialCase, List<Interactable>> specialCaseInteractables =
        new Dictionary<InteractablePreset.SpecialCase, List<Interactable>>();

    // Places user furniture: its integrated interactables are made, filed by special case and
    // registered with the floor and the address, doors and breakers alike.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public FurnitureLocation AddFurnitureCustom(PlayerApartmentController.FurniturePlacement furn)
    {
        var loc = new FurnitureLocation { userPlaced = true, furnitureClasses = furn.preset.classes, anchorNode = furn.anchorNode };
        individualFurniture.Add(loc);
        NewFloor floor = furn.anchorNode.floor;
        NewAddress address = furn.anchorNode.gameLocation.thisAsAddress;
        foreach (var integrated in furn.preset.integratedInteractables)
        {
            InteractablePreset p = integrated.preset;
            var inter = new Interactable { preset = p, node = furn.anchorNode, furnitureParent = loc, sw0 = p.startingSwitchState, locked = p.startingLockState };
            loc.integratedInteractables.Add(inter);
            CityData.Instance.interactableDirectory.Add(inter);
            if (!specialCaseInteractables.TryGetValue(p.specialCaseFlag, out var bucket))
                specialCaseInteractables[p.specialCaseFlag] = bucket = new List<Interactable>();
            bucket.Add(inter);
            if (p.specialCaseFlag == InteractablePreset.SpecialCase.Window) floor.AddSecurityDoor(inter);
            if (p.specialCaseFlag != InteractablePreset.SpecialCase.Breaker) continue;
            floor.SetBreakerDoors(inter); floor.SetBreakerLights(inter); floor.SetBreakerSecurity(inter);
            address.SetBreakerDoors(inter); address.SetBreakerLights(inter); address.SetBreakerSecurity(inter);
        }
        return loc;
    }
}

public class NewNode
{
    public Vector3 position;
    public NewRoom room;
    public NewFloor floor;
    public NewGameLocation gameLocation;
    public int floorHeight;   // tenths of a metre
}

public class NewFloor
{
    public int defaultCeilingHeight;   // tenths of a metre
    public Interactable breakerDoors, breakerLights, breakerSecurity;
    public List<Interactable> securityDoors = new List<Interactable>();
    public bool alarmLockdown;

    [MethodImpl(MethodImplOptions.NoInlining)] public void SetBreakerDoors(Interactable newObject) => breakerDoors = newObject;
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetBreakerLights(Interactable newObject) => breakerLights = newObject;
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetBreakerSecurity(Interactable newObject) => breakerSecurity = newObject;
    [MethodImpl(MethodImplOptions.NoInlining)] public void AddSecurityDoor(Interactable newInteractable) => securityDoors.Add(newInteractable);
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetAlarmLockdown(bool val) => alarmLockdown = val;
}

public class NewGameLocation
{
    public NewAddress thisAsAddress => this as NewAddress;
}

public class NewAddress : NewGameLocation
{
    public List<NewRoom> rooms = new List<NewRoom>();
    public Interactable breakerDoors, breakerLights, breakerSecurity;

    [MethodImpl(MethodImplOptions.NoInlining)] public void SetBreakerDoors(Interactable newObject) => breakerDoors = newObject;
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetBreakerLights(Interactable newObject) => breakerLights = newObject;
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetBreakerSecurity(Interactable newObject) => breakerSecurity = newObject;
}

public class CityData : MonoBehaviour
{
    public static CityData Instance;
    public List<Interactable> interactableDirectory = new List<Interactable>();

    void Awake() => Instance = this;

    // Nodes lie 0.6 m apart across a floor and 3.6 m apart upward.
    public Vector3Int RealPosToNodeInt(Vector3 pos) =>
        new Vector3Int(Mathf.RoundToInt(pos.x / 0.6f), Mathf.RoundToInt(pos.y / 3.6f), Mathf.RoundToInt(pos.z / 0.6f));
}

public class PathFinder : MonoBehaviour
{
    public static PathFinder Instance;
    public Dictionary<Vector3Int, NewNode> nodeMap = new Dictionary<Vector3Int, NewNode>();

    void Awake() => Instance = this;
}
