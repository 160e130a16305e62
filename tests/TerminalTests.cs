/*
 * Checks the arena terminal: the browse and settings panels and their tabs, the invite button,
 * addressable loading, the lighting sliders and the settings toggles. It also checks how the
 * skybox's panorama, grid texture and lighting override the arena's. Settings are checked again
 * after a scene reload to show they are kept.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;
using VolumetricSkyboxes.Assets;
using VolumetricSkyboxes.Components;
using VolumetricSkyboxes.UI;
using VolumetricSkyboxes.Utils;
using Xunit;

public class TerminalTests
{
    /// <summary>
    /// Skybox data fields that swap in the panorama and base grid texture from TextureAssets (ids 7
    /// and 8) and set blue lighting at intensity 0.25.
    /// </summary>
    private static readonly string Textures = """
        , "skyboxMaterial": { "ref": 7 }, "baseGridTexture": { "ref": 8 }, "customLighting": true,
        "lightingColor": { "r": 0, "g": 0, "b": 1, "a": 1 }, "lightingIntensity": 0.25
        """;

    private const string TextureAssets = """, { "id": 7, "type": "Material", "name": "SkyMat" }, { "id": 8, "type": "Texture2D", "name": "Base" }""";

    /// <summary>
    /// Presses a settings toggle through the ControllerPointer on the same object as the named
    /// ControllerPointerToggle.
    /// </summary>
    private static void Press(string toggle) => Game.Find<ControllerPointerToggle>(toggle).GetComponent<ControllerPointer>().OnPressed.Invoke();
    private static Material[] GridMaterials => Game.Find<CustomTextures>().GetPrivate<Material[]>("gridMaterials");

    /// <summary>
    /// Static fields keyed by AddressableAsset, which AssetsManager fills from the registered
    /// assets.
    /// </summary>
    private static class Holder
    {
        [AddressableAsset("tests/prefab", typeof(GameObject))]
        public static GameObject Prefab;
        [AddressableAsset("tests/material", typeof(Material))]
        public static Material Material;
    }

    [Fact]
    public void PanelsMoveIntoTheTerminalAndFollowTheTabs()
    {
        Game.NewGame();
        Game.Load();
        GameObject lower = Game.Named("LowerPanel"), browse = Game.Named("BrowsePanel"), settings = Game.Named("SettingsPanel");
        GameObject grid = Game.Named("GridWrapper");
        // The browser's lower panel sits under the same parent as the arena's grid panel, and the
        // tab buttons switch between them.
        Assert.Same(grid.transform.parent, lower.transform.parent);

        Game.Click("skyboxBtn");
        Assert.True(lower.activeSelf);
        Game.Click("ShowVolumetricSkyboxes");
        Assert.Equal((true, false), (browse.activeSelf, grid.activeSelf));
        Game.Click("SettingsButton");
        Assert.Equal((false, true), (browse.activeSelf, settings.activeSelf));
        Game.Click("gridBtn");
        Assert.Equal((false, false, true), (lower.activeSelf, settings.activeSelf, grid.activeSelf));
    }

    [Fact]
    public void InviteButtonOpensTheInvite()
    {
        Game.NewGame();
        Game.Load();
        Game.Click("InviteButton");
        Assert.Contains("https://discord.gg/example", Application.OpenedUrls);
    }

    [Fact]
    public void RegisteredAddressablesFillMarkedFieldsOnceLoaded()
    {
        var prefab = new GameObject("Prefab");
        var material = new Material();
        Addressables.Register("tests/prefab", prefab);
        Addressables.Register("tests/material", material);
        AssetsManager.Instance.RegisterPrefabs(typeof(Holder).Assembly);
        Assert.Null(Holder.Prefab);
        // The fields stay null right after registering and are filled only once a frame has run.
        Engine.RunFrames(1);
        Assert.Equal((prefab, material), (Holder.Prefab, Holder.Material));
    }

    [Fact]
    public void LightingSlidersTintDirectionalLightsPersistAndYieldToSkyboxLighting()
    {
        Game.NewGame();
        Game.SkyboxFile("Sky", data: Textures, assets: TextureAssets);
        Game.Load();
        // With no skybox on, the red slider at 0.5 tints Moon, while Lamp keeps white at intensity
        // 1.
        Game.Find<UnityEngine.UI.Slider>("RedSlider").value = 0.5f;
        Game.Find<UnityEngine.UI.Slider>("IntensitySlider").value = 0.5f;
        Light sun = Game.Find<Light>("Sun"), moon = Game.Find<Light>("Moon"), lamp = Game.Find<Light>("Lamp");
        Assert.Equal((new Color(0.5f, 1, 1), 1f), (moon.color, moon.intensity));
        Assert.Equal((Color.white, 1f), (lamp.color, lamp.intensity));

        // After a reload, the slider keeps 0.5, and Sun is fetched again because the scene's
        // lights are new. Switching the skybox on applies its blue 0.25 lighting, and the override
        // toggle restores the slider values.
        Game.Load();
        Assert.Equal(0.5f, Game.Find<UnityEngine.UI.Slider>("RedSlider").value);
        sun = Game.Find<Light>("Sun");
        Game.Toggle();
        Assert.Equal((new Color(0, 0, 1), 0.25f), (sun.color, sun.intensity));
        Game.Click("SettingsButton");
        Press("OverrideLightingToggle");
        Assert.Equal((new Color(0.5f, 1, 1), 0.5f), (sun.color, sun.intensity));
    }

    [Fact]
    public void SkyboxPanoramaAndGridTexturesReplaceTheArenasUntilRemoved()
    {
        Game.NewGame();
        Game.SkyboxFile("Sky", data: Textures, assets: TextureAssets);
        Game.Load();
        Material sky = RenderSettings.skybox;
        // Grid material 0 takes the skybox's base texture, while material 1 keeps the arena's.
        Texture original = GridMaterials[1].mainTexture;
        Game.Toggle();
        Assert.Equal(("SkyMat", "Base"), (RenderSettings.skybox.name, GridMaterials[0].mainTexture.name));
        Assert.Same(original, GridMaterials[1].mainTexture);

        // A texture picked while the skybox is on, put straight into the private cache with edit
        // mode 1, does not show yet. Removing the skybox brings back the arena's panorama and
        // shows the picked texture.
        var mine = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        CustomTextures textures = Game.Find<CustomTextures>();
        textures.GetPrivate<Dictionary<string, Texture2D>>("imageCache")["mine"] = mine;
        HarmonyLib.Traverse.Create(textures).Field("currentEditMode").SetValue(1);
        textures.SetTexture("mine");
        Assert.Equal("Base", GridMaterials[0].mainTexture.name);

        Game.Toggle();
        Assert.Equal((sky, mine), (RenderSettings.skybox, GridMaterials[0].mainTexture));
    }

    [Fact]
    public void SettingsTogglesPersistAndTakeEffect()
    {
        Game.NewGame();
        Game.SkyboxFile("Sky", data: Textures, assets: TextureAssets);
        Game.Load();
        Game.Toggle();
        Game.Click("SettingsButton");
        // Turning panorama and grid textures off keeps the arena's own ones even with the skybox
        // on. Muting drives SkyboxesVolume below -79, and hiding keeps the score panel off when
        // the arena starts. After a reload, mute and hide read on and the other two read off.
        Press("SkyboxPanoramaToggle");
        Press("GridTexturesToggle");
        Press("MuteSoundsToggle");
        Press("HideScorePanelToggle");
        Assert.Equal("Sky", RenderSettings.skybox.name);
        Assert.NotEqual("Base", GridMaterials[0].mainTexture?.name);
        AudioMixer mixer = VolumetricSkyboxesBootstrap.Instance.skyboxesSound;
        Assert.True(mixer.GetFloat("SkyboxesVolume", out float volume) && volume < -79);

        Game.Load();
        Game.Click("SettingsButton");
        foreach (string toggle in new[] { "SkyboxPanoramaToggle", "GridTexturesToggle", "MuteSoundsToggle", "HideScorePanelToggle" })
            Assert.Equal(toggle.StartsWith("Mute") || toggle.StartsWith("Hide"), Game.Find<ControllerPointerToggle>(toggle).isOn);
        Assert.True(mixer.GetFloat("SkyboxesVolume", out volume) && volume < -79);
        Game.Find<EndlessGrid>().SendMessage("OnTriggerEnter", Game.Find<Collider>("Player"));
        Assert.False(Game.Named("ScorePanel").activeSelf);
    }
}
