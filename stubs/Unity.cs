// Stand-in for Unity's UnityEngine: plain objects with the members CyvoNex and its host call.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject copy = ((GameObject)(Object)original).Copy(null);
            copy.name = original.name + "(Clone)";
            return (T)(Object)copy;
        }

        /// <summary>
        /// This stub only sends OnDestroy, at once; Unity destroys the object after the current
        /// frame's update, after which it compares equal to null.
        /// </summary>
        public static void Destroy(Object obj) => ((Component)obj).Send("OnDestroy");
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            _components.Add(component);
            component.Send("Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// includeInactive is ignored here, as stub objects have no active state; Unity skips
        /// inactive children when it is false.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component =>
            _components.OfType<T>()
                .Concat(transform.Children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();

        internal GameObject Copy(Transform parent)
        {
            GameObject copy = new GameObject(name);
            foreach (Component component in _components.Where(c => !(c is Transform)))
                copy._components.Add(component.CloneFor(copy));
            copy.transform.SetParent(parent, false);
            foreach (Transform child in transform.Children) child.gameObject.Copy(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        internal Component CloneFor(GameObject owner)
        {
            // Copies the component's fields, as Unity copies serialized state.
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }

        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public sealed class Transform : Component
    {
        private Transform _parent;
        internal List<Transform> Children { get; } = new List<Transform>();

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            _parent?.Children.Remove(this);
            _parent = parent;
            parent?.Children.Add(this);
        }

        public bool IsChildOf(Transform parent) => this == parent || (_parent != null && _parent.IsChildOf(parent));
    }

    public class MonoBehaviour : Component
    {
    }

    public sealed class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class Sprite : Object
    {
    }

    public sealed class AssetBundle : Object
    {
        private HashSet<string> _assets;

        /// <summary>
        /// This stub reads a text list of asset names, not bundle data; Unity parses the binary
        /// bundle format.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            // UTF-8 text, one "Type Name" line an asset; other lines are ignored.
            HashSet<string> assets = new HashSet<string>(Encoding.UTF8.GetString(binary)
                .Split('\n')
                .Select(line => line.Trim())
                .Where(line => line.Split(' ').Length == 2));
            return assets.Count == 0 ? null : new AssetBundle { _assets = assets };
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (!_assets.Contains(typeof(T).Name + " " + name)) return null;
            if (typeof(T) != typeof(GameObject)) return new Sprite { name = name } as T;
            // A blank visual: one renderer and nothing else.
            GameObject visual = new GameObject(name);
            visual.AddComponent<Renderer>();
            return visual as T;
        }
    }
}
