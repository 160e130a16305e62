using System;

namespace VolumetricSkyboxes.Assets;

/// <summary>
/// Marks a static field to be filled from Path with the asset of AssetType that it holds.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class AddressableAsset : Attribute
{
    public string Path { get; }
    public Type AssetType { get; }

    public AddressableAsset(string path, Type type)
    {
        Path = path;
        AssetType = type;
    }
}
