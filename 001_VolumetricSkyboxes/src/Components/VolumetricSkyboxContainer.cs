using System.IO;
using System.Linq;
using UnityEngine;
using VolumetricSkyboxes.Utils;

namespace VolumetricSkyboxes.Components;

/// <summary>
/// A skybox loaded from its unpacked bundle: its data asset and the prefab that it names.
/// </summary>
public class VolumetricSkyboxContainer
{
    public VolumetricSkyboxData Data { get; }
    public GameObject SkyboxGameObject => Data.prefab;

    private VolumetricSkyboxContainer(VolumetricSkyboxData data)
    {
        Data = data;
    }

    /// <summary>
    /// Null where the guid has no unpacked bundle holding a skybox.
    /// </summary>
    public static VolumetricSkyboxContainer FromGuid(string guid)
    {
        string safeName = PathsUtils.GetSafeName(guid);
        if (safeName == null)
            return null;

        AssetBundle bundle = AssetBundle.LoadFromFile(Path.Combine(PathsUtils.UnpackedSkyboxesPath, safeName, "skybox.bundle"));
        if (bundle == null)
            return null;

        VolumetricSkyboxData data = bundle.LoadAllAssets<VolumetricSkyboxData>().FirstOrDefault();
        // The loaded assets stay alive; only the bundle is released.
        bundle.Unload(false);

        return data == null ? null : new VolumetricSkyboxContainer(data);
    }
}
