// Stand-in for the engine's packages that the mods call: Netcode for GameObjects (Unity.Netcode),
// TextMeshPro (TMPro, Il2CppTMPro) and the Il2Cpp runtime's own collections (Il2CppSystem.*).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsServer { get; private set; }

        /// <summary>
        /// This stub opens no transport and only sets Singleton and IsServer, whereas Netcode sets
        /// Singleton when the manager is enabled and starts its transport on StartServer.
        /// </summary>
        public bool StartServer() { Singleton = this; IsServer = true; return true; }
        public bool StartClient() { Singleton = this; IsServer = false; return true; }
    }

    public sealed class NetworkObject : Component
    {
        private static ulong nextId = 1;
        public ulong NetworkObjectId { get; } = nextId++;

        public void Despawn(bool destroy = true)
        {
            if (destroy) UnityEngine.Object.Destroy(gameObject);
        }
    }

    public class NetworkVariable<T>
    {
        private T value;
        public Action<T, T> OnValueChanged;

        public NetworkVariable(T value = default) { this.value = value; }

        public T Value
        {
            get => value;
            set
            {
                var old = this.value;
                this.value = value;
                if (!EqualityComparer<T>.Default.Equals(old, value)) OnValueChanged?.Invoke(old, value);
            }
        }
    }
}

namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.Object
    {
        public List<TMP_FontAsset> fallbackFontAssetTable { get; } = new();
    }
}

namespace Il2CppTMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }
}

namespace Il2CppSystem
{
    public class Nullable<T> where T : struct
    {
        public Nullable(T value) { Value = value; HasValue = true; }
        public T Value { get; }
        public bool HasValue { get; }
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : IEnumerable<T>
    {
        private readonly System.Collections.Generic.List<T> items = new();

        public int Count => items.Count;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public void Add(T item) => items.Add(item);
        public bool Remove(T item) => items.Remove(item);
        public bool Contains(T item) => items.Contains(item);
        public void Clear() => items.Clear();
        public T[] ToArray() => items.ToArray();

        /// <summary>
        /// This stub enumerates a copy, so changing the list inside a foreach does not throw,
        /// unlike the runtime's List, which throws InvalidOperationException.
        /// </summary>
        public Enumerator GetEnumerator() => new(items.ToArray());
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => ((IEnumerable<T>)items.ToArray()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.ToArray().GetEnumerator();

        public class Enumerator
        {
            private readonly T[] snapshot;
            private int index = -1;
            internal Enumerator(T[] snapshot) { this.snapshot = snapshot; }
            public bool MoveNext() => ++index < snapshot.Length;
            public T Current => snapshot[index];
        }
    }
}
