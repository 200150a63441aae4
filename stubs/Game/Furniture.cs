// Stand-in for the game's furniture and decor placement (FurniturePreset, FurnitureClass,
// FurnitureLocation, PlayerApartmentController, Toolbox, Strings): the game cannot be had here.
// Bodies do the plain thing their names say; presets and tables are made by the host.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class FurnitureClass : ScriptableObject
{
    public bool wallPiece, useWallSnappingInDecorMode, ceilingPiece, requiresCeiling;
    public Vector2 objectSize = new Vector2(1f, 1f);
}

public class FurniturePreset : ScriptableObject
{
    public enum DecorClass { misc }

    public class IntegratedInteractable
    {
        public InteractablePreset preset;
    }

    public GameObject prefab;
    public List<FurnitureClass> classes = new List<FurnitureClass>();
    public bool purchasable, disableFromDecorMenu;
    public int cost;
    public DecorClass decorClass;
    public List<IntegratedInteractable> integratedInteractables = new List<IntegratedInteractable>();
}

public class FurnitureLocation
{
    public bool userPlaced;
    public List<Interactable> integratedInteractables = new List<Interactable>();
    public List<FurnitureClass> furnitureClasses = new List<FurnitureClass>();
    public GameObject spawnedObject;
    public NewNode anchorNode;
}

public class PlayerApartmentController : MonoBehaviour
{
    public class FurniturePlacement
    {
        public FurniturePreset preset;
        public NewNode anchorNode;
        public List<NewNode> coversNodes = new List<NewNode>();
    }

    public static PlayerApartmentController Instance;
    public bool furniturePlacementMode, decoratingMode, isPlacementValid;
    public FurniturePlacement furnPlacement;
    public NewRoom furnPlacementRoom;
    public NewNode placementNode;
    public Transform placementCursor;   // 1.2 m ahead of the player, in its parent's space
    public List<Material> cloneMaterials = new List<Material>();
    public Color placementValidLerpColour = new Color(0f, 1f, 0f);

    void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public NewNode UpdateFurnitureDesiredPosition()
    {
        placementCursor.localPosition = new Vector3(0f, 0f, 1.2f);
        isPlacementValid = true;
        PathFinder.Instance.nodeMap.TryGetValue(CityData.Instance.RealPosToNodeInt(placementCursor.position), out NewNode node);
        return node;
    }

    // A ceiling piece finds no clear ceiling here: the ducts of the HideUnplaceable text.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (!furniturePlacementMode || furnPlacement == null) return;
        placementNode = UpdateFurnitureDesiredPosition();
        if (placementNode == null || placementNode.room != furnPlacementRoom || furnPlacement.preset.classes[0].ceilingPiece)
            isPlacementValid = false;
        if (isPlacementValid) furnPlacement.anchorNode = placementNode;
    }
}

public class Toolbox : MonoBehaviour
{
    public static Toolbox Instance;
    public List<FurniturePreset> allFurniture = new List<FurniturePreset>();
    public int heldObjectsObjectsLayerMask;

    void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadAll() => allFurniture = Resources.FindObjectsOfTypeAll<FurniturePreset>().ToList();
}

public static class Strings
{
    public class DisplayString
    {
        public string displayStr, alternateStr;
    }

    public static Dictionary<string, Dictionary<string, DisplayString>> stringTable = new Dictionary<string, Dictionary<string, DisplayString>>();
}
