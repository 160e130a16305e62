/*
 * ScriptableObject asset holding a single string, buildPath, which defaults to empty.
 */
using UnityEngine;

namespace VolumetricSkyboxes
{
    public class SkyboxesExporterSettings : ScriptableObject
    {
        public string buildPath = "";
    }
}
