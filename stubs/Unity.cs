// Stand-in for the Unity engine (a host that can't be had here): objects, components and the hierarchy,
// the messages Awake and OnDestroy, prefabs from Resources with Instantiate, and the UI parts the plug-in uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        /// <summary>
        /// Clones here get a shallow MemberwiseClone of each component, so reference fields are
        /// shared, and no Awake is sent. Unity's Instantiate copies serialized data and calls Awake
        /// on the new active components.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent) => Copy(original, original.name + "(Clone)", parent);
        private static GameObject Copy(GameObject original, string name, Transform parent)
        {
            GameObject copy = new GameObject(name) { active = original.active }; copy.transform.SetParent(parent);
            foreach (Component part in original.components) if (!(part is Transform)) { Component clone = (Component)part.MemberwiseClone(); clone.gameObject = copy; copy.components.Add(clone); }
            foreach (Transform child in original.transform) Copy(child.gameObject, child.name, copy.transform);
            return copy;
        }
        /// <summary>
        /// This stub casts to GameObject, so passing a component throws, and it sends OnDestroy,
        /// deactivates and detaches at once. Unity also accepts components and defers destruction
        /// to the end of the frame.
        /// </summary>
        public static void Destroy(Object target)
        {
            GameObject gameObject = (GameObject)target; gameObject.active = false;
            foreach (Component part in gameObject.components.ToArray()) GameObject.Send(part, "OnDestroy");
            gameObject.transform.SetParent(null);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>(); internal bool active = true;
        public GameObject(string name) { this.name = name; components.Add(new Transform { gameObject = this }); }
        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) { Component part = (Component)Activator.CreateInstance(type); part.gameObject = this; components.Add(part); Send(part, "Awake"); return part; }
        public T GetComponent<T>() { foreach (Component part in components) if (part is T found) return found; return default; }
        internal static void Send(Component part, string message) { part.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(part, null); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public new string name => gameObject.name;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public sealed class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public void SetParent(Transform next) { parent?.children.Remove(this); parent = next; next?.children.Add(this); }
        public Transform Find(string path) { Transform at = this; foreach (string step in path.Split('/')) if ((at = at.children.Find(child => child.name == step)) == null) return null; return at; }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public class Behaviour : Component { public bool enabled = true; public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy; }
    public class MonoBehaviour : Behaviour { }
    public sealed class BoxCollider2D : Behaviour { }
    public sealed class Sprite : Object { }
    public sealed class RectOffset { }

    public static class Resources
    {
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
        public static T Load<T>(string path) where T : Object => Assets.TryGetValue(path, out Object asset) ? asset as T : null;
    }
}

namespace UnityEngine.Events { public delegate void UnityAction(); }

namespace UnityEngine.UI
{
    public sealed class Image : Behaviour { }
    public sealed class ContentSizeFitter : Behaviour { }
    public sealed class VerticalLayoutGroup : Behaviour { public RectOffset padding = new RectOffset(); }
    /// <summary>Press is the player's click.</summary>
    public sealed class Button : Behaviour { public bool interactable = true; public UnityAction onClick; public void Press() { if (interactable && isActiveAndEnabled) onClick?.Invoke(); } }
}
