// Stand-in for Unity's player loop and scene (UnityEngine): the objects alive, messages by name, the frame in Unity's order, Destroy, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        /// <summary>After the Start calls, before Update (tween engines).</summary>
        public static event Action BeforeUpdate;
        /// <summary>After LateUpdate: the render pipeline's part (volumes, custom passes).</summary>
        public static event Action AfterLateUpdate;
        /// <summary>Last thing in the frame, after pending Destroys took effect.</summary>
        public static event Action EndOfFrame;
        /// <summary>A new scene begins: stand-ins clear their static state.</summary>
        public static event Action SceneReset;

        private static readonly List<Object> s_Objects = new();
        private static readonly List<GameObject> s_Roots = new();
        private static readonly List<Object> s_DestroyQueue = new();
        private static bool s_Loading;
        private static int s_Suspended;

        public static IReadOnlyList<GameObject> Roots => s_Roots;

        /// <summary>While true, components added and objects activated wait (no Awake / OnEnable): a scene being loaded. Setting it false wakes the scene.</summary>
        public static bool Loading
        {
            get => s_Loading;
            set { s_Loading = value; if (!value) foreach (var root in s_Roots.ToArray()) Refresh(root); }
        }

        public static bool IsPlaying { get => Application.isPlaying; set => Application.isPlaying = value; }
        public static bool QuitRequested => Application.s_QuitRequested;

        /// <summary>Input.GetKeyDown(key) is true during the next frame.</summary>
        public static void PressKey(KeyCode key) => Input.s_Pressed.Add(key);

        /// <summary>Raises SceneReset, then forgets every object (they compare equal to null) and resets Time, Input and Application.</summary>
        public static void Reset()
        {
            SceneReset?.Invoke();
            // Objects are dropped here without any OnDisable or OnDestroy call, and non-scene
            // objects such as ScriptableObjects are dropped too; Unity's scene change sends those
            // messages to the objects of the old scene.
            foreach (var o in s_Objects) o.m_Destroyed = true;
            s_Objects.Clear();
            s_Roots.Clear();
            s_DestroyQueue.Clear();
            s_Loading = false;
            s_Suspended = 0;
            Time.Reset();
            Input.s_Pressed.Clear();
            Input.s_Down.Clear();
            Application.s_QuitRequested = false;
        }

        /// <summary>One frame: Time, Input, Start, BeforeUpdate, Update, LateUpdate, AfterLateUpdate, pending Destroys, EndOfFrame.</summary>
        public static void Step(float dt)
        {
            if (s_Loading) Loading = false;
            // This stub's frame has no FixedUpdate, no coroutine steps and no rendering; Unity
            // runs FixedUpdate before Update and resumes coroutines between Update and LateUpdate.
            Time.Advance(dt);
            Input.s_Down.Clear();
            Input.s_Down.UnionWith(Input.s_Pressed);
            Input.s_Pressed.Clear();
            foreach (var mb in Behaviours())
                if (!mb.m_Started && mb.isActiveAndEnabled && !mb.m_Destroyed) { mb.m_Started = true; CallMessage(mb, "Start"); }
            BeforeUpdate?.Invoke();
            foreach (var mb in Behaviours())
                if (mb.m_Started && mb.isActiveAndEnabled && !mb.m_Destroyed) CallMessage(mb, "Update");
            foreach (var mb in Behaviours())
                if (mb.m_Started && mb.isActiveAndEnabled && !mb.m_Destroyed) CallMessage(mb, "LateUpdate");
            AfterLateUpdate?.Invoke();
            // Pending Destroys take effect only here, after the render pipeline's AfterLateUpdate
            // part, so that part still sees objects destroyed this frame; Unity completes deferred
            // destruction before rendering.
            var pending = s_DestroyQueue.ToArray();
            s_DestroyQueue.Clear();
            foreach (var obj in pending) if (!obj.m_Destroyed) DestroyNow(obj);
            EndOfFrame?.Invoke();
            Input.s_Down.Clear();
        }

        internal static void Register(Object obj) => s_Objects.Add(obj);
        internal static void AddRoot(GameObject go) { if (!s_Roots.Contains(go)) s_Roots.Add(go); }
        internal static void RemoveRoot(GameObject go) => s_Roots.Remove(go);

        /// <summary>Every GameObject of the scene, parents before children, in hierarchy order.</summary>
        public static IEnumerable<GameObject> AllGameObjects()
        {
            var list = new List<GameObject>();
            foreach (var root in s_Roots) AddSubtree(root, list);
            return list;
        }

        private static void AddSubtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var c in go.transform.m_Children) AddSubtree(c.gameObject, list);
        }

        private static List<MonoBehaviour> Behaviours()
            => AllGameObjects().SelectMany(g => g.m_Components.OfType<MonoBehaviour>()).ToList();

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            if (typeof(Component).IsAssignableFrom(type))
                return AllGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.m_Components)
                    .Where(c => type.IsInstanceOfType(c) && !c.m_Destroyed);
            if (type == typeof(GameObject)) return AllGameObjects().Where(g => g.activeInHierarchy);
            return s_Objects.Where(o => type.IsInstanceOfType(o) && !o.m_Destroyed && o is not Component && o is not GameObject).ToList();
        }

        // ---- components and the lifecycle ----

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == typeof(Transform)) return go.transform;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && go.GetComponent(req.m_Type0) == null) AddComponent(go, req.m_Type0);
            var component = (Component)Activator.CreateInstance(type, true);
            component.m_GameObject = go;
            if (component is Transform replacement && go.m_Components.Count > 0)
            {
                // A Transform subclass (RectTransform) takes the place of the object's Transform, as Unity does.
                var old = go.transform;
                replacement.localPosition = old.localPosition; replacement.localRotation = old.localRotation; replacement.localScale = old.localScale;
                replacement.m_Parent = old.m_Parent;
                var siblings = old.m_Parent?.m_Children;
                if (siblings != null) siblings[siblings.IndexOf(old)] = replacement;
                foreach (var child in old.m_Children) { child.m_Parent = replacement; replacement.m_Children.Add(child); }
                go.m_Components[0] = replacement;
            }
            else go.m_Components.Add(component);
            FillSerializedFields(component);
            Refresh(go);
            return component;
        }

        /// <summary>Brings the lifecycle of a GameObject and its children up to date: Awake / OnEnable for what became active, OnDisable for what stopped being.</summary>
        internal static void Refresh(GameObject go)
        {
            if (s_Loading || s_Suspended > 0 || go.m_Destroyed) return;
            bool active = go.activeInHierarchy;
            foreach (var mb in go.m_Components.OfType<MonoBehaviour>().ToArray())
            {
                if (mb.m_Destroyed) continue;
                if (active && !mb.m_Awoken) { mb.m_Awoken = true; CallMessage(mb, "Awake"); }
                if (mb.m_Destroyed) continue;
                if (active && mb.enabled && !mb.m_OnEnableCalled && go.activeInHierarchy) { mb.m_OnEnableCalled = true; CallMessage(mb, "OnEnable"); }
                else if ((!go.activeInHierarchy || !mb.enabled) && mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; CallMessage(mb, "OnDisable"); }
            }
            foreach (var child in go.transform.m_Children.ToArray()) Refresh(child.gameObject);
        }

        internal static void QueueDestroy(Object obj) => s_DestroyQueue.Add(obj);

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    var all = new List<GameObject>();
                    AddSubtree(go, all);
                    foreach (var g in all)
                        foreach (var mb in g.m_Components.OfType<MonoBehaviour>())
                            if (mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; CallMessage(mb, "OnDisable"); }
                    foreach (var g in all)
                        foreach (var mb in g.m_Components.OfType<MonoBehaviour>())
                            if (mb.m_Awoken) CallMessage(mb, "OnDestroy");
                    foreach (var g in all) { g.m_Destroyed = true; foreach (var c in g.m_Components) c.m_Destroyed = true; }
                    if (go.transform.m_Parent == null) s_Roots.Remove(go); else go.transform.m_Parent.m_Children.Remove(go.transform);
                    break;
                case Transform:
                    Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
                    break;
                case Component c:
                    if (c is MonoBehaviour m)
                    {
                        if (m.m_OnEnableCalled) { m.m_OnEnableCalled = false; CallMessage(m, "OnDisable"); }
                        if (m.m_Awoken) CallMessage(m, "OnDestroy");
                    }
                    c.gameObject?.m_Components.Remove(c);
                    c.m_Destroyed = true;
                    break;
                case ScriptableObject so:
                    CallMessage(so, "OnDisable");
                    CallMessage(so, "OnDestroy");
                    so.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        // ---- messages by name ----

        private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new();

        /// <summary>Calls the parameterless method of that name (any visibility, in any base class) on target, as Unity calls its messages; an exception is logged, as Unity does. False when there is no such method.</summary>
        public static bool CallMessage(object target, string methodName)
        {
            var key = (target.GetType(), methodName);
            if (!s_Methods.TryGetValue(key, out var method))
            {
                for (var t = target.GetType(); t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                s_Methods[key] = method;
            }
            if (method == null) return false;
            try { method.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogError($"{e.InnerException?.GetType().Name}: {e.InnerException?.Message} (in {target.GetType().Name}.{methodName})"); }
            return true;
        }

        // ---- what Unity's serializer sees ----

        /// <summary>The fields Unity serializes on this type: public or [SerializeField] / [SerializeReference], base classes first.</summary>
        public static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(IsSerialized).Distinct();
        }

        public static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsLiteral) return false;
            if (f.IsDefined(typeof(SerializeReference))) return !f.FieldType.IsValueType;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) return false;
            var t = f.FieldType;
            if (t.IsArray) t = t.GetElementType();
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
            return IsSerializableType(t);
        }

        private static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return false;
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return true;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericTypeDefinition;
        }

        /// <summary>Fills null serialized fields as Unity's serializer does: a [Serializable] class gets a new instance, a list or array an empty one, a string ""; UnityEngine.Object and [SerializeReference] fields stay null.</summary>
        public static void FillSerializedFields(object obj) => Fill(obj, 0);

        private static void Fill(object obj, int depth)
        {
            // This stub stops filling below eight levels of nesting; Unity's serializer goes down
            // to a depth of ten.
            if (depth > 7) return;
            foreach (var f in SerializedFields(obj.GetType()))
            {
                var t = f.FieldType;
                if (f.IsDefined(typeof(SerializeReference)) || typeof(Object).IsAssignableFrom(t) || t.IsValueType) continue;
                var value = f.GetValue(obj);
                if (value == null)
                {
                    if (t == typeof(string)) value = "";
                    else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null)
                        value = Activator.CreateInstance(t, true);
                    else continue;
                    f.SetValue(obj, value);
                }
                if (!t.IsArray && t != typeof(string) && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    && t.Assembly != typeof(Object).Assembly)
                    Fill(value, depth + 1);
            }
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Vector3 position, Quaternion rotation)
        {
            // Only a GameObject or a Component can be cloned here; any other Object throws
            // InvalidCastException, while Unity's Instantiate also copies assets such as
            // ScriptableObjects and materials.
            var srcGo = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            s_Suspended++;
            GameObject clone;
            try
            {
                clone = CloneHierarchy(srcGo, null, map);
                clone.name = srcGo.name + "(Clone)";
                foreach (var (src, dst) in map.ToArray())
                    if (src is Component c && c is not Transform) CopySerialized(c, dst, map);
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            finally { s_Suspended--; }
            Refresh(clone);
            return map[original];
        }

        private static GameObject CloneHierarchy(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag };
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            if (parent != null) { RemoveRoot(go); go.transform.m_Parent = parent; parent.m_Children.Add(go.transform); }
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.m_Components.Skip(1))
            {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_GameObject = go;
                if (c is Behaviour b) ((Behaviour)nc).enabled = b.enabled;
                go.m_Components.Add(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.m_Children) CloneHierarchy(child.gameObject, go.transform, map);
            return go;
        }

        private static void CopySerialized(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(src.GetType()))
                f.SetValue(dst, CloneValue(f.GetValue(src), map));
        }

        private static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string: return value;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CloneValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(CloneValue(item, map));
                    return copy;
            }
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || !t.IsDefined(typeof(SerializableAttribute), false)) return value;
            if (t.Assembly == typeof(Object).Assembly) return t.IsValueType ? value : CloneStandIn(value);
            // Each field gets its own copy, so two [SerializeReference] fields that share one
            // object end up with separate copies; Unity keeps such references shared in the clone.
            var clone = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null
                ? System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t)
                : Activator.CreateInstance(t, true);
            CopySerialized(value, clone, map);
            return clone;
        }

        private static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>A stand-in's data copied field by field, its arrays and lists copied (not shared).</summary>
        internal static object CloneStandIn(object value)
        {
            var copy = s_MemberwiseClone.Invoke(value, null);
            for (var t = value.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.GetValue(value) is Array a) f.SetValue(copy, a.Clone());
                    else if (f.GetValue(value) is IList l && f.FieldType.IsGenericType && l.GetType().GetGenericTypeDefinition() == typeof(List<>))
                        f.SetValue(copy, Activator.CreateInstance(l.GetType(), l));
            return copy;
        }
    }
}
