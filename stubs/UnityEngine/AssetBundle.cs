// Stand-in for the Unity engine: asset bundles. A bundle here is a plain JSON file:
// { "assets": [ object, ... ] } where an object is
//   a GameObject: { "id", "type": "GameObject", "name", "active", "layer", "tag", "position": {x,y,z},
//                   "rotation": {x,y,z} (Euler), "components": [ { "id", "type", "fields": {...} } ], "children": [ ... ] }
//   or any other asset (ScriptableObject, Material, AudioClip, ...): { "id", "type", "name", "fields": {...} }.
// Field values are JSON values, { "ref": id } for another object of the same file, arrays of either,
// and { "calls": [ { "target": id, "method": "Name", "argument": value } ] } for a UnityEvent's persistent calls.
// Types are named by full name or by plain name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly List<Object> _assets = new List<Object>();
        private readonly Dictionary<int, Object> _byId = new Dictionary<int, Object>();

        /// <summary>Null for a missing or unreadable file.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            try
            {
                JObject json = JObject.Parse(File.ReadAllText(path));
                var bundle = new AssetBundle();
                var fields = new List<(object target, JObject fields)>();
                Engine.LoadingAssets = true;
                try
                {
                    foreach (JObject asset in json["assets"].Cast<JObject>()) bundle._assets.Add(bundle.Create(asset, fields));
                }
                finally { Engine.LoadingAssets = false; }
                foreach ((object target, JObject values) in fields)
                    foreach (JProperty value in values.Properties()) bundle.Set(target, value.Name, value.Value);
                return bundle;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is Newtonsoft.Json.JsonException
                                      || e is NullReferenceException || e is InvalidCastException)
            {
                Debug.LogError($"Unable to read bundle {path}: {e.Message}");
                return null;
            }
        }

        public T LoadAsset<T>(string name) where T : Object => _assets.OfType<T>().FirstOrDefault(a => a.name == name);
        public T[] LoadAllAssets<T>() where T : Object => _assets.OfType<T>().ToArray();

        /// <summary>With true, the loaded assets are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) _assets.ForEach(Destroy);
            destroyed = true;
        }

        private Object Create(JObject json, List<(object, JObject)> fields)
        {
            string type = (string)json["type"];
            Object obj;
            if (type == "GameObject")
            {
                var go = new GameObject((string)json["name"] ?? "GameObject");
                go.SetActive((bool?)json["active"] ?? true);
                go.layer = (int?)json["layer"] ?? 0;
                go.tag = (string)json["tag"] ?? "Untagged";
                go.transform.localPosition = json["position"]?.ToObject<Vector3>() ?? Vector3.zero;
                Vector3 euler = json["rotation"]?.ToObject<Vector3>() ?? Vector3.zero;
                go.transform.localRotation = Quaternion.Euler(euler.x, euler.y, euler.z);
                foreach (JObject c in (json["components"] ?? new JArray()).Cast<JObject>())
                {
                    Component component = c["type"]?.ToString() == "Transform" ? go.transform : go.AddComponent(FindType((string)c["type"]));
                    Register(c, component, fields);
                }
                foreach (JObject child in (json["children"] ?? new JArray()).Cast<JObject>())
                    ((GameObject)Create(child, fields)).transform.SetParent(go.transform, false);
                obj = go;
            }
            else
            {
                obj = (Object)Activator.CreateInstance(FindType(type), true);
                obj.name = (string)json["name"] ?? type;
            }
            Register(json, obj, fields);
            return obj;
        }

        private void Register(JObject json, Object obj, List<(object, JObject)> fields)
        {
            if (json["id"] != null) _byId[(int)json["id"]] = obj;
            if (json["fields"] is JObject values) fields.Add((obj, values));
        }

        private static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetExportedTypes())
                .Where(t => t.FullName == name || t.Name == name).OrderBy(t => t.FullName == name ? 0 : 1).First();

        private void Set(object target, string name, JToken value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                if (t.GetField(name, flags) is FieldInfo field)
                {
                    field.SetValue(target, Convert(value, field.FieldType, field.GetValue(target)));
                    return;
                }
                if (t.GetProperty(name, flags) is PropertyInfo property)
                {
                    property.SetValue(target, Convert(value, property.PropertyType, property.GetValue(target)));
                    return;
                }
            }
            throw new InvalidCastException($"{target.GetType().Name} has no member {name}");
        }

        private object Convert(JToken value, Type type, object current)
        {
            if (value.Type == JTokenType.Null) return null;
            if (value is JObject reference && reference["ref"] != null) return _byId[(int)reference["ref"]];
            if (typeof(UnityEventBase).IsAssignableFrom(type))
            {
                var unityEvent = (UnityEventBase)(current ?? Activator.CreateInstance(type));
                foreach (JToken call in value["calls"])
                    unityEvent.persistentCalls.Add((_byId[(int)call["target"]], (string)call["method"], (call["argument"] as JValue)?.Value));
                return unityEvent;
            }
            if (type.IsArray && value is JArray array)
            {
                var result = Array.CreateInstance(type.GetElementType(), array.Count);
                for (int i = 0; i < array.Count; i++) result.SetValue(Convert(array[i], type.GetElementType(), null), i);
                return result;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && value is JArray items)
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JToken item in items) list.Add(Convert(item, type.GetGenericArguments()[0], null));
                return list;
            }
            return value.ToObject(type);
        }
    }
}
