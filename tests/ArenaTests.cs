/*
 * Runs whole skybox scenarios in the arena through the Game helper. Spawn writes a skybox whose
 * prefab children come from Parts, loads the Endless scene and switches the skybox on. Each test
 * then checks the spawned object, the background camera, portals, fog, lights or patched game
 * code, and several reload "Level 0-1" to show the behaviour stays out of normal levels.
 * Engine.RunFrames runs between a change and its check so per-frame updates have happened.
 */
using System.Linq;
using Randomness;
using ULTRAKILL.Portal;
using UnityEngine;
using VolumetricSkyboxes;
using VolumetricSkyboxes.Components;
using VolumetricSkyboxes.Utils;
using Xunit;

public class ArenaTests
{
    /// <summary>
    /// Spliced after the ArenaAnchor inside the prefab, hence the leading commas. Each "ref" points
    /// at the object with that id: 5 is the Exit transform, and 6 is the asset in SpawnedAsset,
    /// which therefore enters the scene only through the Spawner. Glow's cullingMask is the int
    /// with only bit 31 set, matching its layer 31.
    /// </summary>
    private const string Parts = """
        , { "type": "GameObject", "name": "Hazard", "components": [ { "type": "Collider" }, { "type": "HurtZone" },
            { "type": "MeshRenderer", "fields": { "isPartOfStaticBatch": true } } ] }
        , { "type": "GameObject", "name": "Sound", "components": [ { "type": "AudioSource" } ] }
        , { "type": "GameObject", "name": "Glow", "layer": 31, "components": [ { "type": "Light", "fields": { "cullingMask": -2147483648 } } ] }
        , { "type": "GameObject", "name": "Lamp", "components": [ { "type": "Light" } ] }
        , { "type": "GameObject", "name": "Portal", "position": { "x": 0, "y": 1.5, "z": 5 },
            "components": [ { "type": "ULTRAKILL.Portal.Portal", "fields": { "exit": { "ref": 5 } } } ] }
        , { "type": "GameObject", "name": "Exit", "position": { "x": 100, "y": 0, "z": 0 }, "components": [ { "id": 5, "type": "Transform" } ] }
        , { "type": "GameObject", "name": "Platform", "components": [ { "type": "MovingPlatform", "fields": { "points": [ { "x": 0, "y": 0, "z": 0 } ] } } ] }
        , { "type": "GameObject", "name": "Spawner", "components": [ { "type": "Randomness.RandomInstantiate", "fields": { "objects": [ { "ref": 6 } ] } } ] }
        """;

    private const string SpawnedAsset = """, { "id": 6, "type": "GameObject", "name": "Spawned", "components": [ { "type": "AudioSource" } ] }""";

    /// <summary>
    /// Starts a new game folder, writes one skybox, loads the arena and turns the first browser
    /// entry on; the default data sets a parallax coefficient of 1. Returns the skybox root, the
    /// object carrying SkyboxParallaxEffect.
    /// </summary>
    private static GameObject Spawn(string data = ", \"ParallaxCoefficient\": 1", string anchor = "0")
    {
        Game.NewGame();
        Game.SkyboxFile("Sky", Parts, data, SpawnedAsset, anchor: anchor);
        Game.Load();
        Game.Toggle();
        return Game.Find<SkyboxParallaxEffect>().gameObject;
    }

    private static Camera Background => Game.Find<BackgroundCamera>().camera;

    [Fact]
    public void PipelineAlignsStripsSanitizesAndMovesToBackground()
    {
        // With the ArenaAnchor at x 4, the root is expected at x -4, and the anchor object itself
        // is gone.
        GameObject sky = Spawn(", \"ParallaxCoefficient\": 0.5", anchor: "4");

        Assert.Null(sky.transform.Find("ArenaAnchor"));
        Assert.Equal(new Vector3(-4, -11.75f, -30), sky.transform.position);
        GameObject hazard = sky.transform.Find("Hazard").gameObject;
        Assert.Null(hazard.GetComponent<Collider>());
        Assert.Null(hazard.GetComponent<HurtZone>());
        Assert.Null(hazard.GetComponent<MeshRenderer>());
        Portal portal = sky.GetComponentInChildren<Portal>();
        Assert.Equal((PortalTravellerFlags.PlayerCopy, true), (portal.entryTravelFlags, portal.passThroughNonTraversals));
        Assert.Equal(0.5f, sky.GetComponent<SkyboxParallaxEffect>().parallaxCoefficient);
        // Audio in the skybox goes to the bootstrap's skybox mixer group, the one the mute setting
        // in TerminalTests silences.
        Assert.Same(VolumetricSkyboxesBootstrap.Instance.skyboxesMixerGroup, sky.GetComponentInChildren<AudioSource>().outputAudioMixerGroup);
        // Hazard moves to the sandbox-grabbable layer and Glow to the special lighting layer;
        // Glow's light then lights only that layer, and Lamp's gets the sandbox-grabbable mask.
        Assert.Equal((RenderingUtils.SandboxGrabbableLayer, RenderingUtils.SpecialLightingLayer),
            (hazard.layer, sky.transform.Find("Glow").gameObject.layer));
        Assert.Equal((RenderingUtils.SpecialLightingLayerMask, RenderingUtils.SandboxGrabbableMask),
            (sky.transform.Find("Glow").GetComponent<Light>().cullingMask, sky.transform.Find("Lamp").GetComponent<Light>().cullingMask));
    }

