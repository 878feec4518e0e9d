// Stand-in for the game engine: the base of every engine object (Instantiate, Destroy, null after Destroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Base class of every engine object. A destroyed object compares equal to null.</summary>
    public class Object
    {
        internal bool destroyed;
        internal string objectName = "";

        /// <summary>The object's name; a component shares its GameObject's name.</summary>
        public string name
        {
            get { return this is Component c ? c.gameObject.name : objectName; }
            set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
        }

        static bool alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static implicit operator bool(Object o) { return alive(o); }
        public static bool operator ==(Object a, Object b)
        {
            if (!alive(a) || !alive(b)) return alive(a) == alive(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        /// <summary>Destroys the object (a GameObject with its children and components) at the end of the frame.</summary>
        public static void Destroy(Object obj) { if (!ReferenceEquals(obj, null)) EngineLoop.destroyQueue.Add(obj); }
        public static void DestroyObject(Object obj) { Destroy(obj); }

        /// <summary>
        /// A null original reaches MemberwiseClone in cloneObject and throws a
        /// NullReferenceException, whereas Unity throws an ArgumentException saying the object to
        /// instantiate is null.
        /// </summary>
        public static Object Instantiate(Object original) { return cloneObject(original, null, true); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return cloneObject(original, parent, instantiateInWorldSpace); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return cloneObject(original, null, false, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object { return (T)Instantiate((Object)original, parent, instantiateInWorldSpace); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }

        /// <summary>Components of type T on GameObjects active in the hierarchy, in depth-first hierarchy order.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            // Only components are found, so for any other T, such as Mesh, the result is empty
            // here, whereas Unity also returns loaded objects of that type.
            foreach (GameObject go in GameObject.activeHierarchy())
                foreach (Component c in go.components)
                    if (c is T t) found.Add(t);
            return found.ToArray();
        }

        /// <summary>Clones a GameObject hierarchy (or the hierarchy of a component, returning the copied component),
        /// or shallow-copies any other object.</summary>
        static Object cloneObject(Object original, Transform parent, bool worldStays, Vector3? position = null, Quaternion rotation = default)
        {
            GameObject source = original is Component oc ? oc.gameObject : original as GameObject;
            if (ReferenceEquals(source, null))
            {
                // Fields are copied one by one, so arrays, lists and other referenced objects stay
                // shared with the original, whereas Unity's Instantiate gives the clone its own
                // copy of the serialized data.
                Object copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = copyTree(source, parent, map);
            foreach (Object o in map.Values)
                if (o is Component c) remapFields(c, map);
            root.name = source.name + "(Clone)";
            Transform t = root.transform, s = source.transform;
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation; }
            else if (worldStays)
            {
                t.position = s.position;
                t.rotation = s.rotation;
                if (parent != null) t.localScale = Transform.divide(s.lossyScale, parent.lossyScale);
            }
            GameObject.register(root, parent != null ? parent.gameObject.scene : EngineLoop.currentScene);
            if (root.activeInHierarchy) GameObject.activateTree(root);
            return map[original];
        }

        static GameObject copyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var dst = (GameObject)src.MemberwiseClone();
            dst.components = new List<Component>();
            dst.asset = false;
            map[src] = dst;
            foreach (Component c in src.components)
            {
                // Every field of the component is copied, private and unserialized ones included,
                // whereas Unity copies only serialized fields and leaves the rest at their initial
                // values.
                var k = (Component)c.MemberwiseClone();
                k.gameObject = dst;
                k.awoken = k.started = k.enabledSent = false;
                dst.components.Add(k);
                map[c] = k;
            }
            Transform t = dst.transform;
            t.parentRef = parent;
            t.children = new List<Transform>();
            parent?.children.Add(t);
            foreach (Transform child in src.transform.children) copyTree(child.gameObject, t, map);
            return dst;
        }

        /// <summary>Points fields (and arrays/lists) that reference objects of the cloned hierarchy at their copies.</summary>
        static void remapFields(Component c, Dictionary<Object, Object> map)
        {
            for (Type type = c.GetType(); type != typeof(Transform) && type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only arrays and generic lists whose element type derives from Object are
                    // replaced by copies; others, such as an int[] or a List<float>, stay shared
                    // with the original component, whereas Unity gives the clone its own copy of
                    // serialized collections.
                    object value = f.GetValue(c);
                    if (value is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(c, mapped);
                    else if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
                    {
                        var copy = (Array)array.Clone();
                        remapList(copy, map);
                        f.SetValue(c, copy);
                    }
                    else if (value is IList list && value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
                    {
                        var copy = (IList)Activator.CreateInstance(value.GetType(), list);
                        remapList(copy, map);
                        f.SetValue(c, copy);
                    }
                }
            }
        }

        static void remapList(IList list, Dictionary<Object, Object> map)
        {
            for (int i = 0; i < list.Count; i++)
                if (list[i] is Object o && map.TryGetValue(o, out Object mapped)) list[i] = mapped;
        }
    }
}
