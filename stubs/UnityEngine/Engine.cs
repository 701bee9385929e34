/*
 * Stand-in for the Unity engine's player loop, the part the host program drives: the scene's
 * objects and prefabs, registered assets, messages called by name through reflection, coroutines,
 * trigger physics, the IMGUI pass, key presses and the level the game asks to load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    /// <summary>
    /// Runs one frame on each RunFrame call, in this order: Start for behaviours not yet started,
    /// trigger checks, Update, coroutine steps, LateUpdate, a single OnGUI pass, then queued
    /// destroys, with key presses cleared last. All state is static and shared by the whole
    /// process, so scene objects, assets, pending clicks and key presses stay until the code here
    /// removes them.
    /// </summary>
    public static class Engine
    {
        private static readonly List<GameObject> sceneObjects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly Dictionary<string, List<Object>> resources = new Dictionary<string, List<Object>>();
        private static readonly Dictionary<BoxCollider, List<Collider>> triggerContents = new Dictionary<BoxCollider, List<Collider>>();
        private static readonly Dictionary<string, MethodInfo> messageCache = new Dictionary<string, MethodInfo>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static int frameCount;

        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        // The level the game asked to load last, or null.
        public static string LoadedLevel { get; internal set; }

        internal static double Now { get { return clock.Elapsed.TotalSeconds; } }

        internal static void Register(GameObject go)
        {
            sceneObjects.Add(go);
        }

        public static IEnumerable<GameObject> SceneObjects()
        {
            return sceneObjects.ToList();
        }

        // Takes the object and its children out of the scene; Instantiate copies it back in.
        public static void KeepAsPrefab(GameObject go)
        {
            go.inScene = false;
            sceneObjects.Remove(go);
            foreach (Transform child in go.transform.children)
                KeepAsPrefab(child.gameObject);
        }

        public static void AddResource(string path, Object asset)
        {
            if (!resources.ContainsKey(path))
                resources[path] = new List<Object>();
            resources[path].Add(asset);
        }

        internal static IEnumerable<Object> GetResources(string path)
        {
            List<Object> assets;
            return resources.TryGetValue(path, out assets) ? assets : Enumerable.Empty<Object>();
        }

        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }

        // A click on the IMGUI control with this label, taken by the next OnGUI pass.
        public static void ClickGui(string label)
        {
            GUI.pendingClick = label;
        }

        public static IList<string> GuiButtons { get { return GUI.lastButtons; } }

        public static IList<string> GuiLabels { get { return GUI.lastLabels; } }

        public static void RunFrame()
        {
            frameCount++;
            List<MonoBehaviour> behaviours = ActiveBehaviours();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.started && IsLive(behaviour))
                {
                    behaviour.started = true;
                    SafeCall(behaviour, "Start");
                }
            }

            // Triggers are checked here, between Start and Update, once per frame and with no
            // Rigidbody needed, while Unity runs its physics in the fixed step before Update and
            // needs a Rigidbody on one side.
            StepTriggers();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.started && IsLive(behaviour))
                    SafeCall(behaviour, "Update");
            }

            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (coroutine.startFrame != frameCount)
                    Step(coroutine);
            }
            coroutines.RemoveAll(c => c.done);

            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.started && IsLive(behaviour))
                    SafeCall(behaviour, "LateUpdate");
            }

            // OnGUI runs once per frame here, while Unity calls it several times a frame, once for
            // each GUI event such as layout and repaint.
            GUI.BeginPass();
            foreach (MonoBehaviour behaviour in ActiveBehaviours())
            {
                if (IsLive(behaviour))
                    SafeCall(behaviour, "OnGUI");
            }
            GUI.pendingClick = null;

            foreach (Object obj in destroyQueue.ToList())
                DestroyNow(obj);
            destroyQueue.Clear();
            keysDown.Clear();
        }

        private static List<MonoBehaviour> ActiveBehaviours()
        {
            return sceneObjects.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
        }

        private static bool IsLive(MonoBehaviour behaviour)
        {
            return behaviour.enabled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy;
        }

        #region Messages

        // The most derived method of that name, whatever its access.
        public static MethodInfo FindMessage(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo method;
            if (messageCache.TryGetValue(key, out method))
                return method;
            for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name);
            }
            messageCache[key] = method;
            return method;
        }

        // Calls the message if the behaviour has it; an IEnumerator result runs as a coroutine.
        internal static void Call(MonoBehaviour behaviour, string name, object value)
        {
            MethodInfo method = FindMessage(behaviour.GetType(), name);
            if (method == null)
                return;
            object[] arguments = method.GetParameters().Length == 0 ? null : new[] { value };
            object result;
            try
            {
                result = method.Invoke(behaviour, arguments);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            IEnumerator routine = result as IEnumerator;
            if (routine != null)
                StartCoroutine(behaviour, routine, null);
        }

        // A script's exception is logged and the frame goes on, as in Unity.
        private static void SafeCall(MonoBehaviour behaviour, string name)
        {
            try
            {
                Call(behaviour, name, null);
            }
            catch (Exception e)
            {
                Debug.LogError(behaviour.GetType().Name + "." + name + ": " + e);
            }
        }

        internal static void Wake(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null && !behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake", null);
            }
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine coroutine = new Coroutine { owner = owner, methodName = methodName, startFrame = frameCount };
            coroutine.routines.Push(routine);
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine coroutine in coroutines)
            {
                if (coroutine.owner == owner && coroutine.methodName == methodName)
                    coroutine.done = true;
            }
        }

        private static void Step(Coroutine coroutine)
        {
            if (coroutine.done)
                return;
            if (coroutine.owner.destroyed || !coroutine.owner.gameObject.activeInHierarchy)
            {
                coroutine.done = true;
                return;
            }
            // WaitForSeconds is measured against the wall-clock Stopwatch, not against Unity's
            // scaled game time.
            if (Now < coroutine.resumeAt || (coroutine.waitFor != null && !coroutine.waitFor.done))
                return;
            coroutine.waitFor = null;

            while (coroutine.routines.Count > 0)
            {
                IEnumerator top = coroutine.routines.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError("Coroutine of " + coroutine.owner.GetType().Name + ": " + e);
                    coroutine.done = true;
                    return;
                }
                if (!more)
                {
                    coroutine.routines.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator)
                {
                    coroutine.routines.Push((IEnumerator)current);
                    continue;
                }
                if (current is WaitForSeconds)
                    coroutine.resumeAt = Now + ((WaitForSeconds)current).seconds;
                else if (current is Coroutine)
                    coroutine.waitFor = (Coroutine)current;
                return;
            }
            coroutine.done = true;
        }

        #endregion

        #region Instantiate and Destroy

        // Copies the object tree with its components and fields, remapping references inside the
        // tree to the copies, puts the copy into the scene and wakes it.
        internal static Object Clone(Object original)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                // Every instance field below Component is copied, private ones included, while
                // Unity's Instantiate copies only serialized fields.
                if (pair.Key is Component && !(pair.Key is Transform))
                    CopyFields((Component)pair.Key, (Component)pair.Value, map);
            }
            foreach (Object obj in map.Values.ToList())
            {
                // Awake goes to each copied behaviour even when the copy is inactive, while Unity
                // sends Awake only once the object is active.
                if (obj is Component)
                    Wake((Component)obj);
            }
            return original is GameObject ? copy : map[original];
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.layer = source.layer;
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            Transform t = copy.transform;
            t.SetParentLocal(parent);
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            foreach (Component component in source.components.Skip(1))
            {
                Component componentCopy = (Component)Activator.CreateInstance(component.GetType(), true);
                componentCopy.gameObject = copy;
                copy.components.Add(componentCopy);
                map[component] = componentCopy;
            }
            foreach (Transform child in source.transform.children)
                CopyTree(child.gameObject, t, map);
            return copy;
        }

        private static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
        {
            for (Type type = source.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.DeclaringType == typeof(MonoBehaviour))
                        continue;
                    object value = field.GetValue(source);
                    Object reference = value as Object;
                    Object mapped;
                    if (reference != null && map.TryGetValue(reference, out mapped))
                        value = mapped;
                    field.SetValue(copy, value);
                }
            }
        }

        internal static void Destroy(Object obj, bool immediate)
        {
            if (immediate)
                DestroyNow(obj);
            else
                destroyQueue.Add(obj);
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            GameObject go = obj as GameObject;
            if (go == null)
            {
                Component component = (Component)obj;
                SendDestroy(component);
                component.gameObject.components.Remove(component);
                return;
            }
            foreach (Transform child in go.transform.children.ToList())
                DestroyNow(child.gameObject);
            foreach (Component component in go.components.ToList())
                SendDestroy(component);
            go.transform.SetParentLocal(null);
            go.destroyed = true;
            sceneObjects.Remove(go);
        }

        private static void SendDestroy(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null && behaviour.awoken)
                SafeCall(behaviour, "OnDestroy");
            component.destroyed = true;
        }

        #endregion

        #region Physics

        // Sends OnTriggerEnter and OnTriggerExit to a trigger's object when another enabled
        // collider's world position enters or leaves its world box.
        private static void StepTriggers()
        {
            List<Collider> colliders = sceneObjects.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<Collider>()).Where(c => c.enabled).ToList();
            foreach (BoxCollider trigger in colliders.OfType<BoxCollider>().Where(c => c.isTrigger))
            {
                // Only the other collider's transform position is tested, not its volume, so a
                // large collider whose centre stays outside the box never counts as inside.
                List<Collider> inside = colliders.Where(c => c != trigger && trigger.Contains(c.transform.position)).ToList();
                List<Collider> before;
                if (!triggerContents.TryGetValue(trigger, out before))
                    before = new List<Collider>();
                triggerContents[trigger] = inside;
                // Only the trigger's own object gets the message here, while Unity sends
                // OnTriggerEnter and OnTriggerExit to the objects of both colliders, and
                // OnTriggerStay is never sent.
                foreach (Collider other in inside.Except(before))
                    TrySend(trigger.gameObject, "OnTriggerEnter", other);
                foreach (Collider other in before.Except(inside))
                    TrySend(trigger.gameObject, "OnTriggerExit", other);
            }
        }

        private static void TrySend(GameObject go, string message, object value)
        {
            try
            {
                go.SendMessage(message, value);
            }
            catch (Exception e)
            {
                Debug.LogError(message + ": " + e);
            }
        }

        #endregion
    }
}
