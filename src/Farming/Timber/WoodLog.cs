/*
 * Caches the required capsule collider in Awake and exposes it read-only.
 */
using UnityEngine;

namespace Farming.Timber
{
    [RequireComponent(typeof(CapsuleCollider))]
    public class WoodLog : MonoBehaviour
    {
        public CapsuleCollider Capsule { get; private set; }

        private void Awake()
        {
            Capsule = GetComponent<CapsuleCollider>();
        }
    }
}
