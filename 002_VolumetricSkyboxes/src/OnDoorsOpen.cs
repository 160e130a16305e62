/*
 * Component whose Execute fires the onSceneLoad UnityEvent if set; priority stores an
 * Inspector-clamped 0–1000 value that Execute itself never reads.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace VolumetricSkyboxes
{
    [Serializable]
    public class OnDoorsOpen : MonoBehaviour
    {
        [Tooltip("Lower priority events are invoked first")][Range(0, 1000)]
        public int priority;
        public UnityEvent onSceneLoad;

        public void Execute()
        {
            onSceneLoad?.Invoke();
        }
    }
}
