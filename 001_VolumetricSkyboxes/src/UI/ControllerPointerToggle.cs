using UnityEngine.UI;

namespace VolumetricSkyboxes.UI;

/// <summary>
/// A toggle in the terminal: each press of the terminal's pointer on it flips it.
/// </summary>
public class ControllerPointerToggle : Toggle
{
    private void Awake()
    {
        ControllerPointer pointer = GetComponent<ControllerPointer>() ?? gameObject.AddComponent<ControllerPointer>();
        pointer.OnPressed.AddListener(() => isOn = !isOn);
    }
}
