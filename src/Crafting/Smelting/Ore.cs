/*
 * Grabbable ore carrying the time a single burning source needs to smelt it; when smelting starts
 * it becomes unselectable and raises its event.
 */
using UnityEngine;
using UnityEngine.Events;

using Interaction;

namespace Crafting.Smelting
{
    public class Ore : GrabBehaviour 
    {
        [SerializeField] private float smeltDuration;

        [SerializeField] private UnityEvent onSmeltingStart;

        public float SmeltDuration => smeltDuration;

        #region Editor
        private void OnValidate()
        {
            // Keeps the duration positive, since the furnace divides by it.
            if (smeltDuration < Mathf.Epsilon)
                smeltDuration = Mathf.Epsilon;
        }
        #endregion // Editor

        #region Runtime
        public void OnSmeltingStart()
        {
            GrabInteractable.IsSelectable = false;
            onSmeltingStart?.Invoke();
        }
        #endregion // Runtime
    }
}
