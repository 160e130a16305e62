/*
 * Drives the directional lights under the outdoor light master from either the player's colour and
 * intensity sliders or the lighting stored in the active skybox. Awake records each light's
 * starting intensity and loads the saved slider values; Start pushes them into the UI and
 * subscribes to skybox list changes. Every setter and every list change goes through
 * UpdateLightingSettings, which picks the colour source, applies it to the lights and the preview
 * image, and writes the slider values back to local prefs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VolumetricSkyboxes.UI;
using VolumetricSkyboxes.Utils;

namespace VolumetricSkyboxes.Components;

public class ArenaLightingManager : MonoBehaviour {
  [SerializeField] public Image colorImage;
  [SerializeField] private Slider redSlider;
  [SerializeField] private Slider greenSlider;
  [SerializeField] private Slider blueSlider;
  [SerializeField] private Slider intensitySlider;
  [SerializeField] private ControllerPointerToggle overrideLightingToggle;

  /// <summary>
  /// Pairs each directional light with the intensity it had in Awake, so later changes scale that
  /// base value instead of compounding on the current one.
  /// </summary>
  private List<(Light light, float intensity)> _lights;
  private OutdoorLightMaster _olm;
  private PrefsManager _prefsManager;
  private VolumetricSkyboxesManager _manager;
  /// <summary>
  /// Last loaded skybox that asks for custom lighting, or null when none does.
  /// </summary>
  private VolumetricSkyboxContainer _lightingSource;
  private float intensityAmount;
  private float redAmount;
  private float greenAmount;
  private float blueAmount;
  private bool skyboxesOverrideLighting;
  private bool skyboxesOverridePanorama;

  private void Awake() {
    _olm = MonoSingleton<OutdoorLightMaster>.Instance;
    _prefsManager = MonoSingleton<PrefsManager>.Instance;
    _manager = MonoSingleton<VolumetricSkyboxesManager>.Instance;
    _lights = _olm.gameObject.GetComponentsInChildren<Light>().Where(light => light.type == LightType.Directional)
      .Select(light => (light, light.intensity)).ToList();
    // Saved values default to white at full intensity with skybox lighting enabled.
    intensityAmount = _prefsManager.GetFloatLocal("cyberGrind.volumetricSkyboxes.arenaLighting.intensity", 1f);
    redAmount = _prefsManager.GetFloatLocal("cyberGrind.volumetricSkyboxes.arenaLighting.r", 1f);
    greenAmount = _prefsManager.GetFloatLocal("cyberGrind.volumetricSkyboxes.arenaLighting.g", 1f);
    blueAmount = _prefsManager.GetFloatLocal("cyberGrind.volumetricSkyboxes.arenaLighting.b", 1f);
    skyboxesOverrideLighting =
      _prefsManager.GetBoolLocal("cyberGrind.volumetricSkyboxes.arenaLighting.useSkyboxesLighting", true);
  }

  private void Start() {
    redSlider.value = redAmount;
    greenSlider.value = greenAmount;
    blueSlider.value = blueAmount;
    intensitySlider.value = intensityAmount;
    // The listener is added only after isOn is set, so this assignment cannot reach
    // SetUseSkyboxLighting through it.
    overrideLightingToggle.isOn = skyboxesOverrideLighting;
    overrideLightingToggle.onValueChanged.AddListener(SetUseSkyboxLighting);
    _manager.OnSkyboxesListChanged += SkyboxesListChanged;
    // Runs once by hand so a skybox that is already loaded takes effect before any list change
    // fires.
    SkyboxesListChanged(_manager.Skyboxes);
    UpdateLightingSettings();
  }

  private void OnDestroy() {
    _manager.OnSkyboxesListChanged -= SkyboxesListChanged;
  }

  public void SetRed(float amount) {
    redAmount = amount;
    UpdateLightingSettings();
  }

  public void SetGreen(float amount) {
    greenAmount = amount;
    UpdateLightingSettings();
  }

  public void SetBlue(float amount) {
    blueAmount = amount;
    UpdateLightingSettings();
  }

  public void SetIntensity(float amount) {
    intensityAmount = amount;
    UpdateLightingSettings();
  }

  public void SetUseSkyboxLighting(bool value) {
    skyboxesOverrideLighting = value;
    UpdateLightingSettings();
  }

  private void UpdateLightingSettings() {
    Color lightColor;
    float lightIntensity;

    // With the toggle on but no lighting skybox loaded, the slider values are used instead.
    if (skyboxesOverrideLighting && _lightingSource != null) {
      lightColor = _lightingSource.Data.lightingColor;
      lightIntensity = _lightingSource.Data.lightingIntensity;
    }
    else {
      lightColor = new Color(redAmount, greenAmount, blueAmount);
      lightIntensity = intensityAmount;
    }

    foreach (var (light, intensity) in _lights) {
      light.color = lightColor;
      // The base intensity is multiplied by the chosen factor: a light that started at 2 with the
      // slider at 0.5 ends at 1.
      light.intensity = intensity * lightIntensity;
      // The preview image is recoloured inside the loop, so it only follows the lights when at
      // least one directional light was found.
      colorImage.color = lightColor;
    }

    // The slider values are saved even while skybox lighting is in use, so turning the toggle off
    // restores the player's own settings.
    _prefsManager.SetFloatLocal("cyberGrind.volumetricSkyboxes.arenaLighting.intensity", intensityAmount);
    _prefsManager.SetFloatLocal("cyberGrind.volumetricSkyboxes.arenaLighting.r", redAmount);
    _prefsManager.SetFloatLocal("cyberGrind.volumetricSkyboxes.arenaLighting.g", greenAmount);
    _prefsManager.SetFloatLocal("cyberGrind.volumetricSkyboxes.arenaLighting.b", blueAmount);
    _prefsManager.SetBoolLocal("cyberGrind.volumetricSkyboxes.arenaLighting.useSkyboxesLighting",
      skyboxesOverrideLighting);
  }

  private void SkyboxesListChanged(ICollection<VolumetricSkyboxContainer> containers) {
    // The last matching container wins when several skyboxes define lighting.
    _lightingSource = containers.LastOrDefault(t => t.Data.customLighting);
    UpdateLightingSettings();
  }
}
