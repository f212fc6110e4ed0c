// Stand-in for UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject and Transform:
// Unity's null, Instantiate with a cloned hierarchy, Destroy, DontDestroyOnLoad; messages are sent by Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        private string objectName;

        /// <summary>
        /// A component's name is its GameObject's.
        /// </summary>
        public string name
        {
            get => this is Component c && c.gameObject != null ? c.gameObject.name : objectName;
            set
            {
                if (this is Component c && c.gameObject != null)
                    c.gameObject.name = value;
                else
                    objectName = value;
            }
        }

        /// <summary>
        /// Unity's null: a destroyed object is false and equal to null.
        /// </summary>
        public static implicit operator bool(Object o) => !IsNull(o);

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
                return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && IsNull(this));

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Unity writes the full type name, as in "(UnityEngine.GameObject)"; this stub writes only
        /// the short name.
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, null, position, rotation);

        /// <summary>
        /// Unity only marks the object and destroys it after the current Update loop. Here
        /// Engine.Destroy runs and the object leaves its parent's children or its scene's roots at
        /// once, and a plain Object is flagged destroyed at once.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj))
                return;
            switch (obj)
            {
                case GameObject go:
                    Engine.Destroy(go);
                    if (go.transform.parent != null)
                        go.transform.parent.children.Remove(go.transform);
                    go.Scene?.roots.Remove(go);
                    break;
                case Component c:
                    Engine.Destroy(c);
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    Engine.Send(obj, "OnDisable");
                    Engine.Send(obj, "OnDestroy");
                    obj.destroyed = true;
                    break;
            }
        }

        /// <summary>
        /// Unity accepts only a root GameObject, or a component on one, and warns otherwise; this
        /// stub moves the whole hierarchy's root instead.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target is Component c ? c.gameObject : target as GameObject;
            if (go != null)
                SceneManager.MoveGameObjectToScene(go.transform.root.gameObject, Engine.DontDestroyScene);
        }

        private static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = original is Component component ? component.gameObject : original as GameObject;
            if (root == null)
            {
                var asset = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = asset;
                CopySerializedFields(original, asset, map);
                asset.name = original.name + "(Clone)";
                Engine.Send(asset, "Awake");
                Engine.Send(asset, "OnEnable");
                return (T)asset;
            }

            var clone = CloneHierarchy(root, map);
            foreach (var pair in map.ToList())
                if (!(pair.Key is GameObject) && !(pair.Key is Transform))
                    CopySerializedFields(pair.Key, pair.Value, map);
            clone.name = root.name + "(Clone)";
            var scene = parent != null ? parent.gameObject.Scene : Engine.ActiveScene;
            if (parent != null)
            {
                clone.transform.SetParent(parent, false);
            }
            else
            {
                scene?.roots.Add(clone);
                clone.Scene = scene;
            }
            if (position.HasValue)
                clone.transform.position = position.Value;
            if (rotation.HasValue)
                clone.transform.rotation = rotation.Value;
            Engine.Refresh(clone);
            return (T)map[original];
        }

        private static GameObject CloneHierarchy(GameObject original, Dictionary<object, object> map)
        {
            var go = new GameObject(original.name, false) { activeSelf = original.activeSelf };
            map[original] = go;
            var tr = go.transform;
            map[original.transform] = tr;
            tr.localPosition = original.transform.localPosition;
            tr.localRotation = original.transform.localRotation;
            foreach (var c in original.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in original.transform.children)
                CloneHierarchy(child.gameObject, map).transform.SetParent(tr, false);
            return go;
        }

        /// <summary>
        /// Copies what Unity serializes: public fields and [SerializeField] ones, not [NonSerialized]; references
        /// to objects inside the cloned hierarchy are pointed at their clones.
        /// </summary>
        internal static void CopySerializedFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Object) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f))
                        f.SetValue(to, CloneValue(f.GetValue(from), map));
                }
            }
        }

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));

        private static object CloneValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                // Unity does not serialize delegate fields, so its clones do not get them copied.
                // This stub copies them and, when the target is an object inside the cloned
                // hierarchy, binds the method to that clone.
                case Delegate d:
                    return d.Target != null && map.TryGetValue(d.Target, out var target)
                        ? Delegate.CreateDelegate(d.GetType(), target, d.Method)
                        : d;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++)
                        newArray.SetValue(CloneValue(array.GetValue(i), map), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                        newList.Add(CloneValue(item, map));
                    return newList;
            }
            var type = value.GetType();
            if (type.IsValueType || !(type.IsDefined(typeof(SerializableAttribute), false) || value is Events.UnityEventBase))
                return value;
            var copy = Activator.CreateInstance(type, true);
            map[value] = copy;
            if (value is Events.UnityEventBase e)
                ((Events.UnityEventBase)copy).CopyListeners(e, d => (Delegate)CloneValue(d, map));
            else
                CopySerializedFields(value, copy, map);
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Makes and enables the asset, as loading one would.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = type.Name;
            Engine.Send(so, "Awake");
            Engine.Send(so, "OnEnable");
            return so;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                m_Enabled = value;
                Engine.Refresh(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData Scene;

        public bool activeSelf { get; internal set; } = true;

        /// <summary>
        /// A new object goes into the active scene; made while no scene is loaded, it is an asset (a prefab).
        /// </summary>
        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool intoActiveScene)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            if (intoActiveScene)
            {
                Scene = Engine.ActiveScene;
                Scene?.roots.Add(this);
            }
        }

        public Transform transform => (Transform)components[0];

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Unlike Unity, no DisallowMultipleComponent check is made, so a second such component is
        /// simply added.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(require.m_Type) == null)
                    AddComponent(require.m_Type);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Engine.Refresh(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this);
            return found.ToArray();

            void Collect(GameObject go)
            {
                if (!includeInactive && !go.activeInHierarchy)
                    return;
                found.AddRange(go.components.OfType<T>());
                foreach (var child in go.transform.children)
                    Collect(child.gameObject);
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent => parentTransform;

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition;
            set => localPosition = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var pos = position;
            var rot = rotation;
            var go = gameObject;
            var scene = root.gameObject.Scene;
            if (parentTransform != null)
                parentTransform.children.Remove(this);
            else
                scene?.roots.Remove(go);
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
                go.Scene = null;
            }
            else
            {
                go.Scene = scene;
                scene?.roots.Add(go);
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
            Engine.Refresh(go);
        }
    }

    public class RectTransform : Transform
    {
    }
}
