// Stand-in for the game engine: Component, Behaviour, MonoBehaviour and the script attributes.
using System;

namespace UnityEngine
{
    /// <summary>Something attached to a GameObject.</summary>
    public class Component : Object
    {
        internal bool awoken, started, enabledSent;

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        /// <summary>Destroys one component now: OnDisable, OnDestroy, then it is marked destroyed (and detached when asked).</summary>
        internal static void destroyNow(Component c, bool detach)
        {
            if (c.destroyed) return;
            GameObject.deactivate(c);
            if (c.awoken) EngineLoop.send(c, "OnDestroy");
            c.destroyed = true;
            if (detach) c.gameObject.components.Remove(c);
        }
    }

    /// <summary>A component that can be enabled or disabled.</summary>
    public class Behaviour : Component
    {
        bool enabledFlag = true;

        /// <summary>Enabling sends OnEnable, disabling OnDisable, while the object is active in the hierarchy.</summary>
        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (!gameObject.activeInHierarchy) return;
                if (value) GameObject.activate(this); else GameObject.deactivate(this);
            }
        }

        public bool isActiveAndEnabled { get { return enabledFlag && gameObject.activeInHierarchy; } }
    }

    /// <summary>Base class of scripts. The loop finds its messages (Awake, OnEnable, OnDisable, Start, Update,
    /// LateUpdate, OnGUI, OnApplicationPause, OnDestroy) by reflection, public or private.</summary>
    public class MonoBehaviour : Behaviour
    {
    }

    /// <summary>Marks a script that also runs in the editor (no effect in the stand-in).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    /// <summary>Marks a private field as serialized (no effect in the stand-in).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
