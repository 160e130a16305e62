/*
 * Moves the skybox browser, lighting and settings panels into the game's existing Cyber Grind shop
 * and settings screens and wires them into its tab buttons. Setup reads the shop's private fields
 * by name, reparents the panels, hides them, and adds them to the other shop buttons' deactivate
 * lists so switching tabs closes them. It then attaches click handlers that toggle the browser and
 * settings views against the default grid, creates the portal helper object and applies the saved
 * mute setting.
 */
using System.Linq;
using ULTRAKILL.Portal;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using VolumetricSkyboxes.Utils;

namespace VolumetricSkyboxes.Components;

[ConfigureSingleton(SingletonFlags.PersistAutoInstance)]
public class VolumetricSkyboxesBootstrap : MonoSingleton<VolumetricSkyboxesBootstrap> {
  [SerializeField] public GameObject browsePanel;
  [SerializeField] public VolumetricSkyboxesBrowser skyboxesBrowser;
  [SerializeField] public ArenaLightingManager arenaLightingManager;
  [SerializeField] public VolumetricSkyboxesCredits credits;
  [SerializeField] public GameObject settingsPanel;
  [SerializeField] public GameObject lowerPanel;
  [SerializeField] public GameObject portalsHack;
  [SerializeField] public AudioMixer skyboxesSound;
  [SerializeField] public AudioMixerGroup skyboxesMixerGroup;

  protected void Awake() {
    // Each call to Setup appends to the button arrays and adds click listeners again, so repeated
    // calls stack them.
    Setup();
  }

  public void Setup() {
    CustomTextures customTextures = FindObjectOfType<CustomTextures>(true);
    GameObject defaultGridWrapper = customTextures.GetPrivate<GameObject>("gridWrapper");
    ShopButton skyboxButton = customTextures.GetPrivate<Button>("skyboxBtn").gameObject.GetComponent<ShopButton>();
    Transform shopWrapper = defaultGridWrapper.transform.parent;
    Transform settingsThemes = FindObjectOfType<CyberGrindSettingsNavigator>().transform.Find("Logic/Themes");
    // These two go into the settings themes area and keep their world position, while the three
    // shop panels below are reparented with false so they keep their local layout.
    skyboxesBrowser.transform.parent = settingsThemes;
    arenaLightingManager.transform.parent = settingsThemes;
    browsePanel.transform.SetParent(shopWrapper, false);
    lowerPanel.transform.SetParent(shopWrapper, false);
    settingsPanel.transform.SetParent(shopWrapper, false);
    var panel = lowerPanel.GetComponent<SkyboxesLowerPanel>();
    browsePanel.SetActive(false);
    lowerPanel.SetActive(false);
    settingsPanel.SetActive(false);

    foreach (string shopBtn in new[] { "gridBtn", "emissionBtn", "fogBtn" }) {
      ShopButton other = customTextures.GetPrivate<Button>(shopBtn).gameObject.GetComponent<ShopButton>();

      other.toDeactivate = other.toDeactivate.Concat(new[] { browsePanel, lowerPanel, settingsPanel }).ToArray();
    }

    // The skybox tab only shows the lower panel; the browser and settings stay hidden until their
    // buttons are clicked.
    skyboxButton.toActivate = skyboxButton.toActivate.Concat(new[] { lowerPanel }).ToArray();

    panel.showVolumetricSkyboxes.onClick.AddListener(() => {
      bool setActive = !browsePanel.activeSelf;

      browsePanel.SetActive(setActive);
      panel.buttonsGroup.SetActive(setActive);
      // The grid is checked against the settings panel before that panel is closed, so it comes
      // back only when the browser closes while settings were not open.
      defaultGridWrapper.SetActive(!setActive && !settingsPanel.activeSelf);
      settingsPanel.SetActive(false);
    });

    // Opening settings hides both the browser and the default grid but leaves the button group as
    // it is.
    panel.settingsBtn.onClick.AddListener(() => {
      browsePanel.SetActive(false);
      defaultGridWrapper.SetActive(false);
      settingsPanel.SetActive(true);
    });
    
    Instantiate(portalsHack);
    ApplyMuteSetting();
  }

  /// <summary>
  /// Silences the skyboxes' mixer while the mute setting is on.
  /// </summary>
  public void ApplyMuteSetting() {
    bool muted = PrefsManager.Instance.GetBoolLocal("cyberGrind.volumetricSkyboxes.muteSounds");
    // -80 dB is the mixer's lowest level and silences the group, while 0 dB leaves it
    // unattenuated.
    skyboxesSound.SetFloat("SkyboxesVolume", muted ? -80f : 0f);
  }
}
