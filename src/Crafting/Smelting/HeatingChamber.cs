/*
 * Counts the burning heat sources inside its trigger and reports when heating begins and ends. A
 * non-trigger collider whose parent has a HeatSource adds one to the count if that source is
 * already burning, and the chamber subscribes to the source's start and stop events. Leaving the
 * trigger undoes both. HeatingStart fires when the count goes from 0 to 1, and HeatingStop fires
 * when it returns to 0.
 */
using UnityEngine;
using UnityEngine.Events;

using Crafting.Fire;

namespace Crafting.Smelting
{
    public class HeatingChamber : MonoBehaviour
    {
        [SerializeField] private UnityEvent onHeatingStart;
        [SerializeField] private UnityEvent<uint> onHeatingCountChanged;
        [SerializeField] private UnityEvent onHeatingStop;

        public event System.Action HeatingStart;
        public event System.Action HeatingStop;

        public uint BurningCount { get; private set; }

        private void OnTriggerEnter(Collider other)
        {
            // Trigger colliders are skipped; only a source's solid collider registers it.
            if (other.isTrigger) return;

            if (other.transform.parent && other.transform.parent.TryGetComponent(out HeatSource fire))
            {
                if (fire.IsBurning)
                    IncreaseBurningCount();
                fire.BurningStart += IncreaseBurningCount;

                fire.BurningStop += DecreaseBurningCount;
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.isTrigger) return;

            if (other.transform.parent && other.transform.parent.TryGetComponent(out HeatSource fire))
            {
                if (fire.IsBurning)
                    DecreaseBurningCount();
                fire.BurningStart -= IncreaseBurningCount;

                fire.BurningStop -= DecreaseBurningCount;
            }
        }

        private void IncreaseBurningCount()
        {
            ++BurningCount;
            // The count event fires on every change and before the start events, so listeners see
            // a count of 1 before heating starts.
            onHeatingCountChanged?.Invoke(BurningCount);

            if (BurningCount == 1)
            {
                HeatingStart?.Invoke();
                onHeatingStart?.Invoke();
            }
        }

        private void DecreaseBurningCount()
        {
            --BurningCount;
            onHeatingCountChanged?.Invoke(BurningCount);

            if (BurningCount == 0)
            {
                HeatingStop?.Invoke();
                onHeatingStop?.Invoke();
            }
        }
    }
}
