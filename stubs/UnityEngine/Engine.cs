// Stand-in for Unity's player loop, not a Unity API: the host registers the build scenes and steps frames here.
// Messages (Awake, OnEnable, Start, Update, OnDisable, OnDestroy, ...) are found by name, private ones too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        private class BuildScene
        {
            public int index;
            public string name;
            public Action build;
        }

        private class State
        {
            public bool awoken, on, started;
        }

        private static readonly List<BuildScene> buildScenes = new List<BuildScene>();
        internal static readonly List<SceneData> loadedScenes = new List<SceneData>();
        private static readonly Dictionary<Component, State> states = new Dictionary<Component, State>(ReferenceEqualityComparer.Instance);
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static SceneData dontDestroyScene;
        private static BuildScene pendingLoad;
        private static int frame;

        internal static SceneData ActiveScene;

        internal static SceneData DontDestroyScene => dontDestroyScene ??= new SceneData("DontDestroyOnLoad") { loaded = true };

        /// <summary>
        /// Set by Application.Quit: the host ends its loop.
        /// </summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>
        /// True while a scene load is pending or a coroutine waits on an operation that is not done.
        /// </summary>
        public static bool Busy =>
            pendingLoad != null || coroutines.Any(c => c.waitingOn is AsyncOperation op && !op.isDone);

        internal static int BuildSceneCount => buildScenes.Count;

        /// <summary>
        /// The path is made from the registered name under one fixed folder. Unity returns the path
        /// stored for the scene in the build settings.
        /// </summary>
        internal static string BuildScenePath(int index) => $"Assets/Scenes/{buildScenes.First(s => s.index == index).name}.unity";

        public static void RegisterScene(int index, string name, Action build)
        {
            buildScenes.RemoveAll(s => s.index == index);
            buildScenes.Add(new BuildScene { index = index, name = name, build = build });
        }

        /// <summary>
        /// A scene that is not registered throws ArgumentException here. Unity's LoadScene logs an
        /// error for it instead.
        /// </summary>
        internal static void RequestLoad(int index) =>
            pendingLoad = buildScenes.FirstOrDefault(s => s.index == index) ?? throw new ArgumentException($"Scene {index} is not in the build settings");

        internal static void RequestLoad(string name) =>
            pendingLoad = buildScenes.FirstOrDefault(s => s.name == name) ?? throw new ArgumentException($"Scene '{name}' is not in the build settings");

        /// <summary>
        /// Runs one frame: Start for new behaviours, Update, coroutines, then a pending scene load.
        /// </summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            frame++;
            var live = LiveBehaviours().ToList();
            foreach (var b in live)
            {
                var state = StateOf(b);
                if (!state.started && state.on)
                {
                    state.started = true;
                    if (Send(b, "Start") is IEnumerator routine)
                        StartCoroutine((MonoBehaviour)b, routine);
                }
            }
            foreach (var b in live)
                if (StateOf(b).on && StateOf(b).started)
                    Send(b, "Update");
            foreach (var c in coroutines.ToList())
                if (!c.done && c.frame != frame && c.owner && c.owner.gameObject.activeInHierarchy)
                    Advance(c);
            coroutines.RemoveAll(c => c.done || !c.owner);
            if (pendingLoad != null)
            {
                var scene = pendingLoad;
                pendingLoad = null;
                Load(scene);
            }
        }

        /// <summary>
        /// Sends a message, such as OnApplicationFocus, to every active behaviour.
        /// </summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (var b in LiveBehaviours().ToList())
                if (StateOf(b).on)
                    Send(b, message, args);
        }

        /// <summary>
        /// Makes an asset: its fields are filled before it is enabled.
        /// </summary>
        public static T CreateAsset<T>(Action<T> fill = null) where T : ScriptableObject
        {
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = typeof(T).Name;
            // The fill runs before Awake and OnEnable. Unity's ScriptableObject.CreateInstance
            // calls both before the caller can set any field.
            fill?.Invoke(asset);
            Send(asset, "Awake");
            Send(asset, "OnEnable");
            return asset;
        }

        /// <summary>
        /// Unloads every scene, ends the coroutines and clears the clock, for a fresh start in tests.
        /// </summary>
        public static void Reset()
        {
            pendingLoad = null;
            foreach (var scene in loadedScenes.ToList())
                Unload(scene);
            if (dontDestroyScene != null)
                Unload(dontDestroyScene);
            dontDestroyScene = null;
            coroutines.Clear();
            Time.time = 0;
            QuitRequested = false;
        }

        private static IEnumerable<Behaviour> LiveBehaviours() =>
            loadedScenes.Append(dontDestroyScene).Where(s => s != null && s.loaded && !s.building)
                .SelectMany(s => s.roots.ToList())
                .SelectMany(go => go.GetComponentsInChildren<Behaviour>());

        private static State StateOf(Component c)
        {
            if (!states.TryGetValue(c, out var state))
                states[c] = state = new State();
            return state;
        }

        private static bool IsLive(GameObject go)
        {
            var scene = go.transform.root.gameObject.Scene;
            return !go.destroyed && scene != null && scene.loaded && !scene.building && go.activeInHierarchy;
        }

        /// <summary>
        /// Brings each component of the hierarchy to its state: Awake and OnEnable when it becomes active, OnDisable
        /// when it stops being so.
        /// </summary>
        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.components.ToList())
                Refresh(c);
            foreach (var child in go.transform.children.ToList())
                Refresh(child.gameObject);
        }

        internal static void Refresh(Component c)
        {
            if (c is Transform || c.destroyed)
                return;
            var state = StateOf(c);
            if (IsLive(c.gameObject))
            {
                if (!state.awoken)
                {
                    state.awoken = true;
                    Send(c, "Awake");
                }
                if (!state.on && (!(c is Behaviour b) || b.enabled))
                {
                    state.on = true;
                    Send(c, "OnEnable");
                }
                else if (state.on && c is Behaviour b2 && !b2.enabled)
                {
                    Disable(c);
                }
            }
            else
            {
                Disable(c);
            }
        }

        internal static void Disable(Component c)
        {
            var state = StateOf(c);
            if (state.on)
            {
                state.on = false;
                Send(c, "OnDisable");
            }
        }

        internal static void Destroy(GameObject go)
        {
            foreach (var child in go.transform.children.ToList())
                Destroy(child.gameObject);
            foreach (var c in go.components.ToList())
                Destroy(c);
            go.destroyed = true;
        }

        internal static void Destroy(Component c)
        {
            Disable(c);
            if (StateOf(c).awoken)
                Send(c, "OnDestroy");
            c.destroyed = true;
            states.Remove(c);
        }

        private static void Load(BuildScene buildScene)
        {
            foreach (var scene in loadedScenes.ToList())
                Unload(scene);
            var data = new SceneData(buildScene.name) { loaded = true, building = true };
            loadedScenes.Add(data);
            ActiveScene = data;
            buildScene.build();
            data.building = false;
            foreach (var root in data.roots.ToList())
                Refresh(root);
        }

        internal static void Unload(SceneData scene)
        {
            if (!scene.loaded)
                return;
            foreach (var root in scene.roots.ToList())
                Destroy(root);
            scene.roots.Clear();
            scene.loaded = false;
            loadedScenes.Remove(scene);
            if (ActiveScene == scene)
                ActiveScene = loadedScenes.FirstOrDefault();
        }

        /// <summary>
        /// Calls the named method if the object's type has one; returns what it returned.
        /// </summary>
        internal static object Send(Object target, string message, params object[] args)
        {
            var key = (target.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var t = target.GetType(); t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messages[key] = method;
            }
            if (method == null)
                return null;
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException, target);
                return null;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, frame = frame };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        /// <summary>
        /// Runs a coroutine to its next yield: null waits a frame, an AsyncOperation or a Coroutine until done, an
        /// IEnumerator runs nested.
        /// </summary>
        private static void Advance(Coroutine c)
        {
            while (true)
            {
                if (c.waitingOn is AsyncOperation op && !op.isDone || c.waitingOn is Coroutine other && !other.done)
                    return;
                c.waitingOn = null;
                var top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.owner);
                    c.done = true;
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.done = true;
                        return;
                    }
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    case AsyncOperation _:
                    case Coroutine _:
                        c.waitingOn = top.Current;
                        return;
                    default:
                        return;
                }
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal bool done;
        internal int frame;
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone => true;
    }
}