    [Fact]
    public void ParallaxFollowsTheCameraAndShiftsPlatforms()
    {
        // The player moves 4 along x and the root follows by 3, that is 4 × (1 − 0.25); the
        // platform's stored point shifts by the same 3.
        GameObject sky = Spawn(", \"ParallaxCoefficient\": 0.25");
        Vector3 start = sky.transform.position;
        NewMovement.Instance.transform.position += new Vector3(4, 0, 0);
        Engine.RunFrames(1);

        Assert.Equal(start + new Vector3(3, 0, 0), sky.transform.position);
        Assert.Equal(new Vector3(3, 0, 0), sky.GetComponentInChildren<MovingPlatform>().points[0]);
    }

    [Fact]
    public void BackgroundCameraDrawsBackgroundLayersBehindTheMainCamera()
    {
        // Two skyboxes end up on: Sky from Spawn with clip planes 2 to 5000, then Far with 1 to
        // 9000 after a reload. Far's entry is picked by its title, not its position. The
        // background camera must take Far's planes and, one frame later, the main camera's new
        // field of view.
        Spawn(", \"NearClipPlane\": 2, \"FarClipPlane\": 5000");
        Game.SkyboxFile("Far", data: ", \"NearClipPlane\": 1, \"FarClipPlane\": 9000");
        Game.Click("ReloadButton");
        Engine.RunFrames(1);
        Game.Toggle(Game.Entry(0).title.text == "Far" ? 0 : 1);
        Camera main = CameraController.Instance.cam;
        main.fieldOfView = 90;
        Engine.RunFrames(1);

        // Background is a child of the main camera and renders one depth step before it with only
        // the background layers, which the main camera stops drawing; the main camera clears depth
        // only, so the background's skybox shows behind it.
        Assert.Same(main.transform, Background.transform.parent);
        Assert.Equal((main.depth - 1, RenderingUtils.BackgroundLayersMask, 0), (Background.depth, Background.cullingMask, main.cullingMask & RenderingUtils.BackgroundLayersMask));
        Assert.Equal((90f, 1f, 9000f), (Background.fieldOfView, Background.nearClipPlane, Background.farClipPlane));
        Assert.Equal((CameraClearFlags.Depth, CameraClearFlags.Skybox), (main.clearFlags, Background.clearFlags));
        Assert.Same(Background, VolumetricSkyboxesPlugin.PortalCamera);
    }

    [Fact]
    public void BackgroundCameraRendersWithSkyboxFogAndRestoresArenaFog()
    {
        // The skybox's fog starts at 10 while the arena's controller is set to 123. The callback
        // records each camera's fog start as it begins rendering, or -1 with fog off. Background
        // must see 10, the main camera 123, and 123 must remain in RenderSettings afterwards.
        Spawn(", \"customFog\": true, \"fogColor\": { \"r\": 1, \"g\": 0, \"b\": 0, \"a\": 1 }, \"fogMinimum\": 10, \"fogMaximum\": 20");
        Game.Find<CustomFogController>().SetFogStartDistance(123);
        var seen = new System.Collections.Generic.Dictionary<Camera, float>();
        Camera.CameraCallback record = cam => seen[cam] = RenderSettings.fog ? RenderSettings.fogStartDistance : -1;
        Camera.onPreRender += record;
        Engine.RunFrames(1);
        Camera.onPreRender -= record;

        Assert.Equal((10f, 123f), (seen[Background], seen[CameraController.Instance.cam]));
        Assert.Equal(123f, RenderSettings.fogStartDistance);
    }

    [Fact]
    public void BackgroundCameraTravelsThroughSkyboxPortals()
    {
        GameObject sky = Spawn();
        Engine.RunFrames(2);
        // Moving the player 10 along z is expected to carry the background camera through the
        // portal at z 5, after which the portal manager uses it as its main camera.
        NewMovement.Instance.transform.position += new Vector3(0, 0, 10);
        Engine.RunFrames(1);

        Assert.Equal(new Vector3(-100, 1.5f, 5), sky.transform.position);
        Assert.Same(Background, PortalManagerV2.Instance.mainCamera);
    }

