/*
 * Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour and
 * MonoBehaviour, with the members the game's scripts call. A destroyed Object compares equal to
 * null, as in Unity. Scene bookkeeping, messages and coroutines live in Engine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Compares references only. Unity's Equals, like its == operator, treats a destroyed
        /// object as equal to null; here a destroyed object is Equal only to itself.
        /// </summary>
        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns the bare name, where Unity's ToString also adds the type in brackets after it.
        /// </summary>
        public override string ToString()
        {
            return name;
        }

        public static Object Instantiate(Object original)
        {
            return Engine.Clone(original);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object copy = Engine.Clone(original);
            Transform copyTransform = copy is GameObject ? ((GameObject)copy).transform : ((Component)copy).transform;
            copyTransform.position = position;
            copyTransform.rotation = rotation;
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Engine.Clone(original);
        }

        public static void Destroy(Object obj)
        {
            Engine.Destroy(obj, false);
        }

        public static void DestroyImmediate(Object obj)
        {
            Engine.Destroy(obj, true);
        }

        // There is only one scene, so nothing is ever unloaded.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<GameObject> active = Engine.SceneObjects().Where(go => go.activeInHierarchy).ToList();
            if (typeof(T) == typeof(GameObject))
                return active.Cast<T>().ToArray();
            return active.SelectMany(go => go.components.OfType<T>()).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene = true;
        private bool isActive = true;

        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Transform t = new Transform();
            t.gameObject = this;
            components.Add(t);
            Engine.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
                AddComponent(type);
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return isActive; } }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform.parent;
                return isActive && !destroyed && (parent == null ? inScene : parent.gameObject.activeInHierarchy);
            }
        }

        /// <summary>
        /// Only sets the flag. Unlike Unity, activating or deactivating here runs no Awake,
        /// OnEnable or OnDisable from this call.
        /// </summary>
        public void SetActive(bool value)
        {
            isActive = value;
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(required.type) == null)
                    AddComponent(required.type);
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (inScene)
                Engine.Wake(component);
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c));
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy && inScene)
                return default(T);
            T found = GetComponent<T>();
            if (found != null)
                return found;
            foreach (Transform child in transform.children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }

        // Calls the named message on every MonoBehaviour of this object.
        public void SendMessage(string methodName, object value = null)
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
                Engine.Call(behaviour, methodName, value);
        }

        // Finds an active object by name, or by a "Parent/Child" path of names.
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy)
                    continue;
                Transform t = go.transform;
                int i = path.Length - 1;
                while (i >= 0 && t != null && t.name == path[i])
                {
                    t = t.parent;
                    i--;
                }
                if (i < 0)
                    return go;
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field, so unlike Unity's enabled property, changing it calls no OnEnable or
        /// OnDisable.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            IEnumerator routine = (IEnumerator)Engine.FindMessage(GetType(), methodName).Invoke(this, null);
            return Engine.StartCoroutine(this, routine, methodName);
        }

        // Stops the coroutines of this behaviour that were started by that method name.
        public void StopCoroutine(string methodName)
        {
            Engine.StopCoroutines(this, methodName);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        internal double resumeAt;
        internal Coroutine waitFor;
        internal int startFrame;
        internal bool done;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type requiredComponent)
        {
            type = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }
}
