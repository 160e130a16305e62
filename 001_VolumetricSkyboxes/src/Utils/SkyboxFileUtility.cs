using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace VolumetricSkyboxes.Utils;

/// <summary>
/// Unpacks skybox files (zip archives holding data.json, icon.png and skybox.bundle) into one folder
/// per skybox under the unpacked skyboxes folder.
/// </summary>
public static class SkyboxFileUtility
{
    /// <summary>
    /// Returns the file's data, or null for a file that cannot be read; skipSkyboxFile leaves the
    /// bundle in the archive.
    /// </summary>
    public static VolumetricSkyboxBundleData UnpackSkybox(string path, bool skipSkyboxFile)
    {
        try
        {
            using ZipArchive archive = ZipFile.OpenRead(path);
            using var reader = new StreamReader(archive.GetEntry("data.json")!.Open());
            var data = JsonConvert.DeserializeObject<VolumetricSkyboxBundleData>(reader.ReadToEnd());
            string safeName = PathsUtils.GetSafeName(data?.guid);
            if (safeName == null)
                return null;

            string folder = Path.Combine(PathsUtils.UnpackedSkyboxesPath, safeName);
            Directory.CreateDirectory(folder);
            foreach (ZipArchiveEntry entry in archive.Entries.Where(e => e.Name == "icon.png" || (!skipSkyboxFile && e.Name == "skybox.bundle")))
                entry.ExtractToFile(Path.Combine(folder, entry.Name), true);

            return data;
        }
        catch (Exception e) when (e is IOException or InvalidDataException or JsonException or NullReferenceException or UnauthorizedAccessException)
        {
            Debug.LogError($"Unable to unpack skybox {path}: {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// Unpacks every skybox file again; forced first deletes all unpacked data.
    /// </summary>
    public static void ReloadSkyboxes(bool forced)
    {
        if (forced && Directory.Exists(PathsUtils.UnpackedSkyboxesPath))
            Directory.Delete(PathsUtils.UnpackedSkyboxesPath, true);

        foreach (string file in SkyboxFiles())
            UnpackSkybox(file, skipSkyboxFile: false);
    }

    /// <summary>
    /// Drops the unpacked folders whose skybox file is gone.
    /// </summary>
    public static void ClearCache()
    {
        if (!Directory.Exists(PathsUtils.UnpackedSkyboxesPath))
            return;

        var present = new HashSet<string>(SkyboxFiles()
            .Select(file => UnpackSkybox(file, skipSkyboxFile: true))
            .Where(data => data != null)
            .Select(data => PathsUtils.GetSafeName(data.guid)));

        foreach (string folder in Directory.GetDirectories(PathsUtils.UnpackedSkyboxesPath))
            if (!present.Contains(Path.GetFileName(folder)))
                Directory.Delete(folder, true);
    }

    private static IEnumerable<string> SkyboxFiles()
    {
        Directory.CreateDirectory(PathsUtils.SkyboxesPath);
        return new DirectoryInfo(PathsUtils.SkyboxesPath).GetFiles("*", SearchOption.AllDirectories)
            .Where(PathsUtils.HasValidExtenstion)
            .Select(file => file.FullName);
    }
}