    [Fact]
    public void PortalManagerSkipsTravellersDropsDestroyedPortalsAndClearsPlayerCollider()
    {
        // In the arena, a BackgroundCamera added as a traveller is not kept, the portal destroyed
        // by switching the skybox off is dropped, and the player's portal-aware collider is
        // cleared. In a normal level, the traveller is kept and the collider is set.
        Spawn();
        PortalManagerV2.Instance.AddTraveller(new GameObject().AddComponent<BackgroundCamera>());
        Game.Toggle();
        Engine.RunFrames(1);
        Assert.Empty(PortalManagerV2.Instance.GetPrivate<System.Collections.IList>("travellers"));
        Assert.Empty(PortalManagerV2.Instance.GetPrivate<System.Collections.IList>("portalComponents"));
        Assert.Null(NewMovement.Instance.GetPrivate<object>("portalAwareCollider"));

        Game.Load("Level 0-1");
        PortalManagerV2.Instance.AddTraveller(new GameObject().AddComponent<BackgroundCamera>());
        Assert.Single(PortalManagerV2.Instance.GetPrivate<System.Collections.IList>("travellers"));
        Assert.NotNull(NewMovement.Instance.GetPrivate<object>("portalAwareCollider"));
    }

    [Theory]
    [InlineData("Endless", 0)]
    [InlineData("Level 0-1", 1)]
    public void WeaponRaysGoStraightInTheArena(string scene, int traversals)
    {
        Game.NewGame();
        Game.Load(scene);
        var portal = new GameObject("Portal").AddComponent<Portal>();
        portal.transform.position = new Vector3(0, 10, 5);
        portal.exit = new GameObject("Exit").transform;
        portal.exit.position = new Vector3(50, 10, 0);
        var target = new GameObject("Target").AddComponent<Collider>();
        target.transform.position = new Vector3(50, 10, 20);
        var coin = new GameObject("Coin").AddComponent<Coin>();
        coin.transform.position = new Vector3(0, 10, 0);
        var nailgun = coin.gameObject.AddComponent<Nailgun>();

        coin.ReflectRevolver();
        nailgun.Shoot();
        Assert.Equal((traversals, traversals), (coin.traversals.Length, nailgun.traversals.Length));
        Assert.Equal(traversals == 1, coin.hit.collider == target);
    }

    [Fact]
    public void RenderingPatchesShareTargetsAndUseThePortalCamera()
    {
        // While the background camera begins rendering, the post-processing handler must be
        // prepared for another camera, its colour buffers must be the handler's, and the portal
        // manager must render from it.
        Spawn();
        PostProcessV2_Handler handler = PostProcessV2_Handler.Instance;
        Camera prepared = null;
        Camera.CameraCallback record = cam => { if (cam == Background) prepared = handler.GetPrivate<Camera>("preparedCamera"); };
        Camera.onPreRender += record;
        Engine.RunFrames(1);
        Camera.onPreRender -= record;

        Assert.NotSame(Background, prepared);
        Assert.Same(handler.GetPrivate<RenderBuffer[]>("buffers"), Background.colorBuffers);
        Assert.Same(Background, PortalManagerV2.Instance.GetPrivate<Camera>("preRenderCamera"));
        // The Fake Camera draws the background layers in the arena and the space layer mask in a
        // normal level.
        Assert.Equal(RenderingUtils.BackgroundLayersMask, Game.Find<Camera>("Fake Camera").cullingMask);

        Game.Load("Level 0-1");
        Assert.Equal(SpaceSkybox.SpaceLayerMask, Game.Find<Camera>("Fake Camera").cullingMask);
    }

    [Fact]
    public void SpawnedLightsStayOffBackgroundAndRandomObjectsJoinIt()
    {
        // A Light instantiated while the skybox is on loses the background layers from its mask,
        // while in a normal level it keeps -1, all layers. An object made by the skybox's
        // RandomInstantiate gets the layer and mixer group of the skybox's own children.
        GameObject sky = Spawn();
        var lamp = new GameObject("Lamp").AddComponent<Light>();
        Assert.Equal(~RenderingUtils.BackgroundLayersMask, Object.Instantiate(lamp, Vector3.zero, Quaternion.identity).cullingMask);
        sky.GetComponentInChildren<RandomInstantiate>().PerformTheAction();
        GameObject created = sky.GetComponentInChildren<RandomInstantiate>().GetPrivate<System.Collections.Generic.List<GameObject>>("createdObjects")[0];
        Assert.Equal(RenderingUtils.SandboxGrabbableLayer, created.layer);
        Assert.Same(VolumetricSkyboxesBootstrap.Instance.skyboxesMixerGroup, created.GetComponent<AudioSource>().outputAudioMixerGroup);

        Game.Load("Level 0-1");
        Assert.Equal(-1, Object.Instantiate(new GameObject("Lamp").AddComponent<Light>(), Vector3.zero, Quaternion.identity).cullingMask);
    }
}
