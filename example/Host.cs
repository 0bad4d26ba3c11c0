/*
 * Runs a list of command-line items against the engine loop, reading them left to right and
 * keeping a current GameObject and a current component that later items act on. Creating,
 * selecting, adding, setting and calling items go through reflection. Parse turns text into typed
 * values. It can look up scene objects by path, build instances through MakeNew and resolve names
 * through FindType's cached type list. Debug output goes into one buffer for the run, followed by
 * a print of the scene and any in-game drawing. A failing item is reported as an ArgumentException
 * that starts with the item's text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// The engine's part: reads the items left to right as a scene load and an inspector would, runs the player
    /// loop, and returns what it printed (Debug output as it happened, then the scene).
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// DeclaredOnly makes each type in Hierarchy give only its own members, so lookups go from
        /// the most derived type upward and the first match wins.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Invariant culture makes "0.5" and "1,2,3" read the same whatever the machine's locale.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Filled on the first FindType call and kept for the life of the process, across Run
        /// calls.
        /// </summary>
        private static Type[] s_Types;

        public static string Run(params string[] items)
        {
            var output = new StringBuilder();
            var previous = Debug.Output;
            // Every Debug line lands in the same buffer as the quit notes and call results, in the
            // order they happened; the finally restores the previous sink even when an item
            // throws.
            Debug.Output = line => output.AppendLine(line);
            try
            {
                // EngineLoop is static, so each run resets it before play starts and Run can be
                // called more than once.
                EngineLoop.Reset();
                EngineLoop.IsPlaying = true;
                // Sixty frames per second (about 0.01667 s) until a "--dt" item changes it.
                float dt = 1f / 60f;
                GameObject current = null;
                object component = null;
                // Once a quit is requested, the remaining items are skipped.
                for (int i = 0; i < items.Length && !EngineLoop.QuitRequested; i++)
                {
                    var item = items[i];
                    try
                    {
                        // The value is the next item; ++i consumes it so it is not read as an item
                        // itself.
                        if (item == "--dt") dt = float.Parse(items[++i], Inv);
                        else if (item.StartsWith('+'))
                        {
                            // Loading is set here and stays set through member sets and added
                            // components. It is cleared only by a key press, a call or the end of
                            // the items.
                            EngineLoop.Loading = true;
                            current = MakeObject(item.Substring(1));
                            // Selecting the Transform first lets "+Ball" followed by
                            // "position=0,2,0" move the new object at once.
                            component = current.transform;
                        }
                        else if (item.StartsWith('@'))
                        {
                            int frames = int.Parse(item.Substring(1), Inv);
                            // Stepping stops at the frame in which a quit was requested, so "@100"
                            // can end early.
                            for (int f = 0; f < frames && !EngineLoop.QuitRequested; f++) EngineLoop.Step(dt);
                            if (EngineLoop.QuitRequested) output.AppendLine($"Application.Quit: the run ends after frame {Time.frameCount}");
                        }
                        else if (item.StartsWith('^'))
                        {
                            EngineLoop.Loading = false;
                            // Key names are case-sensitive here, e.g. "^Space".
                            EngineLoop.PressKey(Enum.Parse<KeyCode>(item.Substring(1)));
                        }
                        else if (item.StartsWith(':'))
                        {
                            EngineLoop.Loading = false;
                            Call(component ?? throw new ArgumentException("no current component"), item.Substring(1), output);
                        }
                        else if (item.StartsWith('.'))
                        {
                            var type = FindType(item.Substring(1));
                            // Selects a component the object already has, without adding one; a
                            // missing one is an error.
                            component = (current ?? throw new ArgumentException("no current GameObject")).GetComponent(type)
                                        ?? throw new ArgumentException($"{current.name} has no {type.Name}");
                        }
                        else if (item.Contains('='))
                        {
                            // Only the first '=' splits, so a value may contain '='. "offset.x=2"
                            // gives the path ["offset","x"] and the text "2".
                            int eq = item.IndexOf('=');
                            SetPath(component ?? throw new ArgumentException("no current component"), item.Substring(0, eq).Split('.'), 0, item.Substring(eq + 1));
                            // Mirrors an inspector edit: the component's OnValidate runs after
                            // each set.
                            EngineLoop.CallMessage(component, "OnValidate");
                        }
                        else
                            component = (current ?? throw new ArgumentException("no current GameObject")).AddComponent(FindType(item));
                    }
                    catch (Exception e) when (e is not ArgumentException || !e.Message.StartsWith("item "))
                    {
                        // The filter lets an exception already starting with "item " pass, so an
                        // error is never prefixed twice. A TargetInvocationException reports its
                        // inner message.
                        throw new ArgumentException($"item '{item}': {(e is TargetInvocationException t ? t.InnerException : e).Message}", e);
                    }
                }
                EngineLoop.Loading = false;
                PrintScene(output);
                string drawn = Drawing.Draw.ingame.ToString();
                // The drawing summary is added only when something was drawn.
                if (!drawn.EndsWith(": nothing")) output.AppendLine(drawn);
                return output.ToString();
            }
            finally { Debug.Output = previous; }
        }

        // ---- items ----

        private static GameObject MakeObject(string spec)
        {
            // For "World/Arm/Hand=Sphere", primitive is "Sphere", name is "Hand" and the parent
            // path is "World/Arm"; the parent must already exist.
            string primitive = null;
            if (spec.Contains('=')) { primitive = spec.Substring(spec.IndexOf('=') + 1); spec = spec.Substring(0, spec.IndexOf('=')); }
            int slash = spec.LastIndexOf('/');
            string name = spec.Substring(slash + 1);
            GameObject go;
            if (primitive != null)
            {
                go = GameObject.CreatePrimitive(Enum.Parse<PrimitiveType>(primitive));
                go.name = name;
            }
            else go = new GameObject(name);
            // Passing false keeps the new object's local position, rotation and scale unchanged
            // under its parent.
            if (slash >= 0) go.transform.SetParent((FindObject(spec.Substring(0, slash)) ?? throw new ArgumentException($"no GameObject '{spec.Substring(0, slash)}'")).transform, false);
            return go;
        }

        /// <summary>
        /// An exact path match is tried first, then the first object with that name. So "#Hand"
        /// still finds "World/Arm/Hand".
        /// </summary>
        private static GameObject FindObject(string path)
            => EngineLoop.AllGameObjects().FirstOrDefault(g => PathOf(g) == path) ?? EngineLoop.AllGameObjects().FirstOrDefault(g => g.name == path);

        /// <summary>
        /// Builds "Root/Child/Grandchild" by walking parents up to the root.
        /// </summary>
        private static string PathOf(GameObject go) => go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;

        private static void Call(object target, string spec, StringBuilder output)
        {
            string name = spec, args = null;
            // "Fire=3;up" calls Fire with two arguments, "3" and "up", each parsed to its
            // parameter's type.
            if (spec.Contains('=')) { name = spec.Substring(0, spec.IndexOf('=')); args = spec.Substring(spec.IndexOf('=') + 1); }
            var texts = args == null ? Array.Empty<string>() : args.Split(';');
            // A method is chosen by name and parameter count only, searching the most derived type
            // first.
            var method = Hierarchy(target.GetType()).SelectMany(t => t.GetMethods(Members))
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == texts.Length)
                ?? throw new ArgumentException($"{target.GetType().Name} has no method {name} with {texts.Length} argument(s)");
            var values = method.GetParameters().Select((p, k) => Parse(texts[k], p.ParameterType)).ToArray();
            try
            {
                // Exceptions thrown inside the method are logged as errors and the run goes on;
                // argument parse failures still end it.
                var result = method.Invoke(target, values);
                // Only non-void results are printed, e.g. "Spawner.Count returned 3".
                if (method.ReturnType != typeof(void)) output.AppendLine($"{target.GetType().Name}.{name} returned {Format(result, 0)}");
            }
            catch (TargetInvocationException e) { Debug.LogError($"{e.InnerException.GetType().Name}: {e.InnerException.Message} (in {target.GetType().Name}.{name})"); }
        }

        private static IEnumerable<Type> Hierarchy(Type type)
        {
            // Yields the type itself, then each base type up to System.Object.
            for (var t = type; t != null; t = t.BaseType) yield return t;
        }

        // ---- members by dotted path ----

        private static object SetPath(object target, string[] path, int index, string text)
        {
            if (index == path.Length - 1)
            {
                SetMember(target, path[index], Parse(text, MemberType(target, path[index])));
                return target;
            }
            var existing = GetMember(target, path[index]);
            var child = existing;
            // A null step on the way, such as an unset class field or a list index at the end,
            // gets a fresh value so the path can continue.
            if (child == null)
            {
                var type = MemberType(target, path[index]);
                child = type.IsValueType ? Activator.CreateInstance(type) : MakeNew(type);
            }
            child = SetPath(child, path, index + 1, text);
            // Reference values that already existed were edited in place and need no write-back.
            if (child.GetType().IsValueType || existing == null) SetMember(target, path[index], child);
            return target;
        }

        /// <summary>
        /// At each level a field is preferred over a property of the same name.
        /// </summary>
        private static MemberInfo Member(object target, string name)
            => Hierarchy(target.GetType()).Select(t => (MemberInfo)t.GetField(name, Members) ?? t.GetProperty(name, Members)).FirstOrDefault(m => m != null)
               ?? throw new ArgumentException($"{target.GetType().Name} has no member '{name}'");

        private static Type MemberType(object target, string name)
        {
            // A numeric segment on a list means an element: the array's element type, or the first
            // generic argument, e.g. float for List<float>.
            if (target is IList list && int.TryParse(name, out _))
                return list.GetType().IsArray ? list.GetType().GetElementType() : list.GetType().GetGenericArguments()[0];
            var m = Member(target, name);
            return m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
        }

        private static object GetMember(object target, string name)
        {
            // An index at or past the end reads as null, so SetPath makes a new element for it.
            if (target is IList list && int.TryParse(name, out int i)) return i < list.Count ? list[i] : null;
            var m = Member(target, name);
            return m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);
        }

        private static void SetMember(object target, string name, object value)
        {
            // An index equal to Count appends on growable lists, so "items.3=..." on a 3-item List
            // adds a fourth. Arrays cannot grow this way.
            if (target is IList list && int.TryParse(name, out int i)) { if (i == list.Count && !list.IsFixedSize) list.Add(value); else list[i] = value; return; }
            var m = Member(target, name);
            if (m is FieldInfo f) f.SetValue(target, value); else ((PropertyInfo)m).SetValue(target, value);
        }

        // ---- values ----

        private static object Parse(string text, Type type)
        {
            // The order of checks matters: "null", '#' references, "new" and "new:Type" come
            // before any type-based reading. So a string member cannot be set to the text "null".
            if (text == "null") return null;
            // List types skip this so "#A;#B" is split first, and each element resolves its own
            // reference.
            if (text.StartsWith('#') && !typeof(IList).IsAssignableFrom(type))
            {
                var go = FindObject(text.Substring(1)) ?? throw new ArgumentException($"no GameObject '{text.Substring(1)}'");
                // A GameObject parameter, or a base of it such as Object, gets the object itself.
                // Any other type gets that component from it.
                if (type.IsAssignableFrom(typeof(GameObject))) return go;
                return go.GetComponent(type) ?? throw new ArgumentException($"{go.name} has no {type.Name}");
            }
            if (text == "new") return MakeNew(type);
            // A ';' sends "new:A;new:B" on to list parsing. A named type that does not fit the
            // target falls through to the type-based reads.
            if (text.StartsWith("new:") && !text.Contains(';') && FindType(text.Substring(4)) is var made && type.IsAssignableFrom(made)) return MakeNew(made);
            if (type == typeof(string)) return text;
            if (type == typeof(AnimationCurve))
                return new AnimationCurve(text.Split(';').Select(k => Floats(k)).Select(v => new Keyframe(v[0], v[1])).ToArray());
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                // Empty text gives an empty list; ';' separates elements. For example,
                // "1,0,0;0,1,0" as Vector3[] gives two vectors.
                var values = text.Length == 0 ? new object[0] : text.Split(';').Select(t => Parse(t, element)).ToArray();
                var list = type.IsArray ? (IList)Array.CreateInstance(element, values.Length) : (IList)Activator.CreateInstance(type);
                for (int k = 0; k < values.Length; k++) if (type.IsArray) list[k] = values[k]; else list.Add(values[k]);
                return list;
            }
            // Nullable types read as their underlying type, so int? takes "5".
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            // Flags may be joined with '|', so "A|B" reads as "A,B", ignoring case.
            if (underlying.IsEnum) return Enum.Parse(underlying, text.Replace('|', ','), true);
            if (underlying == typeof(bool)) return bool.Parse(text);
            if (underlying.IsPrimitive || underlying == typeof(decimal)) return Convert.ChangeType(text, underlying, Inv);
            var v = Floats(text);
            // Missing components read as 0, so "1,2" as a Vector3 is (1,2,0).
            float At(int k) => k < v.Length ? v[k] : 0f;
            if (underlying == typeof(Vector2)) return new Vector2(At(0), At(1));
            if (underlying == typeof(Vector3)) return new Vector3(At(0), At(1), At(2));
            if (underlying == typeof(Vector4)) return new Vector4(At(0), At(1), At(2), At(3));
            // Integer vectors truncate, so "1.9,2" gives (1,2).
            if (underlying == typeof(Vector2Int)) return new Vector2Int((int)At(0), (int)At(1));
            if (underlying == typeof(Vector3Int)) return new Vector3Int((int)At(0), (int)At(1), (int)At(2));
            // Alpha defaults to 1, so "1,0,0" is opaque red.
            if (underlying == typeof(Color)) return new Color(At(0), At(1), At(2), v.Length > 3 ? v[3] : 1f);
            // Three numbers are Euler angles in degrees.
            if (underlying == typeof(Quaternion)) return Quaternion.Euler(At(0), At(1), At(2));
            throw new ArgumentException($"cannot read '{text}' as {type.Name}");
        }

        private static float[] Floats(string text) => text.Split(',').Select(s => float.Parse(s, Inv)).ToArray();

        /// <summary>A fresh instance, as the inspector's "new" / asset creation gives: ScriptableObject.CreateInstance, a stand-in asset, a [Serializable] class with its fields filled (made without a constructor where it has no parameterless one, as Unity's serializer does).</summary>
        private static object MakeNew(Type type, int depth = 0)
        {
            if (type.IsAbstract || type.IsInterface) throw new ArgumentException($"{type.Name} is abstract: use new:Type");
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return ScriptableObject.CreateInstance(type);
            // A parameterless constructor counts even when it is not public.
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            object made;
            if (ctor != null || type.IsValueType) made = Activator.CreateInstance(type, true);
            else if (type.Assembly != typeof(Object).Assembly && type.IsDefined(typeof(SerializableAttribute), false))
                made = RuntimeHelpers.GetUninitializedObject(type);
            else
            {
                // Otherwise the public constructor with the fewest parameters is used. An int
                // argument gets 1 and a string gets the type's name. Reference arguments are built
                // recursively up to depth 3, value types get their default, and deeper references
                // get null.
                var c = type.GetConstructors().OrderBy(k => k.GetParameters().Length).First();
                made = c.Invoke(c.GetParameters().Select(p => p.ParameterType == typeof(int) ? 1
                    : p.ParameterType == typeof(string) ? type.Name
                    : !p.ParameterType.IsValueType && depth < 3 ? MakeNew(p.ParameterType, depth + 1)
                    : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
            }
            // Engine objects are returned as made; other instances get their serialized fields
            // filled.
            if (made is not Object) EngineLoop.FillSerializedFields(made);
            return made;
        }

        private static Type FindType(string name)
        {
            // Built once from the project assembly and the engine assembly, and types that fail to
            // load are skipped.
            s_Types ??= new[] { Assembly.Load("Assembly-CSharp"), typeof(Object).Assembly }.SelectMany(a =>
            {
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            }).ToArray();
            // A full name is matched first, then a short name; exactly one match is needed,
            // otherwise the error lists the candidates.
            var found = s_Types.Where(t => t.FullName == name).ToArray();
            if (found.Length == 0) found = s_Types.Where(t => t.Name == name).ToArray();
            if (found.Length == 1) return found[0];
            throw new ArgumentException(found.Length == 0 ? $"no type '{name}'"
                : $"'{name}' is ambiguous: {string.Join(", ", found.Select(t => t.FullName))}");
        }

        // ---- the scene print ----

        private static void PrintScene(StringBuilder output)
        {
            // Time values are printed with at most three decimals, in the invariant format.
            output.AppendLine(FormattableString.Invariant($"--- scene at frame {Time.frameCount}, time {Time.time:0.###} s, timeScale {Time.timeScale:0.###} ---"));
            foreach (var go in EngineLoop.AllGameObjects())
            {
                var t = go.transform;
                // World position, rotation and scale are printed for every object, and local
                // position only for children.
                output.AppendLine($"{PathOf(go)} [{(go.activeSelf ? "active" : "inactive")}] position={Clean(t.position)} rotation={Clean(t.rotation.eulerAngles)} scale={Clean(t.localScale)}"
                                  + (t.parent != null ? $" localPosition={Clean(t.localPosition)}" : ""));
                // The Transform is left out, since its values are already on the object's line.
                foreach (var c in go.GetComponents<Component>().Where(c => c is not Transform))
                {
                    var type = c.GetType();
                    var state = c is Behaviour { enabled: false } ? " (disabled)" : "";
                    // Engine components print their own ToString when they override Object's,
                    // otherwise nothing. Project components print their serialized fields instead.
                    string body = type.Assembly == typeof(Object).Assembly
                        ? (type.GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(Object) ? c.ToString() : "")
                        : string.Join(" ", EngineLoop.SerializedFields(type).Select(f => $"{f.Name}={Format(f.GetValue(c), 0)}"));
                    // Drops a type name the ToString already repeats, so it is not printed twice.
                    if (body.StartsWith(type.Name + " ")) body = body.Substring(type.Name.Length + 1);
                    // With an empty body the trailing ": " is trimmed, leaving e.g. "
                    // BoxCollider".
                    output.AppendLine($"  {type.Name}{state}: {body}".TrimEnd(' ', ':'));
                }
            }
        }

        /// <summary>Rounding noise (and -0) off, so a rotation of 90 degrees prints as 90.00 and not -0.00 / 89.99.</summary>
        private static Vector3 Clean(Vector3 v) => new Vector3(Round(v.x), Round(v.y), Round(v.z));
        /// <summary>
        /// Adding 0f turns a negative zero into positive zero, so -0.0001 prints as 0.
        /// </summary>
        private static float Round(float f) => (float)Math.Round(f, 3) + 0f;

        /// <summary>
        /// Depth limits nesting: [Serializable] classes list their fields only at depth 0 and show
        /// just their type name when nested.
        /// </summary>
        private static string Format(object value, int depth)
        {
            switch (value)
            {
                case null: return "null";
                // A destroyed engine object compares equal to null, so it is reported as
                // destroyed.
                case Object o: return o == null ? "null (destroyed)" : o.ToString();
                case string s: return "\"" + s + "\"";
                case bool b: return b ? "true" : "false";
                case float f: return f.ToString("G6", Inv);
                case double d: return d.ToString("G6", Inv);
                case IFormattable n when value.GetType().IsPrimitive: return n.ToString(null, Inv);
                case IList list:
                    var shown = list.Cast<object>().Take(8).Select(e => Format(e, depth + 1));
                    // At most 8 items are shown. A list of 10 prints as "[10 items: a, ..., h,
                    // ...]".
                    return list.Count > 8 ? $"[{list.Count} items: {string.Join(", ", shown)}, ...]" : $"[{string.Join(", ", shown)}]";
            }
            var type = value.GetType();
            if (type.Assembly == typeof(Object).Assembly || type.IsPrimitive || type.IsEnum || !type.IsDefined(typeof(SerializableAttribute), false)) return value.ToString();
            if (depth > 0) return type.Name;
            return $"{type.Name} {{ {string.Join(", ", EngineLoop.SerializedFields(type).Select(f => $"{f.Name}={Format(f.GetValue(value), depth + 1)}"))} }}";
        }
    }
}
