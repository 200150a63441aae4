// Starts PlacementPlus as the loader and the game would, with one item carried, then steps one
// frame per line of standard input; a line names the keys held in that frame by their KeyCode
// names ("V", "UpArrow", "LeftShift Period"), an empty one holds none.
using System;
using System.Linq;
using PlacementPlus.Example;
using UnityEngine;

Loader.Load();
var scene = new Scene();
Interactable crate = scene.AddItem("Crate", new Vector3(0f, 1f, 1f), new Vector3(0.4f, 0.4f, 0.4f));
ActionController.Instance.PickUp(crate, scene.Player.currentNode, scene.Player);
Toolbox.Instance.LoadAll();

string line;
while ((line = Console.ReadLine()) != null)
    Engine.Step(line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Enum.Parse<KeyCode>).ToArray());

Transform t = crate.controller.transform;
Console.WriteLine($"Crate at {t.position}, rotation {t.eulerAngles}");
