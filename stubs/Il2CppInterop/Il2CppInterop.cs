// Stand-in for the Il2CppInterop layer, which wraps the game's IL2CPP objects for managed code.
// There is no IL2CPP runtime here: objects are plain managed ones, arrays wrap managed arrays and
// registering a type records it for AddComponent.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        public T TryCast<T>() where T : class => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppArrayBase<T> : IEnumerable<T>
    {
        readonly T[] _items;
        protected Il2CppArrayBase(T[] items) { _items = items; }
        public int Length => _items.Length;
        public T this[int i] => _items[i];
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    public class Il2CppReferenceArray<T> : Il2CppArrayBase<T>
    {
        public Il2CppReferenceArray(T[] items) : base(items) { }
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        static readonly HashSet<Type> _registered = new HashSet<Type>();
        public static void RegisterTypeInIl2Cpp<T>() where T : class => _registered.Add(typeof(T));
        internal static bool IsRegistered(Type t) => _registered.Contains(t);
    }
}
