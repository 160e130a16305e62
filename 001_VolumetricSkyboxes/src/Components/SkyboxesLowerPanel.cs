/*
 * Holds the lower panel's buttons so the bootstrap can wire them, and opens a fixed web page on
 * request.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VolumetricSkyboxes.Components;

public class SkyboxesLowerPanel : MonoBehaviour {
  [SerializeField] public Button showVolumetricSkyboxes;
  [SerializeField] public GameObject buttonsGroup;
  [SerializeField] public Button settingsBtn;

  public void ShowDiscordInvite() {
    // Opens the address in the system's default handler through Application.OpenURL.
    Application.OpenURL("https://discord.gg/example");
  }
}
