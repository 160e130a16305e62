/*
 * Checks the arena's skybox browser: paging and folders, and turning entries on and off with the
 * saved list under Preferences. It also checks restoring that list on load and rescanning the
 * skybox folder on reload.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using VolumetricSkyboxes.Components;
using Xunit;

public class BrowserTests
{
    private static string SavedList => Path.Combine(Game.Folder, "Preferences", "VolumetricSkyboxes.json");
    private static Transform Items => Game.Named("Items").transform;

    [Fact]
    public void ListsSixAPageWithFoldersFirstAndLeavesBrokenFilesOut()
    {
        Game.NewGame();
        // Seven skyboxes plus the Sub folder make eight entries beside a file that is not a zip.
        // Page one shows six, the folder first and then five skyboxes, and page two the remaining
        // two, so the broken file is not listed.
        for (int i = 0; i < 7; i++)
            Game.SkyboxFile($"Sky{i}");
        Game.SkyboxFile("Nested", folder: "Sub");
        File.WriteAllText(Path.Combine(Game.SkyboxesFolder, "Broken.skybox"), "not a zip");
        Game.Load();

        Assert.Equal(6, Items.childCount);
        Assert.Equal("Sub", Items.GetChild(0).GetComponentInChildren<TMP_Text>(true).text);
        VolumetricSkyboxEntry entry = Game.Entry(1);
        Assert.StartsWith("Sky", entry.title.text);
        Assert.Equal($"by Author {entry.title.text}", entry.author.text);
        Assert.Equal((32, 16), (entry.icon.sprite.texture.width, entry.icon.sprite.texture.height));

        Game.Click("ShowVolumetricSkyboxes");
        Game.Click("NextPageButton");
        Engine.RunFrames(1);
        Assert.Equal(2, Items.childCount);

        Game.Click("PreviousPageButton");
        Engine.RunFrames(1);
        // Clicking the folder entry opens it, leaving only its one skybox on the page.
        Items.GetChild(0).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Engine.RunFrames(1);
        Assert.Equal("Nested", Game.Entry(0).title.text);
        Assert.Equal(1, Items.childCount);
    }

    [Fact]
    public void TurningASkyboxOnAndOffSavesTintsAndSpawns()
    {
        Game.NewGame();
        string guid = Game.SkyboxFile("Sky");
        Game.Load();

        Game.Toggle();
        Assert.Contains(guid, File.ReadAllText(SavedList));
        Assert.Equal(Color.green, Game.Entry(0).iconInset.color);
        Assert.Single(Object.FindObjectsOfType<SkyboxParallaxEffect>());

        Game.Toggle();
        Assert.DoesNotContain(guid, File.ReadAllText(SavedList));
        Assert.NotEqual(Color.green, Game.Entry(0).iconInset.color);
        Assert.Empty(Object.FindObjectsOfType<SkyboxParallaxEffect>());
    }

    [Fact]
    public void SavedSkyboxesComeBackAndMissingOnesAreSkipped()
    {
        Game.NewGame();
        string guid = Game.SkyboxFile("Sky");
        Game.Load();
        Game.Toggle();
        string gone = System.Guid.NewGuid().ToString();
        // Appends a guid with no file to the saved JSON array by rewriting its "]", which relies
        // on that being the only "]" in the file. On reload, only the real skybox comes back,
        // still shown as on.
        File.WriteAllText(SavedList, File.ReadAllText(SavedList).Replace("]", $",\"{gone}\"]"));

        Game.Load();
        Assert.Single(Object.FindObjectsOfType<SkyboxParallaxEffect>());
        Assert.Equal(Color.green, Game.Entry(0).iconInset.color);
    }

    [Fact]
    public void ReloadPicksUpNewFilesAndDropsRemovedOnes()
    {
        Game.NewGame();
        string old = Game.SkyboxFile("Old");
        Game.Load();
        File.Delete(Path.Combine(Game.SkyboxesFolder, "Old.skybox"));
        string added = Game.SkyboxFile("New");

        Game.Click("ReloadButton");
        Engine.RunFrames(1);
        Assert.Equal(1, Items.childCount);
        Assert.Equal("New", Game.Entry(0).title.text);
        // Unpacked copies live in folders named by guid: the removed skybox's folder is deleted,
        // and the new one's bundle is unpacked.
        string unpacked = Path.Combine(Game.Folder, "Cybergrind", "UnpackedSkyboxes");
        Assert.False(Directory.Exists(Path.Combine(unpacked, old)));
        Assert.True(File.Exists(Path.Combine(unpacked, added, "skybox.bundle")));
    }
}
