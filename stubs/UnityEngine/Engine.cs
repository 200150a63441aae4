// Stand-in for the Unity engine's player loop, Input, Time, Screen, GUI, Physics and LayerMask.
// The engine cannot be had here. Engine is the host's side of it: Step runs one frame over the
// live objects with the keys held in it; Reset empties the scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();

        // Calls a Unity message (Awake, Update, ...) that the component's class declares.
        internal static void Send(Component c, string message)
        {
            var key = (c.GetType(), message);
            if (!_messages.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = c.GetType(); m == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                _messages[key] = m;
            }
            try { m?.Invoke(c, null); }
            catch (TargetInvocationException e) { Console.Error.WriteLine($"[Engine] {c.GetType().Name}.{message}: {e.InnerException}"); }
        }

        // One frame: Update on every enabled MonoBehaviour, then LateUpdate, then OnGUI; then time
        // moves on.
        public static void Step(params KeyCode[] held)
        {
            Input.Hold(held);
            // OnGUI runs once per frame here, while Unity may call it several times a frame, once
            // per GUI event.
            foreach (string message in new[] { "Update", "LateUpdate", "OnGUI" })
                foreach (var mb in Object.Live.OfType<MonoBehaviour>().ToArray())
                    if (mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, message);
            Time.frameCount++;
            Time.time += Time.deltaTime;
            Time.unscaledTime += Time.deltaTime;
        }

        public static void Reset()
        {
            Object.Live.Clear();
            Input.Hold();
            Time.frameCount = 0;
            Time.time = Time.unscaledTime = 0f;
        }
    }

    public static class Input
    {
        static HashSet<KeyCode> _held = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>();

        internal static void Hold(params KeyCode[] keys)
        {
            var now = new HashSet<KeyCode>(keys);
            _down = new HashSet<KeyCode>(now.Except(_held));
            _held = now;
        }

        public static bool GetKey(KeyCode k) => _held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => _down.Contains(k);
    }

    public static class Time
    {
        /// <summary>
        /// Fixed here, whereas Unity's deltaTime is the measured length of the last frame.
        /// </summary>
        public const float deltaTime = 0.02f;
        public static int frameCount { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed here, whereas Unity's is the window's height in pixels.
        /// </summary>
        public static int height => 1080;
    }

    // The stand-in's screen is the console: a box prints its text.
    public static class GUI
    {
        public static void Box(Rect r, string text) => Console.WriteLine("[GUI] " + text.Replace("\n", "\n[GUI] "));
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public static class LayerMask
    {
        /// <summary>
        /// Unity gives the names set in the project and an empty string for unnamed layers, whereas
        /// this makes up a name for every layer but 0.
        /// </summary>
        public static string LayerToName(int layer) => layer == 0 ? "Default" : "Layer" + layer;
    }

    // Answers from the world boxes of the live, enabled, solid colliders on the masked layers.
    public static class Physics
    {
        /// <summary>
        /// Triggers are always skipped whatever queryTriggerInteraction says, and each collider
        /// counts as its axis-aligned world box, so a rotated one is hit over its whole bounding
        /// box.
        /// </summary>
        static IEnumerable<(Collider, Bounds)> Solids(int mask) =>
            Object.Live.OfType<Collider>()
                .Where(c => c.enabled && !c.isTrigger && c.gameObject.activeInHierarchy && (mask & (1 << c.gameObject.layer)) != 0)
                .Select(c => (c, c.WorldBox));

        // A collider that holds the ray's origin is not hit, as in Unity.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask,
                                   QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hit = default;
            bool any = false;
            Vector3 d = direction.normalized;
            foreach (var (col, box) in Solids(layerMask))
            {
                float near = float.MinValue, far = float.MaxValue;
                int axis = 0;
                for (int a = 0; a < 3; a++)
                {
                    if (MathF.Abs(d[a]) < 1e-8f)
                    {
                        if (origin[a] < box.min[a] || origin[a] > box.max[a]) { near = float.MaxValue; break; }
                        continue;
                    }
                    float t1 = (box.min[a] - origin[a]) / d[a], t2 = (box.max[a] - origin[a]) / d[a];
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > near) { near = t1; axis = a; }
                    far = MathF.Min(far, t2);
                }
                if (near > far || near < 0f || near > maxDistance || (any && near >= hit.distance)) continue;
                Vector3 n = Vector3.zero;
                if (axis == 0) n.x = -MathF.Sign(d.x); else if (axis == 1) n.y = -MathF.Sign(d.y); else n.z = -MathF.Sign(d.z);
                hit = new RaycastHit { point = origin + d * near, normal = n, distance = near, collider = col };
                any = true;
            }
            return any;
        }

        public static Il2CppReferenceArray<Collider> OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask,
                                                                 QueryTriggerInteraction queryTriggerInteraction)
        {
            var box = new Bounds(Vector3.zero, halfExtents * 2f).Through(Matrix4x4.TRS(center, orientation));
            return new Il2CppReferenceArray<Collider>(Solids(layerMask)
                .Where(s => s.Item2.min.x <= box.max.x && s.Item2.max.x >= box.min.x && s.Item2.min.y <= box.max.y &&
                            s.Item2.max.y >= box.min.y && s.Item2.min.z <= box.max.z && s.Item2.max.z >= box.min.z)
                .Select(s => s.Item1).ToArray());
        }
    }
}
