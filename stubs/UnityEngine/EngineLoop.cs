// Stand-in for the game engine: the frame loop the example and tests drive (not part of the engine's API).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Runs the engine's part: scene builders registered by name, frames, pause messages.</summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static readonly List<SceneData> pendingLoads = new List<SceneData>();
        internal static SceneData building, activeScene;
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>The scene new objects go to: the one being built, else the active one.</summary>
        internal static SceneData currentScene { get { return building ?? activeScene; } }

        /// <summary>Registers the builder of a scene: it creates the scene's objects in code.</summary>
        public static void registerScene(string name, Action build) { builders[name] = build; }

        /// <summary>Names of the loaded scenes.</summary>
        public static string[] loadedScenes { get { return scenes.ConvertAll(s => s.name).ToArray(); } }

        /// <summary>Runs one frame: time and input, pending scene loads, Start, pointer events, Update,
        /// LateUpdate, OnGUI, audio, then deferred destruction.</summary>
        public static void frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.beginFrame();
            while (pendingLoads.Count > 0)
            {
                SceneData scene = pendingLoads[0];
                pendingLoads.RemoveAt(0);
                load(scene);
            }
            for (int i = 0; i < components.Count; i++)
            {
                if (components[i] is Behaviour b && !b.started && !b.destroyed && b.isActiveAndEnabled)
                {
                    b.started = true;
                    send(b, "Start");
                }
            }
            EventSystems.EventSystem.dispatchPointerEvents();
            sendToStarted("Update");
            sendToStarted("LateUpdate");
            sendToStarted("OnGUI");
            foreach (Component c in components.ToArray())
                if (c is AudioSource source && !source.destroyed && source.isActiveAndEnabled) source.advance(deltaTime);
            List<Object> queue = destroyQueue;
            destroyQueue = new List<Object>();
            foreach (Object o in queue)
            {
                if (o is GameObject go) GameObject.destroyNow(go);
                else if (o is Component c) Component.destroyNow(c, true);
                else o.destroyed = true;
            }
            removeDestroyed();
        }

        /// <summary>Sends OnApplicationPause(paused) to every active and enabled MonoBehaviour.</summary>
        public static void pause(bool paused)
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour m && !m.destroyed && m.isActiveAndEnabled) send(m, "OnApplicationPause", paused);
        }

        /// <summary>Unloads every scene and object (no messages), clears builders and pending loads, time and input. For tests.</summary>
        public static void reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear();
            components.Clear();
            destroyQueue.Clear();
            scenes.Clear();
            pendingLoads.Clear();
            builders.Clear();
            building = activeScene = null;
            Time.time = 0;
            Time.deltaTime = 0;
            Input.reset();
        }

        static void sendToStarted(string message)
        {
            int count = components.Count;
            for (int i = 0; i < count; i++)
            {
                if (components[i] is MonoBehaviour m && m.started && !m.destroyed && m.isActiveAndEnabled)
                {
                    if (message == "OnGUI") Event.current = new Event { type = EventType.Repaint };
                    send(m, message);
                }
            }
        }

        /// <summary>Loads a scene: a Single load first destroys every loaded scene; the builder runs with Awake
        /// deferred, then Awake and OnEnable go to the new scene's active components in creation order.</summary>
        static void load(SceneData scene)
        {
            if (!builders.TryGetValue(scene.name, out Action build))
            {
                Debug.LogError("Scene '" + scene.name + "' couldn't be loaded: no scene builder registered.");
                return;
            }
            if (scene.mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in objects.ToArray())
                    if (ReferenceEquals(go.transform.parentRef, null)) GameObject.destroyNow(go);
                removeDestroyed();
                scenes.Clear();
                activeScene = null;
            }
            scenes.Add(scene);
            if (activeScene == null) activeScene = scene;
            building = scene;
            try { build(); }
            finally { building = null; }
            foreach (Component c in components.ToArray())
                if (c.gameObject.scene == scene && c.gameObject.activeInHierarchy) GameObject.activate(c);
        }

        static void removeDestroyed()
        {
            objects.RemoveAll(g => g.destroyed);
            components.RemoveAll(c => c.destroyed);
        }

        /// <summary>Calls a MonoBehaviour's message method (public or private, declared on its class or a base) if it has one.</summary>
        internal static void send(Component c, string message, params object[] args)
        {
            if (!(c is MonoBehaviour)) return;
            Type type = c.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == message && m.GetParameters().Length == args.Length) method = m;
                messages[(type, message)] = method;
            }
            method?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }
}
