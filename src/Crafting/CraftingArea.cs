/*
 * Crafts a product when a hammer head strikes inside the trigger volume. A collision counts only
 * if it comes from a CraftingHammer that reports a head hit, at a contact point within the trigger
 * bounds. Each such hit collects every PersistentObject whose rigidbody overlaps the trigger box
 * and groups them by asset GUID. Products are then tried in array order. The first one whose educt
 * list is matched is requested from the pool at the output transform, its educts are deactivated
 * and onCraft fires.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using Persistence;
using Pooling;

namespace Crafting
{
    public class CraftingArea : MonoBehaviour
    {
        [SerializeField] private Collider trigger;
        [SerializeField] private Transform productOutput;
        [SerializeField] private CraftingProduct[] products;
        [SerializeField] private UnityEvent onCraft;

        private void OnCollisionEnter(Collision collision)
        {
            if (!collision.rigidbody)
                return;

            CraftingHammer hammer = collision.rigidbody.GetComponent<CraftingHammer>();
            // Only the first contact point is tested, so a hit that touches the trigger from just
            // outside its bounds crafts nothing.
            if (hammer && hammer.HasCollidedWithHead(collision) && trigger.bounds.Contains(collision.contacts[0].point))
                TryCraft();
        }

        private void TryCraft()
        {
            var educts = GetAvailableEducts();

            foreach (var product in products)
            {
                if (TryRemoveNeededEducts(product, educts))
                {
                    ObjectPool.RequestInstance(product.AssetGuid, productOutput.position, productOutput.rotation);
                    onCraft?.Invoke();
                    break;
                }
            }
        }

        private ILookup<string, PersistentObject> GetAvailableEducts()
        {
            Bounds bounds = trigger.bounds;
            // Distinct collapses a rigidbody with several colliders in the box into one entry, so
            // each object counts once toward an amount.
            return Physics.OverlapBox(bounds.center, bounds.extents)
                .Where(collider => collider.attachedRigidbody)
                .Select(collider => collider.attachedRigidbody.GetComponent<PersistentObject>())
                .Where(po => po)
                .Distinct()
                .ToLookup(po => po.AssetGuid);
        }

        private static bool TryRemoveNeededEducts(
            CraftingProduct product,
            ILookup<string, PersistentObject> availableEducts)
        {
            var educts = new List<PersistentObject>();
            foreach (var neededEduct in product.Educts)
            {
                int count = neededEduct.Amount;
                string guid = neededEduct.Prefab.AssetGuid;
                var eductsOfType = availableEducts[guid].ToArray();
                
                // The count must match exactly: with an Amount of 2, finding 3 objects of that
                // GUID fails just as finding 1 does.
                if (eductsOfType.Length != count)
                    return false;

                educts.AddRange(eductsOfType);
            }

            // Educts are deactivated only after every requirement has matched, so a partial match
            // leaves the scene unchanged.
            foreach (var educt in educts)
                educt.gameObject.SetActive(false);
            return true;
        }
    }
}
