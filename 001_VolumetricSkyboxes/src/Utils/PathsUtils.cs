using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace VolumetricSkyboxes.Utils;

/// <summary>
/// The mod's folders, all under the game folder (the parent of the game's data folder).
/// </summary>
public static class PathsUtils
{
    private static string GamePath => Directory.GetParent(Application.dataPath)!.FullName;

    public static string PreferencesPath => Path.Combine(GamePath, "Preferences");
    public static string SkyboxesPath => Path.Combine(GamePath, "Cybergrind", "VolumetricSkyboxes");
    public static string UnpackedSkyboxesPath => Path.Combine(GamePath, "Cybergrind", "UnpackedSkyboxes");

    /// <summary>
    /// The guid's letters, digits, '-' and '_' as a folder name; null when none are left.
    /// </summary>
    public static string GetSafeName(string guid)
    {
        string safeName = new((guid ?? "").Where(c => char.IsLetterOrDigit(c) || c == '-' || c == '_').ToArray());
        return safeName.Length == 0 ? null : safeName;
    }

    public static bool HasValidExtenstion(FileInfo file)
        => file.Extension.Equals(".skybox", StringComparison.OrdinalIgnoreCase);
}
