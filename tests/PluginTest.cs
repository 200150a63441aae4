using System;
using System.IO;
using HarmonyLib;
using PlacementPlus.Example;
using UnityEngine;
using Xunit;

// The plug-in, the engine and the game keep static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlacementPlus.Tests
{
    // Each test: a fresh working folder (the config file goes there), the plug-in loaded by the
    // example's loader, and the example's scene; the log and the GUI box are read from the console.
    public abstract class PluginTest : IDisposable
    {
        const string ConfigPath = "BepInEx/config/Velvenex.PlacementPlus.cfg";
        readonly string _cwd = Directory.GetCurrentDirectory();
        readonly string _dir = Directory.CreateTempSubdirectory("placementplus").FullName;
        readonly TextWriter _console = Console.Out;
        readonly StringWriter _out = new StringWriter();
        protected Scene Scene;

        protected PluginTest(string config = null)
        {
            Directory.SetCurrentDirectory(_dir);
            Console.SetOut(_out);
            Load(config);
        }

        protected string Log => _out.ToString();
        protected string ConfigText => File.ReadAllText(ConfigPath);

        protected void Load(string config)
        {
            new Harmony("Velvenex.PlacementPlus").UnpatchAll("Velvenex.PlacementPlus");
            Engine.Reset();
            _out.GetStringBuilder().Clear();
            if (config != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
                File.WriteAllText(ConfigPath, config);
            }
            Loader.Load();
            Scene = new Scene();
        }

        protected static readonly Vector3 Cube = new Vector3(0.4f, 0.4f, 0.4f);

        // An item 1 m ahead of the player, carried as the game's pickup leaves it.
        protected Interactable Carry(string name = "Crate", InteractablePreset.ApartmentPlacementMode mode = default)
        {
            Interactable item = Scene.AddItem(name, new Vector3(0f, 1f, 1f), Cube, mode);
            ActionController.Instance.PickUp(item, Scene.Player.currentNode, Scene.Player);
            return item;
        }

        protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.001f) =>
            Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected {expected}, got {actual}");

        // Down in one frame, up in the next.
        protected static void Press(params KeyCode[] keys)
        {
            Engine.Step(keys);
            Engine.Step();
        }

        public void Dispose()
        {
            new Harmony("Velvenex.PlacementPlus").UnpatchAll("Velvenex.PlacementPlus");
            Console.SetOut(_console);
            Directory.SetCurrentDirectory(_cwd);
            Directory.Delete(_dir, true);
        }
    }
}
