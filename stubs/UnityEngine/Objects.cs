// Stand-in for the Unity engine's scene objects: Object, GameObject, Component, Transform,
// MonoBehaviour, renderers, colliders, Rigidbody, Camera, Material and Resources. The engine cannot
// be had here; these keep a list of the live objects, which the frame step, Physics and
// Resources.FindObjectsOfTypeAll read.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.Injection;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public class Object : Il2CppObjectBase
    {
        internal static readonly List<Object> Live = new List<Object>();
        public virtual string name { get; set; }
        public Object() { Live.Add(this); }
        /// <summary>
        /// This stub gives only the name, unlike Unity, whose Object.ToString adds the type in
        /// brackets after it.
        /// </summary>
        public override string ToString() => name;
    }

    public class ScriptableObject : Object { }

    public static class Resources
    {
        /// <summary>
        /// Returns each stub Object of type T that is still in Live, which the Object constructor
        /// fills. Unity instead searches the engine's loaded objects and assets.
        /// </summary>
        public static Il2CppArrayBase<T> FindObjectsOfTypeAll<T>() where T : Object =>
            new Il2CppReferenceArray<T>(Object.Live.OfType<T>().ToArray());
    }

    public class GameObject : Object
    {
        readonly List<Component> _components = new List<Component>();
        public int layer;
        public string tag = "Untagged";
        public bool activeSelf = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        void Attach(Component c) { c.gameObject = this; _components.Add(c); }

        // Creates the component (an injected type through its IntPtr constructor, which needs the
        // type registered first), then runs its Awake.
        public T AddComponent<T>() where T : Component
        {
            T c;
            if (typeof(T).GetConstructor(new[] { typeof(IntPtr) }) is { } injected)
            {
                if (!ClassInjector.IsRegistered(typeof(T)))
                    throw new InvalidOperationException($"{typeof(T).Name} is not registered in IL2CPP");
                c = (T)injected.Invoke(new object[] { IntPtr.Zero });
            }
            else c = (T)Activator.CreateInstance(typeof(T));
            Attach(c);
            Engine.Send(c, "Awake");
            return c;
        }

        public Il2CppArrayBase<T> GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return new Il2CppReferenceArray<T>(found.ToArray());
        }

        public T GetComponentInChildren<T>() where T : class
        {
            var all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : null;
        }

        void Collect<T>(List<T> found, bool includeInactive) where T : class
        {
            if (!includeInactive && !activeSelf) return;
            found.AddRange(_components.OfType<T>());
            foreach (Transform child in transform.Children) child.gameObject.Collect(found, includeInactive);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public Il2CppArrayBase<T> GetComponentsInChildren<T>(bool includeInactive) where T : class =>
            gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> Children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        // Keeps the world pose, as Unity's SetParent does by default.
        public Transform parent
        {
            get => _parent;
            set
            {
                Vector3 p = position; Quaternion r = rotation;
                _parent?.Children.Remove(this);
                _parent = value;
                _parent?.Children.Add(this);
                SetPositionAndRotation(p, r);
            }
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition;
            set => localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        /// <summary>
        /// No scale enters this matrix in this stub, unlike Unity, where localToWorldMatrix also
        /// carries the transform's scale.
        /// </summary>
        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation);
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { rotation = r; position = p; }
        public bool IsChildOf(Transform t) => this == t || (_parent != null && _parent.IsChildOf(t));
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour() { }
        // The interop layer wraps a native object through this constructor; there is none here.
        public MonoBehaviour(IntPtr ptr) { }
    }

    public class Camera : Behaviour { }

    public class Renderer : Component
    {
        public bool enabled = true;
        /// <summary>
        /// In this stub, isVisible is a settable field that starts true. In Unity it is read-only
        /// and set by the engine from what the cameras render.
        /// </summary>
        public bool isVisible = true;
        public Bounds localBounds;
        public Bounds bounds => localBounds.Through(transform.localToWorldMatrix);
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform rootBone;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        internal virtual Bounds WorldBox => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size;
        internal override Bounds WorldBox => new Bounds(center, size).Through(transform.localToWorldMatrix);
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic, useGravity = true, detectCollisions = true;
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> _colours = new Dictionary<string, Color>();
        public void SetColor(string property, Color c) => _colours[property] = c;
        public Color GetColor(string property) => _colours.TryGetValue(property, out var c) ? c : default;
    }
}
