// Stand-in for part of the Unity engine: asset bundles read from JSON files, Resources, TextAsset (written for this project, not Unity's code).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // A bundle file is JSON: { "isStreamedSceneAssetBundle": false, "objects": [ { "type", "name", "fields" }, ... ] }.
    // Its objects are made on the first LoadAllAssets; prefabs among them are in no scene.
    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        private readonly string m_Path;
        private readonly JObject m_Json;
        internal List<Object> m_Assets;
        internal List<Object> m_Made;

        private AssetBundle(string path, JObject json)
        {
            m_Path = path;
            m_Json = json;
            name = Path.GetFileName(path);
        }

        public bool isStreamedSceneAssetBundle
        {
            get { return m_Json.Value<bool?>("isStreamedSceneAssetBundle") ?? false; }
        }

        internal static IEnumerable<AssetBundle> Internal_Loaded
        {
            get { return s_Loaded; }
        }

        // Null (and an error in the log) when the file can't be read or is already loaded.
        public static AssetBundle LoadFromFile(string path)
        {
            string fullPath = Path.GetFullPath(path);
            foreach (AssetBundle loaded in s_Loaded)
            {
                if (loaded.m_Path == fullPath)
                {
                    Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                    return null;
                }
            }
            if (!File.Exists(fullPath))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            JObject json;
            try
            {
                // The file is parsed as JSON text, unlike Unity, which reads its own binary
                // archive format. Any read or parse failure is logged as the header error and
                // gives null.
                json = JObject.Parse(File.ReadAllText(fullPath));
            }
            catch (Exception e)
            {
                Debug.LogError("Unable to read header from archive file: " + path + " (" + e.Message + ")");
                return null;
            }
            AssetBundle bundle = new AssetBundle(fullPath, json);
            s_Loaded.Add(bundle);
            return bundle;
        }

        // Completes on the next frame.
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest(path);
            EngineLoop.Internal_AddOperation(request);
            return request;
        }

        public Object[] LoadAllAssets()
        {
            EnsureMade();
            return m_Assets.FindAll(o => !o.m_Destroyed).ToArray();
        }

        // Assets assignable to T (for a component type, the prefabs' root components of that type).
        public T[] LoadAllAssets<T>() where T : Object
        {
            List<T> result = new List<T>();
            foreach (Object asset in LoadAllAssets())
            {
                if (BundleReader.Fit(asset, typeof(T)) is T typed)
                {
                    result.Add(typed);
                }
            }
            return result.ToArray();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects && m_Made != null)
            {
                foreach (Object made in m_Made)
                {
                    EngineLoop.Internal_DestroyNow(made);
                }
            }
            s_Loaded.Remove(this);
            m_Destroyed = true;
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (AssetBundle bundle in s_Loaded.ToArray())
            {
                bundle.Unload(unloadAllObjects);
            }
        }

        internal static void Internal_Reset()
        {
            s_Loaded.Clear();
        }

        private void EnsureMade()
        {
            if (m_Assets == null)
            {
                m_Assets = new List<Object>();
                m_Made = new List<Object>();
                new BundleReader(this).Read(m_Json["objects"] as JArray ?? new JArray());
            }
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        private readonly string m_Path;
        private AssetBundle m_Bundle;

        internal AssetBundleCreateRequest(string path)
        {
            m_Path = path;
        }

        public AssetBundle assetBundle
        {
            get { return m_Bundle; }
        }

        internal override bool Internal_Tick()
        {
            // The bundle is read synchronously inside the tick that completes the request, so
            // assetBundle and completion change together in one frame. Unity instead reads the
            // bundle in the background.
            m_Bundle = AssetBundle.LoadFromFile(m_Path);
            SetDone();
            return true;
        }
    }

    // Makes a bundle's objects: shells first (so names resolve), then fields through Newtonsoft.
    internal sealed class BundleReader
    {
        private static readonly HashSet<string> s_Reserved = new HashSet<string> { "type", "name", "fields", "components", "children", "tag", "layer", "active", "position", "rotation", "scale" };
        private readonly AssetBundle m_Bundle;
        private readonly JsonSerializer m_Serializer;
        private readonly Dictionary<string, List<Object>> m_Names = new Dictionary<string, List<Object>>();
        private readonly List<Dictionary<string, GameObject>> m_Scopes = new List<Dictionary<string, GameObject>>();

        internal BundleReader(AssetBundle bundle)
        {
            m_Bundle = bundle;
            m_Serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = new UnityContractResolver(),
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                Converters = { new ObjectReferenceConverter(this) },
            });
        }

        internal void Read(JArray entries)
        {
            SceneManager.s_CreatingAssets++;
            try
            {
                List<(JObject spec, Object obj, PrefabParts parts)> made = new List<(JObject, Object, PrefabParts)>();
                foreach (JObject spec in entries.Children<JObject>())
                {
                    Type type = TypeOf(spec, typeof(Object));
                    if (type == null)
                    {
                        continue;
                    }
                    PrefabParts parts = null;
                    Object obj = type == typeof(GameObject) ? BuildPrefab(spec, out parts) : MakeShell(type, spec);
                    if (obj != null)
                    {
                        made.Add((spec, obj, parts));
                    }
                }
                foreach ((JObject spec, Object obj, PrefabParts parts) in made)
                {
                    if (parts != null)
                    {
                        FillPrefab(parts);
                    }
                    else
                    {
                        FillObject(obj, spec);
                    }
                }
                foreach ((JObject spec, Object obj, PrefabParts parts) in made)
                {
                    if (parts == null)
                    {
                        AfterLoad(obj);
                    }
                }
            }
            finally
            {
                SceneManager.s_CreatingAssets--;
            }
        }

        private sealed class PrefabParts
        {
            internal GameObject Root;
            internal readonly Dictionary<string, GameObject> Scope = new Dictionary<string, GameObject>();
            internal readonly List<(Component component, JObject fields)> Components = new List<(Component, JObject)>();
        }

        private Type TypeOf(JObject spec, Type fallback)
        {
            string typeName = spec.Value<string>("type");
            Type type = typeName == null ? fallback : TypeFinder.Find(typeName);
            if (type == null || !typeof(Object).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AssetBundle '" + m_Bundle.name + "': unknown or unusable object type '" + (typeName ?? fallback?.Name) + "'");
                return null;
            }
            return type;
        }

        private void Register(Object obj, bool isAsset)
        {
            m_Bundle.m_Made.Add(obj);
            if (isAsset)
            {
                m_Bundle.m_Assets.Add(obj);
            }
            if (!m_Names.TryGetValue(obj.name, out List<Object> list))
            {
                m_Names[obj.name] = list = new List<Object>();
            }
            list.Add(obj);
        }

        private Object MakeShell(Type type, JObject spec)
        {
            Object obj;
            try
            {
                obj = (Object)Activator.CreateInstance(type, true);
            }
            catch (Exception e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            SerializedFields.FillNulls(obj);
            obj.name = spec.Value<string>("name") ?? "";
            Register(obj, true);
            return obj;
        }

        // Sets "fields" and any other non-reserved property of the spec (e.g. an AudioClip's "length").
        private void FillObject(Object obj, JObject spec)
        {
            if (spec["fields"] is JObject fields)
            {
                SetMembers(obj, fields);
            }
            JObject extra = new JObject();
            foreach (JProperty property in spec.Properties())
            {
                if (!s_Reserved.Contains(property.Name) && property.Name != "isStreamedSceneAssetBundle")
                {
                    extra.Add(property.Name, property.Value);
                }
            }
            SetMembers(obj, extra);
        }

        private static void AfterLoad(Object obj)
        {
            try
            {
                (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            (obj as ScriptableObject)?.Internal_SendCreated();
        }

        private GameObject BuildPrefab(JObject spec, out PrefabParts parts)
        {
            parts = new PrefabParts();
            parts.Root = BuildGameObject(spec, null, parts);
            Register(parts.Root, true);
            return parts.Root;
        }

        private GameObject BuildGameObject(JObject spec, Transform parent, PrefabParts parts)
        {
            GameObject go = new GameObject(spec.Value<string>("name") ?? "GameObject", (SceneData)null);
            go.m_ActiveSelf = spec.Value<bool?>("active") ?? true;
            go.tag = spec.Value<string>("tag");
            go.layer = spec.Value<int?>("layer") ?? 0;
            go.transform.Internal_SetParentRaw(parent);
            go.transform.localPosition = ReadVector(spec["position"], Vector3.zero);
            go.transform.localRotation = Quaternion.Euler(ReadVector(spec["rotation"], Vector3.zero));
            go.transform.localScale = ReadVector(spec["scale"], Vector3.one);
            if (!parts.Scope.ContainsKey(go.name))
            {
                parts.Scope[go.name] = go;
            }
            HashSet<Component> claimed = new HashSet<Component>();
            foreach (JObject componentSpec in (spec["components"] as JArray ?? new JArray()).Children<JObject>())
            {
                Type type = TypeOf(componentSpec, null);
                if (type == null)
                {
                    continue;
                }
                Component component = type == typeof(Transform) ? go.transform : go.m_Components.Find(c => c.GetType() == type && !claimed.Contains(c)) ?? go.AddComponent(type);
                if (component != null)
                {
                    claimed.Add(component);
                    parts.Components.Add((component, componentSpec["fields"] as JObject));
                }
            }
            foreach (JObject childSpec in (spec["children"] as JArray ?? new JArray()).Children<JObject>())
            {
                BuildGameObject(childSpec, go.transform, parts);
            }
            return go;
        }

        private void FillPrefab(PrefabParts parts)
        {
            m_Scopes.Add(parts.Scope);
            try
            {
                foreach ((Component component, JObject fields) in parts.Components)
                {
                    if (fields != null)
                    {
                        SetMembers(component, fields);
                    }
                }
                foreach ((Component component, JObject fields) in parts.Components)
                {
                    AfterLoad(component);
                }
            }
            finally
            {
                m_Scopes.RemoveAt(m_Scopes.Count - 1);
            }
        }

        private static Vector3 ReadVector(JToken token, Vector3 fallback)
        {
            if (token is JArray array)
            {
                return new Vector3(array.Count > 0 ? (float)array[0] : 0f, array.Count > 1 ? (float)array[1] : 0f, array.Count > 2 ? (float)array[2] : 0f);
            }
            if (token is JObject o)
            {
                return new Vector3(o.Value<float?>("x") ?? 0f, o.Value<float?>("y") ?? 0f, o.Value<float?>("z") ?? 0f);
            }
            return fallback;
        }

        private void SetMembers(object target, JObject fields)
        {
            foreach (JProperty property in fields.Properties())
            {
                MemberInfo member = FindMember(target.GetType(), property.Name);
                if (member == null)
                {
                    Debug.LogWarning("AssetBundle '" + m_Bundle.name + "': " + target.GetType().Name + " has no serialized field '" + property.Name + "'");
                    continue;
                }
                try
                {
                    if (member is FieldInfo field)
                    {
                        field.SetValue(target, property.Value.ToObject(field.FieldType, m_Serializer));
                    }
                    else
                    {
                        PropertyInfo p = (PropertyInfo)member;
                        p.SetValue(target, property.Value.ToObject(p.PropertyType, m_Serializer));
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("AssetBundle '" + m_Bundle.name + "': can't set " + target.GetType().Name + "." + property.Name + ": " + e.Message);
                }
            }
        }

        // A serialized field of that name, else a settable property, else the serialized field m_<Name>.
        private static MemberInfo FindMember(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            string prefixed = "m_" + char.ToUpperInvariant(name[0]) + name.Substring(1);
            foreach (FieldInfo f in SerializedFields.Get(type))
            {
                if (f.Name == name)
                {
                    return f;
                }
            }
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, flags);
                if (p != null && p.GetSetMethod(true) != null && p.GetIndexParameters().Length == 0)
                {
                    return p;
                }
            }
            foreach (FieldInfo f in SerializedFields.Get(type))
            {
                if (f.Name == prefixed)
                {
                    return f;
                }
            }
            return null;
        }

        // A JSON string names another object (this prefab's objects, this bundle's, then other loaded bundles').
        internal Object Resolve(string name, Type type)
        {
            for (int i = m_Scopes.Count - 1; i >= 0; --i)
            {
                if (m_Scopes[i].TryGetValue(name, out GameObject go) && Fit(go, type) is Object inScope)
                {
                    return inScope;
                }
            }
            if (m_Names.TryGetValue(name, out List<Object> candidates))
            {
                foreach (Object candidate in candidates)
                {
                    if (Fit(candidate, type) is Object fit)
                    {
                        return fit;
                    }
                }
            }
            foreach (AssetBundle other in AssetBundle.Internal_Loaded)
            {
                if (other == m_Bundle || other.m_Made == null)
                {
                    continue;
                }
                foreach (Object candidate in other.m_Made)
                {
                    if (candidate.name == name && Fit(candidate, type) is Object fit)
                    {
                        return fit;
                    }
                }
            }
            Debug.LogWarning("AssetBundle '" + m_Bundle.name + "': no " + type.Name + " named '" + name + "'");
            return null;
        }

        internal static Object Fit(Object candidate, Type type)
        {
            if (candidate.m_Destroyed)
            {
                return null;
            }
            if (type.IsInstanceOfType(candidate))
            {
                return candidate;
            }
            if (candidate is GameObject go && typeof(Component).IsAssignableFrom(type))
            {
                return go.GetComponent(type);
            }
            return null;
        }

        // A JSON object is a new object made in place ({"type":"Sprite","name":"x"}, a GameObject prefab, ...).
        internal Object MakeInline(JObject spec, Type fieldType)
        {
            Type type = TypeOf(spec, fieldType);
            if (type == null)
            {
                return null;
            }
            if (type == typeof(GameObject))
            {
                GameObject go = BuildPrefab(spec, out PrefabParts parts);
                FillPrefab(parts);
                return Fit(go, fieldType);
            }
            Object obj = MakeShell(type, spec);
            if (obj != null)
            {
                FillObject(obj, spec);
                AfterLoad(obj);
            }
            return obj;
        }
    }

    // Used for UnityEngine.Object-typed values inside "fields" (never for the object being filled itself).
    internal sealed class ObjectReferenceConverter : JsonConverter
    {
        private readonly BundleReader m_Reader;

        internal ObjectReferenceConverter(BundleReader reader)
        {
            m_Reader = reader;
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(Object).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            switch (token.Type)
            {
                case JTokenType.String:
                    return m_Reader.Resolve((string)token, objectType);
                case JTokenType.Object:
                    return m_Reader.MakeInline((JObject)token, objectType);
                default:
                    return null;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    public class TextAsset : Object
    {
        [SerializeField] private string m_Text = "";

        public TextAsset()
        {
        }

        public TextAsset(string text)
        {
            m_Text = text ?? "";
        }

        public string text
        {
            get { return m_Text; }
        }

        public override string ToString()
        {
            return m_Text;
        }
    }

    // Text files under AppContext.BaseDirectory/Resources load as TextAssets (name without extension); the same
    // file gives the same object until EngineLoop.Reset.
    public static class Resources
    {
        private static readonly string[] s_TextExtensions = { ".txt", ".bytes", ".json", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        private static readonly Dictionary<string, TextAsset> s_Cache = new Dictionary<string, TextAsset>();

        private static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static Object Load(string path)
        {
            // Only the text extensions in s_TextExtensions are tried, in that order, so a non-text
            // asset gives null here. Unity loads any asset type placed in a Resources folder.
            string full = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            string directory = Path.GetDirectoryName(full);
            if (!Directory.Exists(directory))
            {
                return null;
            }
            foreach (string extension in s_TextExtensions)
            {
                string file = full + extension;
                if (File.Exists(file))
                {
                    return LoadText(file);
                }
            }
            return null;
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> result = new List<Object>();
            string directory = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            if (Directory.Exists(directory))
            {
                string[] files = Directory.GetFiles(directory, "*", SearchOption.AllDirectories);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    // Files with other extensions are skipped, so asking for a type that TextAsset
                    // is not assignable to always yields an empty array in this stub.
                    if (Array.IndexOf(s_TextExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0 && LoadText(file) is TextAsset asset && systemTypeInstance.IsInstanceOfType(asset))
                    {
                        result.Add(asset);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// The body is empty, so nothing is freed and s_Cache keeps returning the same object.
        /// Unity's UnloadAsset unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        internal static void Internal_Reset()
        {
            s_Cache.Clear();
        }

        private static TextAsset LoadText(string file)
        {
            if (!s_Cache.TryGetValue(file, out TextAsset asset) || asset == null)
            {
                asset = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
                s_Cache[file] = asset;
            }
            return asset;
        }
    }
}
