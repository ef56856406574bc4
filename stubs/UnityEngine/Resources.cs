// Stand-in for the Unity engine (UnityEngine): Resources. Text assets are read from the Resources folder
// that the build copies beside the program (src/Resources/); other assets are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        public TextAsset() : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            m_bytes = System.Text.Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] bytes)
        {
            m_bytes = bytes;
        }

        public string text => System.Text.Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF');
        public byte[] bytes => m_bytes;

        public override string ToString()
        {
            return text;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_placeholders = new Dictionary<string, Object>();

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        static TextAsset ReadText(string file)
        {
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
        }

        static string FindFile(string path)
        {
            string full = Path.Combine(Root, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
                return null;
            string name = Path.GetFileName(full);
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name).OrderBy(f => f).FirstOrDefault();
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                string file = FindFile(path);
                if (file != null)
                    return ReadText(file);
                if (type == typeof(TextAsset))
                    return null;
            }
            if (type == typeof(Object) || type.IsAbstract)
                return null;
            string key = type.FullName + ":" + path;
            if (!s_placeholders.TryGetValue(key, out Object asset) || !asset)
            {
                asset = Placeholder(type);
                if (asset == null)
                    return null;
                asset.name = Path.GetFileName(path);
                if (asset is GameObject prefab)
                {
                    AddCompanions(path, prefab);
                    ApplyPrefabData(path, prefab);
                }
                else if (asset is Component component)
                    ApplyPrefabData(path, component.gameObject);
                s_placeholders[key] = asset;
            }
            return asset;
        }

        // a blank asset of the type asked for: the art, prefabs and sounds are not in the repository
        internal static Object Placeholder(Type type)
        {
            if (type == typeof(GameObject))
                return new GameObject("placeholder", true);

            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return BlankScriptableObject(type);
            if (typeof(Component).IsAssignableFrom(type))
            {
                var prefab = new GameObject(type.Name, true);
                Component component = prefab.AddComponent(type);
                AddCompanions(component);
                FillBlanks(component, prefab.transform, 0);
                return component;
            }
            return BlankAsset(type);
        }

        // what the prefab would have set: the serialized references left empty get blank objects of their types;
        // the game's components among them get theirs too, a few levels down
        const int MaxNesting = 5;

        static void FillBlanks(object target, Transform parent, int nesting, bool inClass = false)
        {
            for (Type t = target.GetType(); t != null && (t.Assembly != typeof(Object).Assembly || IsWidget(t)); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsStatic || field.IsInitOnly || field.IsNotSerialized || !(field.IsPublic || field.IsDefined(typeof(SerializeField), true)))
                        continue;
                    Type type = field.FieldType;
                    object value = field.GetValue(target);
                    if (value == null && (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
                    {
                        // Unity serializes an array or list the prefab leaves empty as an empty one, never null
                        field.SetValue(target, BlankItems(type, field.DeclaringType.FullName + "." + field.Name, IsPrefabField(field) ? null : parent));
                        continue;
                    }
                    if (type.IsClass && type != typeof(string) && !typeof(Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false))
                    {
                        if (inClass)
                            continue;
                        if (value == null && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                        {
                            value = Activator.CreateInstance(type);
                            field.SetValue(target, value);
                        }
                        if (value is Events.UnityEventBase unityEvent && target is Component owner)
                            unityEvent.persistentCalls.AddRange(Connections(field.DeclaringType.FullName + "." + field.Name, owner));
                        else if (value != null)
                            FillBlanks(value, parent, nesting, true);
                        continue;
                    }
                    if (type == typeof(TMPro.TMP_Text))
                        type = typeof(TMPro.TextMeshProUGUI);
                    if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract || (value is Object obj && obj))
                        continue;
                    Object blank = Blank(type, field.Name, IsPrefabField(field) ? null : parent);
                    GameObject holder = blank as GameObject ?? (blank as Component)?.gameObject;
                    if (holder != null)
                        AddCompanions(field.DeclaringType.FullName + "." + field.Name, holder);
                    field.SetValue(target, blank);
                    if (blank is UI.Slider slider)
                        slider.m_binding = Connections(field.DeclaringType.FullName + "." + field.Name + ".value", slider).FirstOrDefault();
                    // a link to another of its own kind (a neighbour) stays a plain blank: no chain of them
                    if (blank is Component component && !(component is Transform) && nesting < MaxNesting && !component.GetType().IsInstanceOfType(target))
                        FillBlanks(component, component.transform, nesting + 1);
                }
            }
        }

        // what the prefab connects to an event or a slider's value of a component ("Type.field = Type.Method" or
        // "Type.field.value = Type.property"): that member of the component of that type on the object or a parent
        static IEnumerable<KeyValuePair<Object, string>> Connections(string key, Component owner)
        {
            foreach (string name in Companions(key) ?? new string[0])
            {
                int dot = name.LastIndexOf('.');
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name.Substring(0, dot))).FirstOrDefault(t => t != null);
                Component target = owner.GetComponentsInParent<Component>(true).FirstOrDefault(c => type != null && type.IsInstanceOfType(c));
                if (target != null)
                    yield return new KeyValuePair<Object, string>(target, name.Substring(dot + 1));
            }
        }

        // a reference to a prefab (a template to instantiate) is an asset outside the scene, not a child
        static bool IsPrefabField(FieldInfo field)
        {
            string name = field.Name.ToLowerInvariant();
            return name.Contains("prefab") || name.Contains("template");
        }

        // the UI controls' own references (a scroll view's content and scrollbars...) are the prefab's too
        static bool IsWidget(Type type)
        {
            return type.Namespace == "UnityEngine.UI" || type.Namespace == "TMPro";
        }

        // the values a prefab's components hold, where its data is shipped: a JSON file named after the prefab's
        // path (path + ".json") whose keys are component type names and whose values are their serialized fields;
        // each applies to the first such component in the prefab
        static void ApplyPrefabData(string path, GameObject prefab)
        {
            string file = FindFile(path);
            if (file == null || !file.EndsWith(".json"))
                return;
            SimpleJSON.JSONNode root = SimpleJSON.JSON.Parse(File.ReadAllText(file));
            if (root == null)
                return;
            foreach (string typeName in root.Keys)
            {
                Component component = prefab.GetComponentsInChildren<Component>(true).FirstOrDefault(c => c.GetType().Name == typeName);
                if (component != null)
                    JsonUtility.Overwrite(root[typeName], component);
            }
        }

        static Dictionary<string, string[]> s_companions;

        // the components a prefab holds beside the one asked for: Resources/Prefabs/Components, one line a prefab,
        // "key = Type, Type * N", the key being the component's type, "Type.field" of the field that references the
        // prefab, or the prefab's path in Resources
        static void AddCompanions(Component component)
        {
            AddCompanions(component.GetType().FullName, component.gameObject);
        }

        static string[] Companions(string key)
        {
            if (s_companions == null)
            {
                s_companions = new Dictionary<string, string[]>();
                string file = FindFile("Prefabs/Components");
                if (file != null)
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        int separator = line.IndexOf('=');
                        if (separator > 0 && !line.StartsWith("#"))
                            s_companions[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Split(',').Select(n => n.Trim()).ToArray();
                    }
                }
            }
            return s_companions.TryGetValue(key, out string[] names) ? names : null;
        }

        static void AddCompanions(string key, GameObject go)
        {
            string[] names = Companions(key);
            if (names == null)
                return;
            foreach (string entry in names)
            {
                // "Type * N": N children holding that type (a container's items); "Type!": its own references are
                // blank objects too (an item prefab's references to its parts)
                string[] parts = entry.Split('*');
                string name = parts[0].Trim();
                bool fill = name.EndsWith("!");
                name = name.TrimEnd('!');
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
                if (type == null)
                    continue;
                if (parts.Length > 1)
                {
                    for (int i = 0; i < int.Parse(parts[1]); i++)
                    {
                        var child = (Component)Blank(type, type.Name + i, go.transform);
                        FillBlanks(child, child.transform, MaxNesting - 1);
                    }
                }
                else if (go.GetComponent(type) == null)
                {
                    Component companion = go.AddComponent(type);
                    AddCompanions(companion);
                    if (fill)
                        FillBlanks(companion, companion.transform, MaxNesting - 1);
                }
                else
                {
                    // a companion that the component requires (added with it) has the prefab's references too
                    FillBlanks(go.GetComponent(type), go.transform, MaxNesting - 1);
                }
            }
        }

        // a blank data asset: its serialized arrays and lists are empty (or hold the items listed), not null
        static ScriptableObject BlankScriptableObject(Type type)
        {
            ScriptableObject asset = ScriptableObject.CreateInstance(type);
            for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type fieldType = field.FieldType;
                    if (field.IsInitOnly || field.IsNotSerialized || !(field.IsPublic || field.IsDefined(typeof(SerializeField), true)) || field.GetValue(asset) != null)
                        continue;
                    if (fieldType.IsArray || fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
                        field.SetValue(asset, BlankItems(fieldType, t.FullName + "." + field.Name, null));
                }
            }
            return asset;
        }

        // an array or list of the prefab: empty, or N blank items ("Type.field = ElementType * N")
        static object BlankItems(Type type, string key, Transform parent)
        {
            Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            string[] names = Companions(key);
            string[] parts = names != null && names.Length == 1 ? names[0].Split('*') : new string[0];
            int count = parts.Length == 2 ? int.Parse(parts[1]) : 0;
            var items = (System.Collections.IList)(type.IsArray ? Array.CreateInstance(element, count) : Activator.CreateInstance(type));
            for (int i = 0; i < count; i++)
            {
                // a serializable class item has its defaults
                object item = typeof(Object).IsAssignableFrom(element) ? Blank(element, element.Name + i, parent) : element.IsValueType || element.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(element) : null;
                if (type.IsArray)
                    items[i] = item;
                else
                    items.Add(item);
            }
            return items;
        }

        static Object Blank(Type type, string name, Transform parent)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var child = new GameObject(name, true);
                if (parent is RectTransform || type == typeof(RectTransform))
                    child.AddComponent<RectTransform>();
                if (parent != null)
                    child.transform.SetParent(parent, false);
                if (type == typeof(GameObject))
                    return child;
                if (typeof(Transform).IsAssignableFrom(type))
                    return child.transform;
                Component component = child.AddComponent(type);
                AddCompanions(component);
                return component;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return BlankScriptableObject(type);
            return BlankAsset(type);
        }

        // a blank texture, material, sprite...: made by the type's parameterless constructor (null without one)
        static Object BlankAsset(Type type)
        {
            if (type == typeof(Texture2D) || type == typeof(Texture))
                return new Texture2D(2, 2);
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? (Object)ctor.Invoke(null) : null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(TextAsset))
                return new T[0];
            string dir = Path.Combine(Root, path.Replace('\\', '/'));
            if (!Directory.Exists(dir))
                return new T[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f).Select(f => ReadText(f)).Cast<T>().ToArray();
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }
    }
}
