using System;

namespace VolumetricSkyboxes.Assets;

/// <summary>
/// Marks a static field to be filled from Path, converted to AssetType.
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
