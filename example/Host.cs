// The host: the BepInEx loader's part (find the [BepInPlugin] class, create it, call Load) and the
// game's part (its managers and a small scene: one room with floor, walls and ceiling on the
// surface layer 29, the player with a camera, and the items asked for).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using UnityEngine;

namespace PlacementPlus.Example
{
    /// <summary>
    /// Plays the BepInEx loader's part for one plug-in: find it, construct it, then call Load.
    /// </summary>
    public static class Loader
    {
        // The plug-in's base constructor hands it Log and Config, as the loader's does.
        public static BasePlugin Load()
        {
            // First throws when the PlacementPlus assembly holds no class marked [BepInPlugin];
            // with several, the one GetTypes lists first wins.
            Type type = Assembly.Load("PlacementPlus").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
            // CreateInstance needs a public parameterless constructor, and the cast throws if the
            // marked class does not derive from BasePlugin.
            var plugin = (BasePlugin)Activator.CreateInstance(type);
            // Program calls this before building the Scene, so Load runs before the game's manager
            // singletons are created.
            plugin.Load();
            return plugin;
        }
    }

    /// <summary>
    /// The constructor builds everything, and every grid node shares the one floor, address and
    /// room held here.
    /// </summary>
    public class Scene
    {
        /// <summary>
        /// Surface puts each box on this layer, and the held-objects mask is built from it, so that
        /// mask meets the room's shell.
        /// </summary>
        public const int SurfaceLayer = 29;
        /// <summary>
        /// Tenths of a metre: 30 is 3 m, the height of the ceiling box's underside (3.1 − 0.1).
        /// </summary>
        public readonly NewFloor Floor = new NewFloor { defaultCeilingHeight = 30 };   // 3 m
        public readonly NewAddress Home = new NewAddress();
        public readonly NewRoom Room = new NewRoom { name = "Apartment" };
        public readonly Player Player;
        int _ids;

        // A 12 m square room, 3 m high, with nodes every 0.6 m; the player stands at its centre,
        // eyes 1.6 m up, facing +z.
        public Scene()
        {
            var game = new GameObject("Game");
            var session = game.AddComponent<SessionData>();
            session.play = session.startedGame = true;
            // AddComponent is generic, so each type is closed over and invoked by reflection.
            // Toolbox, CityData and PathFinder must exist before the lines below read their
            // Instance.
            foreach (Type t in new[] { typeof(InterfaceController), typeof(PopupMessageController), typeof(InteractionController),
                                       typeof(BioScreenController), typeof(FirstPersonItemController), typeof(ActionController),
                                       typeof(PlayerApartmentController), typeof(Toolbox), typeof(CityData), typeof(PathFinder) })
                typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(t).Invoke(game, null);
            Toolbox.Instance.heldObjectsObjectsLayerMask = 1 << SurfaceLayer;
            Strings.stringTable["evidence.names"] = new Dictionary<string, Strings.DisplayString>();

            // Each box lies 0.2 m thick outside the room: the floor spans y −0.2 to 0, and the
            // north wall's inner face is at z 6.0.
            Surface("Floor", new Vector3(0f, -0.1f, 0f), new Vector3(12f, 0.2f, 12f));
            Surface("Ceiling", new Vector3(0f, 3.1f, 0f), new Vector3(12f, 0.2f, 12f));
            Surface("WallNorth", new Vector3(0f, 1.5f, 6.1f), new Vector3(12f, 3f, 0.2f));
            Surface("WallSouth", new Vector3(0f, 1.5f, -6.1f), new Vector3(12f, 3f, 0.2f));
            Surface("WallEast", new Vector3(6.1f, 1.5f, 0f), new Vector3(0.2f, 3f, 12f));
            Surface("WallWest", new Vector3(-6.1f, 1.5f, 0f), new Vector3(0.2f, 3f, 12f));
            Home.rooms.Add(Room);
            // 21 × 21 = 441 nodes, from −6 m to 6 m at 0.6 m spacing, all at y 0.
            for (int x = -10; x <= 10; x++)
                for (int z = -10; z <= 10; z++)
                {
                    var node = new NewNode { position = new Vector3(x * 0.6f, 0f, z * 0.6f), room = Room, floor = Floor, gameLocation = Home };
                    // Keyed with the same rounding used later for world-position lookups: node
                    // (1.8, 0, −3) gets key (3, 0, −5).
                    PathFinder.Instance.nodeMap[CityData.Instance.RealPosToNodeInt(node.position)] = node;
                }

            var body = new GameObject("Player");
            Player = body.AddComponent<Player>();
            var eyes = new GameObject("Camera");
            eyes.transform.parent = body.transform;
            eyes.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            Player.cam = eyes.AddComponent<Camera>();
            // Key (0, 0, 0) is the node at the room's centre, where the player stands.
            Player.currentNode = PathFinder.Instance.nodeMap[new Vector3Int(0, 0, 0)];
            Player.currentRoom = Room;
            Player.home = Home;
            var cursor = new GameObject("PlacementCursor");
            cursor.transform.parent = body.transform;
            // UpdateFurnitureDesiredPosition sets this cursor to local (0, 0, 1.2), which from the
            // origin facing +z rounds to node key (0, 0, 2).
            PlayerApartmentController.Instance.placementCursor = cursor.transform;
        }

        public GameObject Surface(string name, Vector3 center, Vector3 size)
        {
            var go = new GameObject(name) { layer = SurfaceLayer };
            go.transform.position = center;
            go.AddComponent<BoxCollider>().size = size;
            return go;
        }

        // An item with a box mesh, collider and rigidbody, lying in the room.
        public Interactable AddItem(string name, Vector3 position, Vector3 size,
                                    InteractablePreset.ApartmentPlacementMode mode = InteractablePreset.ApartmentPlacementMode.None)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            var ctrl = go.AddComponent<InteractableController>();
            ctrl.rb = go.AddComponent<Rigidbody>();
            var coll = go.AddComponent<BoxCollider>();
            coll.size = size;
            ctrl.coll = coll;
            // Half the size: a 0.4 m cube gives 0.2 on each axis.
            ctrl.colliderExtents = size * 0.5f;
            go.AddComponent<MeshRenderer>().localBounds = new Bounds(Vector3.zero, size);
            // The item's node is the player's current node whatever its position, and wPos starts
            // at the given position.
            var inter = new Interactable
            {
                id = ++_ids, preset = new InteractablePreset { name = name, apartmentPlacementMode = mode },
                controller = ctrl, spawnedObject = go, node = Player.currentNode, wPos = position
            };
            ctrl.interactable = inter;
            CityData.Instance.interactableDirectory.Add(inter);
            return inter;
        }
    }
}
