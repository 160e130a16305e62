/*
 * Binds four menu toggles to locally stored boolean preferences. Each toggle starts from the
 * stored value or its fallback, and every later change is saved and then applied. The panorama,
 * grid-texture and mute toggles trigger the matching refresh on the manager or bootstrap, both at
 * startup and on each change. The score-panel toggle only stores its value.
 */
using System;
using Gravity;
using UnityEngine;
using VolumetricSkyboxes.Utils;
using VolumetricSkyboxes.UI;

namespace VolumetricSkyboxes.Components
{
    public class VolumetricSkyboxesSettings : MonoBehaviour
    {
        [SerializeField]
        public ControllerPointerToggle overrideSkyboxesToggle;
        [SerializeField]
        public ControllerPointerToggle overrideGridTexturesToggle;
        [SerializeField]
        public ControllerPointerToggle muteSoundsToggle;
        [SerializeField]
        public ControllerPointerToggle disableScorePanelToggle;

        private void Awake()
        {
            RegisterToggle(
                "cyberGrind.volumetricSkyboxes.arenaLighting.useSkyboxesPanorama",
                true,
                overrideSkyboxesToggle,
                () => { VolumetricSkyboxesManager.Instance.ChangePanorama(); }
            );

            RegisterToggle(
                "cyberGrind.volumetricSkyboxes.useSkyboxesGridTextures",
                true,
                overrideGridTexturesToggle,
                () => { VolumetricSkyboxesManager.Instance.ChangeGridTextures(); }
            );

            RegisterToggle(
                "cyberGrind.volumetricSkyboxes.muteSounds",
                false,
                muteSoundsToggle,
                () => { VolumetricSkyboxesBootstrap.Instance.ApplyMuteSetting(); }
            );

            RegisterToggle(
                "cyberGrind.volumetricSkyboxes.disableScorePanel",
                false,
                disableScorePanelToggle
            );
        }
        
        /// <summary>
        /// Ties one toggle to one preference key. The post action runs after each saved change and
        /// once immediately, so the current setting takes effect at startup.
        /// </summary>
        private static void RegisterToggle(
            string key,
            bool fallback,
            ControllerPointerToggle toggle,
            Action postAction = null
        )
        {
            // isOn is assigned before the listener is attached, so this initial value is not
            // written back or applied through the listener.
            toggle.isOn = PrefsManager.Instance.GetBoolLocal(key, fallback);

            // Later changes are persisted, then the post action applies them; it also runs once,
            // here, for the stored value.
            toggle.onValueChanged.AddListener((value) => 
            {
                PrefsManager.Instance.SetBoolLocal(key, value);
                postAction?.Invoke();
            });

            postAction?.Invoke();
        }
    }
}
