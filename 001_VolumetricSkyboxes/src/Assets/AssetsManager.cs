/*
 * Finds every static field in an assembly's types that holds a single UnityEngine.Object and
 * carries AddressableAsset, then loads the asset at the attribute's path through Addressables and
 * stores it in the field. RegisterPrefabs walks the types, CheckType hands over their fields, and
 * ProcessField starts the loads. The loads are asynchronous, so each field reads null until its
 * own load completes.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace VolumetricSkyboxes.Assets;

[ConfigureSingleton(SingletonFlags.DestroyDuplicates)]
public class AssetsManager : MonoSingleton<AssetsManager>
{
    private const BindingFlags Flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

    public void RegisterPrefabs(Assembly assembly)
    {
        foreach (var type in assembly.GetTypes())
            CheckType(type);
    }

    private static void CheckType(IReflect type)
    {
        type.GetFields(Flags).ToList().ForEach(ProcessField);
    }

    private static void ProcessField(FieldInfo field)
    {
        // Array fields are skipped even when their elements are assets.
        if (field.FieldType.IsArray 
            || !typeof(Object).IsAssignableFrom(field.FieldType) 
            || !field.IsStatic) 
            return;

        var attribute = field.GetCustomAttribute<AddressableAsset>();

        if (attribute is not null)
        {
            // Loaded as whatever asset the path holds; the field stays unset until the load
            // completes.
            Addressables.LoadAssetAsync<Object>(attribute.Path).Completed += value =>
            {
                // The target is null because the field is static.
                field.SetValue(null, value.Result);
            };
        }
    }
}
