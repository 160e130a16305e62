/*
 * Component whose Execute fires the onNextWave UnityEvent, skipping the call when the field is
 * null.
 */
using UnityEngine;
using UnityEngine.Events;

namespace VolumetricSkyboxes
{
    public class OnNextWave : MonoBehaviour
    {
        public UnityEvent onNextWave;

        public void Execute()
        {
            onNextWave?.Invoke();
        }
    }
}
