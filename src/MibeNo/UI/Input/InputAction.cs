/*
 * Invokes a UnityEvent on the frame a configured key goes down, polling the legacy Input class
 * each Update.
 */
using UnityEngine;
using UnityEngine.Events;

namespace MibeNo.UI.Input
{
    public class InputAction : MonoBehaviour
    {
        [SerializeField] private KeyCode key;
        [SerializeField] private UnityEvent onPress;

        private void Update()
        {
            if (UnityEngine.Input.GetKeyDown(key))
            {
                onPress?.Invoke();
            }
        }
    }
}
