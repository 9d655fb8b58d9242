/*
 * Pauses the editor through Debug.Break when the configured input action is performed; the action
 * is enabled and disabled along with this component.
 */
using UnityEngine;

using UnityEngine.InputSystem;

namespace Debugging
{
    public class Pauser : MonoBehaviour
    {
        [SerializeField] private InputActionProperty pauseActionProperty;

        private void Awake()
        {
            pauseActionProperty.action.performed += _ => Pause();
        }

        private void OnEnable()
        {
            pauseActionProperty.action.Enable();
        }

        private void OnDisable()
        {
            pauseActionProperty.action.Disable();
        }

        private void Pause()
        {
            Debug.Break();
        }
    }
}
