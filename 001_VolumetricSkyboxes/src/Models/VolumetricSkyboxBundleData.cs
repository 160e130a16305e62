namespace VolumetricSkyboxes;

/// <summary>
/// A skybox file's data.json: what the browser lists before the bundle itself is loaded.
/// </summary>
public class VolumetricSkyboxBundleData
{
    public string guid;
    public string skyboxName;
    public string author;
}
