/*
 * Mirrors a directory on disk as a tree of skybox bundle data. Each node creates its directory if
 * it is missing, wraps each subdirectory as a child node, and unpacks each file with an accepted
 * extension, newest first. Files that unpack to null are dropped. The children sequence is lazy
 * over a fixed directory listing, so every enumeration builds fresh child nodes that refresh and
 * unpack their own files again. Nodes compare by full path, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VolumetricSkyboxes.Utils;

namespace VolumetricSkyboxes.Collections;

public class SkyboxesFileTree : IDirectoryTree<VolumetricSkyboxBundleData>
{
    private DirectoryInfo RealDirectory { get; }
    
    public string name { get; private set; }
    public IDirectoryTree<VolumetricSkyboxBundleData> parent { get; set; }
    public IEnumerable<IDirectoryTree<VolumetricSkyboxBundleData>> children { get; private set; }
    public IEnumerable<VolumetricSkyboxBundleData> files { get; private set; }
    
    
    public SkyboxesFileTree(string path, IDirectoryTree<VolumetricSkyboxBundleData> parent = null)
    {
        RealDirectory = new DirectoryInfo(path);
        this.parent = parent;

        Refresh();
    }
    
    private SkyboxesFileTree(DirectoryInfo realDirectory, IDirectoryTree<VolumetricSkyboxBundleData> parent = null)
    {
        RealDirectory = realDirectory;
        this.parent = parent;

        Refresh();
    }
    
    public void Refresh()
    {
        // This makes sure the directory exists before it is listed, so the listings below do not
        // fail on a missing path.
        RealDirectory.Create();
        
        name = RealDirectory.Name;
        
        // Select is not materialized, so child nodes are created only when children is enumerated.
        children = RealDirectory.GetDirectories()
            .Select(dir => new SkyboxesFileTree(dir, this));
        
        files = RealDirectory.GetFiles()
            .Where(PathsUtils.HasValidExtenstion)
            .OrderByDescending(file => file.CreationTime)
            .Select(file => SkyboxFileUtility.UnpackSkybox(file.FullName, skipSkyboxFile: false))
            .Where(data => data != null)
            .ToList();
    }

    public override bool Equals(object obj)
    {
        if (obj == null || GetType() != obj.GetType())
            return false;

        // The type check above makes the cast non-null here.
        return string.Equals(RealDirectory.FullName,
            (obj as SkyboxesFileTree)?.RealDirectory.FullName, StringComparison.InvariantCultureIgnoreCase);
    }

    public override int GetHashCode()
    {
        return StringComparer.InvariantCultureIgnoreCase.GetHashCode(RealDirectory.FullName);
    }

    /// <summary>
    /// Files from descendants come before this node's own files, deepest children first.
    /// </summary>
    public IEnumerable<VolumetricSkyboxBundleData> GetFilesRecursive()
        => children.SelectMany(child => child.GetFilesRecursive()).Concat(files);
}
