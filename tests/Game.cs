using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using VolumetricSkyboxes;


[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The host's part for the tests: the plug-in is created once, as the mod loader does; each test gets
/// a new game folder and loads scenes through the game stand-in.
/// </summary>
internal static class Game
{
    static Game()
    {
        NewGame();
        var manager = new GameObject("BepInEx_Manager");
        UnityEngine.Object.DontDestroyOnLoad(manager);
        manager.AddComponent<VolumetricSkyboxesPlugin>();
    }

    public static string Folder => Directory.GetParent(Application.dataPath)!.FullName;
    public static string SkyboxesFolder => Path.Combine(Folder, "Cybergrind", "VolumetricSkyboxes");

    public static void NewGame()
    {
        string folder = Path.Combine(Path.GetTempPath(), "vs-tests", Guid.NewGuid().ToString("N"));
        Application.dataPath = Path.Combine(folder, "ULTRAKILL_Data");
        Directory.CreateDirectory(Application.dataPath);
    }

    public static void Load(string scene = "Endless", int frames = 2)
    {
        SceneHelper.LoadScene(scene);
        Engine.RunFrames(frames);
    }

    public static T Find<T>(string name = null) where T : Component =>
        UnityEngine.Object.FindObjectsOfType<T>(true).First(c => name == null || c.name == name);

    public static GameObject Named(string name) => UnityEngine.Object.FindObjectsOfType<GameObject>(true).First(g => g.name == name);

    public static void Click(string button) => Find<UnityEngine.UI.Button>(button).onClick.Invoke();

    /// <summary>
    /// The browser entry at this place on the current page.
    /// </summary>
    public static VolumetricSkyboxes.Components.VolumetricSkyboxEntry Entry(int index) =>
        Named("Items").transform.GetChild(index).GetComponent<VolumetricSkyboxes.Components.VolumetricSkyboxEntry>();

    /// <summary>
    /// Turns the skybox at this place of the browser on or off, as a click on its entry does.
    /// </summary>
    public static void Toggle(int index = 0)
    {
        Entry(index).button.onClick.Invoke();
        Engine.RunFrames(1);
    }

    /// <summary>
    /// Writes a skybox file whose prefab holds an ArenaAnchor and the given children; returns its guid.
    /// </summary>
    public static string SkyboxFile(string name, string children = "", string data = "", string assets = "", string folder = "", string anchor = "0")
    {
        string guid = Guid.NewGuid().ToString();
        string bundle = $$"""
            { "assets": [
              { "type": "VolumetricSkyboxes.VolumetricSkyboxData", "name": "{{name}}", "fields": { "prefab": { "ref": 1 }, "title": "{{name}}" {{data}} } },
              { "id": 1, "type": "GameObject", "name": "{{name}}", "children": [
                { "type": "GameObject", "name": "ArenaAnchor", "position": { "x": {{anchor}}, "y": 25, "z": 60 } } {{children}} ] } {{assets}} ] }
            """;
        Directory.CreateDirectory(Path.Combine(SkyboxesFolder, folder));
        using ZipArchive zip = ZipFile.Open(Path.Combine(SkyboxesFolder, folder, name + ".skybox"), ZipArchiveMode.Create);
        Write(zip, "data.json", $$"""{ "guid": "{{guid}}", "skyboxName": "{{name}}", "author": "Author {{name}}" }""");
        Write(zip, "skybox.bundle", bundle);
        using (Stream icon = zip.CreateEntry("icon.png").Open())
            icon.Write([0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 32, 0, 0, 0, 16]);
        return guid;
    }

    private static void Write(ZipArchive zip, string entry, string text)
    {
        using var writer = new StreamWriter(zip.CreateEntry(entry).Open());
        writer.Write(text);
    }
}
