/*
 * Holds references to the UI parts of one skybox entry in the browser list.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VolumetricSkyboxes.Components;

public class VolumetricSkyboxEntry : MonoBehaviour {
  public Button button;
  public Image icon;
  public Image iconInset;
  public TMP_Text title;
  public TMP_Text author;
}
