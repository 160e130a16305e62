// Stand-in for the game (ULTRAKILL): scene loading, the player and cameras, and the arena
// ("Endless", the Cyber Grind) with its grid, lights, fog, doors and space skybox.
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ULTRAKILL.Portal;

/// <summary>
/// In this stub each scene's objects are built in code through Engine.LoadScene; the game's
/// SceneHelper loads the Unity scene of that name instead.
/// </summary>
public static class SceneHelper
{
    public static string CurrentScene { get; private set; }

    /// <summary>Builds the named scene: the arena "Endless", or any other name for a plain level with the player.</summary>
    public static void LoadScene(string name) => Engine.LoadScene(() =>
    {
        CurrentScene = name;
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Directory.GetParent(Application.dataPath).FullName, "Preferences"));
        var player = new GameObject("Player") { tag = "Player" };
        player.AddComponent<Collider>();
        var death = Child(player, "DeathSequence").AddComponent<AudioSource>();
        death.clip = new AudioClip();
        typeof(AudioClip).GetProperty("length").SetValue(death.clip, 2f);
        death.gameObject.AddComponent<DeathSequence>();
        death.gameObject.SetActive(false);
        Set(player.AddComponent<NewMovement>(), "deathSequence", death.GetComponent<DeathSequence>());
        player.AddComponent<PortalAwarePlayerCollider>();
        GameObject main = Child(player, "Main Camera");
        main.tag = "MainCamera";
        main.transform.localPosition = new Vector3(0, 1.5f, 0);
        main.AddComponent<Camera>();
        main.AddComponent<CameraController>();
        Child(main, "Virtual Camera").AddComponent<Camera>().depth = 1;
        var portals = new GameObject("PortalManager").AddComponent<PortalManagerV2>();
        Set(portals, "portalCamera", Child(portals.gameObject, "Portal Camera").AddComponent<Camera>());
        portals.portalCamera.enabled = false;
        new GameObject("PostProcess").AddComponent<PostProcessV2_Handler>();
        var space = new GameObject("SpaceSkybox");
        var fake = Child(space, "Fake Camera").AddComponent<Camera>();
        fake.enabled = false;
        Set(space.AddComponent<SpaceSkybox>(), "fakeCam", fake);
        if (name == "Endless") BuildArena();
    });

    private static void BuildArena()
    {
        var lights = new GameObject("OutdoorLights");
        Child(lights, "Sun").AddComponent<Light>().type = LightType.Directional;
        Light moon = Child(lights, "Moon").AddComponent<Light>();
        moon.type = LightType.Directional;
        moon.intensity = 2f;
        Child(lights, "Lamp").AddComponent<Light>();
        lights.AddComponent<OutdoorLightMaster>();
        new GameObject("FogController").AddComponent<CustomFogController>();
        var floor = new GameObject("Floor") { layer = 8 };
        floor.AddComponent<Collider>().size = new Vector3(100, 1, 100);

        var grid = new GameObject("EndlessGrid").AddComponent<EndlessGrid>();
        grid.gameObject.AddComponent<Collider>().isTrigger = true;
        grid.waveNumberText = Child(Child(Child(grid.gameObject, "ScorePanel"), "Wave"), "WaveNumber").AddComponent<TMP_Text>();
        var door = new GameObject("FinalDoorOpener");
        door.SetActive(false);
        door.AddComponent<FinalDoorOpener>();

        var terminal = new GameObject("Terminal");
        GameObject shop = Child(terminal, "Shop");
        var textures = terminal.AddComponent<CustomTextures>();
        GameObject gridWrapper = Child(shop, "GridWrapper");
        Set(textures, "gridWrapper", gridWrapper);
        foreach (string button in new[] { "skyboxBtn", "gridBtn", "emissionBtn", "fogBtn" })
        {
            GameObject go = Child(shop, button);
            Set(textures, button, go.AddComponent<Button>());
            go.AddComponent<ShopButton>().toDeactivate = new[] { gridWrapper };
        }
        shop.transform.Find("gridBtn").GetComponent<ShopButton>().toActivate = new[] { gridWrapper };
        Set(textures, "skyMaterial", new Material { name = "Sky" });
        Set(textures, "gridMaterials", new[] { new Material { name = "Base" }, new Material { name = "Top" }, new Material { name = "TopRow" } });
        Child(Child(Child(terminal, "Settings"), "Logic"), "Themes").transform.parent.parent.gameObject.AddComponent<CyberGrindSettingsNavigator>();
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    private static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
}

public class DeathSequence : MonoBehaviour
{
}

