// Stand-in for the game engine: GameObject, the node of the scene graph that holds components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A scene object: a Transform plus components, active or not.</summary>
    public partial class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool asset;
        internal SceneManagement.SceneData scene;

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            objectName = name;
            components.Add(new Transform { gameObject = this });
            register(this, EngineLoop.currentScene);
        }
        /// <summary>An asset (a prefab placeholder): in no scene, never active.</summary>
        internal GameObject(string name, bool asset)
        {
            objectName = name;
            this.asset = asset;
            components.Add(new Transform { gameObject = this });
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeFlag; } }
        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform.parentRef;
                return activeFlag && !asset && !destroyed && (ReferenceEquals(parent, null) || parent.gameObject.activeInHierarchy);
            }
        }

        /// <summary>Activates or deactivates the object; behaviours get Awake/OnEnable or OnDisable as their hierarchy state changes.</summary>
        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            bool was = activeInHierarchy;
            activeFlag = value;
            if (activeInHierarchy != was) changedActivity(this, was);
        }

        /// <summary>The first active object with this name, at any depth.</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in activeHierarchy())
                if (go.name == name) return go;
            return null;
        }

        /// <summary>The first active object with this tag.</summary>
        public static GameObject FindWithTag(string tag)
        {
            foreach (GameObject go in activeHierarchy())
                if (go.tag == tag) return go;
            return null;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) return replaceTransform(componentType);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);
            if (!asset) EngineLoop.components.Add(c);
            if (activeInHierarchy) activate(c);
            return c;
        }

        public T GetComponent<T>() { return GetComponent(typeof(T)) is T t ? t : default; }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in components)
                if (!c.destroyed && c is T t) found.Add(t);
            return found.ToArray();
        }
        /// <summary>The first T on this object or its descendants that are active in the hierarchy (depth first).</summary>
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform.children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>Swaps the object's Transform for a subclass (e.g. RectTransform), keeping pose, parent and children.</summary>
        Component replaceTransform(Type type)
        {
            Transform old = transform;
            if (old.GetType() == type) return old;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.gameObject = this;
            t.localPosition = old.localPosition;
            t.localRotation = old.localRotation;
            t.localScale = old.localScale;
            t.parentRef = old.parentRef;
            t.children = old.children;
            foreach (Transform child in t.children) child.parentRef = t;
            if (!ReferenceEquals(t.parentRef, null)) t.parentRef.children[t.parentRef.children.IndexOf(old)] = t;
            components[0] = t;
            old.destroyed = true;
            if (!asset) EngineLoop.components.Add(t);
            return t;
        }

        /// <summary>Adds a hierarchy to the live object lists and to a scene.</summary>
        internal static void register(GameObject go, SceneManagement.SceneData scene)
        {
            go.scene = scene;
            EngineLoop.objects.Add(go);
            EngineLoop.components.AddRange(go.components);
            foreach (Transform child in go.transform.children) register(child.gameObject, scene);
        }

        /// <summary>Live objects active in the hierarchy, depth first: roots in creation order, children in sibling order.</summary>
        internal static List<GameObject> activeHierarchy()
        {
            var list = new List<GameObject>();
            foreach (GameObject go in EngineLoop.objects.ToArray())
                if (ReferenceEquals(go.transform.parentRef, null) && go.activeInHierarchy) addActive(go, list);
            return list;
        }

        static void addActive(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.children)
                if (child.gameObject.activeFlag) addActive(child.gameObject, list);
        }

        /// <summary>Sends the activation messages after the object's activeInHierarchy changed from `was`.</summary>
        internal static void changedActivity(GameObject go, bool was)
        {
            if (was) deactivateTree(go); else activateTree(go);
        }

        /// <summary>Awake (first time) and OnEnable for the components of an object that became active, and its active children.</summary>
        internal static void activateTree(GameObject go)
        {
            for (int i = 0; i < go.components.Count; i++) activate(go.components[i]);
            for (int i = 0; i < go.transform.children.Count; i++)
                if (go.transform.children[i].gameObject.activeFlag) activateTree(go.transform.children[i].gameObject);
        }

        internal static void activate(Component c)
        {
            if (EngineLoop.building != null || c.destroyed) return;
            if (!c.awoken)
            {
                c.awoken = true;
                EngineLoop.send(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !c.enabledSent && c.gameObject.activeInHierarchy)
            {
                c.enabledSent = true;
                EngineLoop.send(c, "OnEnable");
            }
        }

        internal static void deactivateTree(GameObject go)
        {
            for (int i = 0; i < go.components.Count; i++) deactivate(go.components[i]);
            for (int i = 0; i < go.transform.children.Count; i++)
                if (go.transform.children[i].gameObject.activeFlag) deactivateTree(go.transform.children[i].gameObject);
        }

        internal static void deactivate(Component c)
        {
            if (!c.enabledSent) return;
            c.enabledSent = false;
            EngineLoop.send(c, "OnDisable");
        }

        /// <summary>Destroys a hierarchy now: OnDisable and OnDestroy for its components, then it is detached.</summary>
        internal static void destroyNow(GameObject go)
        {
            if (go.destroyed) return;
            Transform parent = go.transform.parentRef;
            destroyTree(go);
            parent?.children.Remove(go.transform);
        }

        static void destroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) Component.destroyNow(c, false);
            go.destroyed = true;
            foreach (Transform child in go.transform.children.ToArray()) destroyTree(child.gameObject);
        }
    }
}
