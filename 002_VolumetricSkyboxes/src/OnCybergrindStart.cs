/*
 * Component whose Execute method fires the Inspector-assigned onCybergrindStart UnityEvent, doing
 * nothing when it is null.
 */
using UnityEngine;
using UnityEngine.Events;

namespace VolumetricSkyboxes
{
    public class OnCybergrindStart : MonoBehaviour
    {
        public UnityEvent onCybergrindStart;

        public void Execute()
        {
            onCybergrindStart?.Invoke();
        }
    }
}