public class NewMovement : MonoSingleton<NewMovement>
{
    public DeathSequence deathSequence;
    private PortalAwarePlayerCollider portalAwareCollider;

    protected override void Awake()
    {
        base.Awake();
        portalAwareCollider = GetComponent<PortalAwarePlayerCollider>();
    }
}

public class CameraController : MonoSingleton<CameraController>
{
    public Camera cam;

    private void Start() => cam = GetComponent<Camera>();

    /// <summary>
    /// Empty in this stub; the game's CameraController turns the camera from the player's look
    /// input.
    /// </summary>
    private void LateUpdate()
    {
    }
}

public class OutdoorLightMaster : MonoSingleton<OutdoorLightMaster>
{
}

/// <summary>The arena's waves: the player entering the trigger starts the first wave.</summary>
public class EndlessGrid : MonoBehaviour
{
    public TMP_Text waveNumberText;
    private int currentWave;

    private void Start() => waveNumberText.text = "0";

    public void NextWave() => waveNumberText.text = (++currentWave).ToString();

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && currentWave == 0) NextWave();
    }
}

public class FinalDoorOpener : MonoBehaviour
{
    private void OnEnable()
    {
    }
}

/// <summary>The arena's fog settings, applied to the render settings.</summary>
public class CustomFogController : MonoSingleton<CustomFogController>
{
    private float redAmount = 0.5f;
    private float greenAmount = 0.5f;
    private float blueAmount = 0.5f;
    private float startDistance = 100f;
    private float endDistance = 400f;
    private bool levelStarted;
    private bool fogEnabled = true;
    private bool fogDisabled => !fogEnabled;

    private void Start()
    {
        levelStarted = true;
        ResetValues();
    }

    public void SetState(bool state)
    {
        fogEnabled = state;
        Apply();
    }

    public void UpdateColor() => Apply();

    public void SetFogStartDistance(float value)
    {
        startDistance = value;
        Apply();
    }

    public void SetFogEndDistance(float value)
    {
        endDistance = value;
        Apply();
    }

    public void SetPreset(int preset)
    {
        redAmount = greenAmount = blueAmount = preset / 10f;
        Apply();
    }

    public void ResetValues()
    {
        redAmount = greenAmount = blueAmount = 0.5f;
        Apply();
    }

    private void Apply()
    {
        RenderSettings.fog = !fogDisabled;
        RenderSettings.fogColor = new Color(redAmount, greenAmount, blueAmount);
        RenderSettings.fogStartDistance = startDistance;
        RenderSettings.fogEndDistance = endDistance;
    }
}

/// <summary>Renders the space layer into the sky texture from the player camera's angle each frame.</summary>
public class SpaceSkybox : MonoBehaviour
{
    public const int SpaceLayerMask = 1 << 20;
    private Camera playerCam;
    private Camera fakeCam;
    private CameraController cc;
    private RenderTexture skybox;

    private void OnEnable()
    {
        cc = MonoSingleton<CameraController>.Instance;
        skybox = new RenderTexture();
    }

    private void LateUpdate() => UpdateCamera(null);

    public void UpdateCamera(Camera cam)
    {
        playerCam = cam != null ? cam : cc.cam;
        if (playerCam == null) return;
        fakeCam.transform.rotation = playerCam.transform.rotation;
        fakeCam.cullingMask = SpaceLayerMask;
        fakeCam.fieldOfView = playerCam.fieldOfView;
        fakeCam.targetTexture = skybox;
        fakeCam.Render();
    }
}

/// <summary>Post-processing: render targets shared by the cameras, prepared before each camera renders.</summary>
public class PostProcessV2_Handler : MonoSingleton<PostProcessV2_Handler>
{
    public Camera mainCam;
    private RenderBuffer[] buffers;
    private RenderTexture depthBuffer;
    private Material screenNormal;
    private bool reinitializeTextures = true;
    private Camera preparedCamera;

    private void Start() => mainCam = MonoSingleton<CameraController>.Instance.cam;
    private void OnEnable() => Camera.onPreRender += OnPreRenderCallback;
    private void OnDisable() => Camera.onPreRender -= OnPreRenderCallback;

    public void SetupRTs()
    {
        buffers = new[] { new RenderTexture().colorBuffer };
        depthBuffer = new RenderTexture();
        screenNormal = new Material();
        reinitializeTextures = false;
        mainCam.SetTargetBuffers(buffers, depthBuffer.depthBuffer);
    }

    public void OnPreRenderCallback(Camera cam)
    {
        if (cam == null || mainCam == null) return;
        if (reinitializeTextures) SetupRTs();
        preparedCamera = cam;
        screenNormal.SetTexture("_CameraNormals", depthBuffer);
    }
}
