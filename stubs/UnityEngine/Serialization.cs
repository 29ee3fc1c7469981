// Stand-in for part of the Unity engine: which fields Unity serializes, Instantiate's deep copy, type lookup by name (written for this project, not Unity's code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    // Unity's rule: instance fields that are public or [SerializeField], not readonly/const/[NonSerialized], of a
    // serializable type; base classes included (up to the engine's own Object/Component/Behaviour/MonoBehaviour).
    internal static class SerializedFields
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_Cache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Get(Type type)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(type, out FieldInfo[] cached))
                {
                    return cached;
                }
                List<FieldInfo> fields = new List<FieldInfo>();
                HashSet<string> names = new HashSet<string>();
                for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (IsSerialized(f) && names.Add(f.Name))
                        {
                            fields.Add(f);
                        }
                    }
                }
                cached = fields.ToArray();
                s_Cache[type] = cached;
                return cached;
            }
        }

        internal static bool IsEngineBase(Type t)
        {
            return t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializableType(f.FieldType);
        }

        internal static bool IsSystemType(Type t)
        {
            return t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);
        }

        internal static bool IsListType(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                // Because the element check recurses, jagged arrays such as int[][] are accepted
                // here, while Unity's serializer skips jagged arrays and other nested containers.
                return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            }
            if (IsListType(t))
            {
                // Lists of lists (for example List<List<int>>) and lists of arrays pass this
                // recursive check as well, whereas Unity does not serialize such nested
                // containers.
                return IsSerializableType(t.GetGenericArguments()[0]);
            }
            if (t.IsInterface || t.IsAbstract || t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t) || IsSystemType(t))
            {
                return false;
            }
            return t.Assembly == typeof(Object).Assembly || t.IsDefined(typeof(SerializableAttribute), false);
        }

        // As Unity's serializer does for a new component or asset: a null serialized field of a serializable class,
        // array or list type gets an empty instance (nested ones too, a few levels deep).
        internal static void FillNulls(object target, int depth = 0)
        {
            foreach (FieldInfo f in Get(target.GetType()))
            {
                Type t = f.FieldType;
                if (depth > 6 || t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || f.GetValue(target) != null)
                {
                    continue;
                }
                object value = t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : null;
                if (value != null)
                {
                    f.SetValue(target, value);
                    FillNulls(value, depth + 1);
                }
            }
        }
    }

    // Newtonsoft contract: [Serializable] game classes/structs are read by Unity's field rule (private [SerializeField] too).
    internal sealed class UnityContractResolver : DefaultContractResolver
    {
        private static bool UsesUnityRule(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(Object).Assembly && !SerializedFields.IsSystemType(t) && !typeof(IEnumerable).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t);
        }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            if (!UsesUnityRule(objectType))
            {
                return base.GetSerializableMembers(objectType);
            }
            return new List<MemberInfo>(SerializedFields.Get(objectType));
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            if (member is FieldInfo && UsesUnityRule(member.DeclaringType))
            {
                property.Readable = true;
                property.Writable = true;
            }
            return property;
        }
    }

    internal static class Cloner
    {
        private const int k_MaxDepth = 10;

        // Instantiate: a GameObject hierarchy (or a component's) is copied with its components' serialized fields,
        // references into the copied hierarchy remapped; other objects get a copy of their serialized fields.
        internal static Object Instantiate(Object original, Transform parent)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                return CloneAsset(original);
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Component> components = new List<Component>();
            EngineLoop.Internal_BeginDefer();
            GameObject root;
            try
            {
                root = CloneObject(source, null, map, components, parent != null ? parent.m_GameObject.Internal_SceneData : SceneManagement.SceneManager.Internal_SceneForNewObjects);
                root.name = source.name + "(Clone)";
                foreach (Component c in components)
                {
                    Component copy = (Component)map[c];
                    if (c is ISerializationCallbackReceiver before)
                    {
                        before.OnBeforeSerialize();
                    }
                    CopyFields(c, copy, map, 0);
                    if (c is Behaviour behaviour)
                    {
                        ((Behaviour)copy).m_Enabled = behaviour.m_Enabled;
                    }
                    if (copy is ISerializationCallbackReceiver after)
                    {
                        after.OnAfterDeserialize();
                    }
                }
                if (parent != null)
                {
                    root.transform.SetParent(parent, false);
                }
                EngineLoop.Internal_RefreshHierarchy(root);
            }
            finally
            {
                EngineLoop.Internal_EndDefer();
            }
            return map[original];
        }

        private static GameObject CloneObject(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> components, SceneManagement.SceneData scene)
        {
            GameObject copy = new GameObject(source.name, parent == null ? scene : null);
            copy.m_ActiveSelf = source.m_ActiveSelf;
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            Transform from = source.transform;
            Transform to = copy.transform;
            to.Internal_SetParentRaw(parent);
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            map[from] = to;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                Component made = copy.Internal_Attach(c.GetType());
                if (made != null)
                {
                    map[c] = made;
                    components.Add(c);
                }
            }
            foreach (Transform child in from.m_Children.ToArray())
            {
                CloneObject(child.m_GameObject, to, map, components, scene);
            }
            return copy;
        }

        private static Object CloneAsset(Object original)
        {
            Type type = original.GetType();
            // A type with a public constructor taking its own type is copied through that
            // constructor, not by its serialized fields. Unity copies serialized fields. Here no
            // serialization callbacks run, and any field the constructor leaves out is not copied.
            ConstructorInfo copyConstructor = type.GetConstructor(new Type[] { type });
            Object copy;
            if (copyConstructor != null)
            {
                copy = (Object)copyConstructor.Invoke(new object[] { original });
            }
            else
            {
                copy = (Object)Activator.CreateInstance(type, true);
                (original as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                CopyFields(original, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance), 0);
                (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            }
            copy.name = original.name + "(Clone)";
            return copy;
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields.Get(source.GetType()))
            {
                f.SetValue(target, CloneValue(f.GetValue(source), map, depth));
            }
        }

        private static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal || depth > k_MaxDepth)
            {
                return t.IsValueType || value is string ? value : null;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; ++i)
                {
                    copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (value is IList list && SerializedFields.IsListType(t))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                {
                    copy.Add(CloneValue(item, map, depth + 1));
                }
                return copy;
            }
            if (value is IDictionary dictionary)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(t, true);
                foreach (DictionaryEntry entry in dictionary)
                {
                    copy[CloneValue(entry.Key, map, depth + 1)] = CloneValue(entry.Value, map, depth + 1);
                }
                return copy;
            }
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly)
            {
                return value;
            }
            object result = t.IsValueType ? RuntimeHelpers.GetObjectValue(value) : CreateEmpty(t);
            if (t.Assembly == typeof(Object).Assembly)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    f.SetValue(result, CloneValue(f.GetValue(value), map, depth + 1));
                }
            }
            else
            {
                CopyFields(value, result, map, depth + 1);
            }
            return result;
        }

        private static object CreateEmpty(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
        }
    }

    // Finds a type by full or simple name in the loaded assemblies (UnityEngine.Object types win on a tie).
    internal static class TypeFinder
    {
        private static readonly Dictionary<string, Type> s_Cache = new Dictionary<string, Type>();

        internal static Type Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(name, out Type cached))
                {
                    return cached;
                }
                Type found = null;
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    found = assembly.GetType(name, false);
                    if (found != null)
                    {
                        break;
                    }
                }
                if (found == null)
                {
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        foreach (Type t in GetTypes(assembly))
                        {
                            if (t.Name == name || (t.FullName != null && t.FullName.Replace('+', '.') == name))
                            {
                                if (found == null || (!typeof(Object).IsAssignableFrom(found) && typeof(Object).IsAssignableFrom(t)))
                                {
                                    found = t;
                                }
                            }
                        }
                    }
                }
                if (found != null)
                {
                    s_Cache[name] = found;
                }
                return found;
            }
        }

        private static Type[] GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return Array.FindAll(e.Types, t => t != null);
            }
        }
    }
}
