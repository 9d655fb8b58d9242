/*
 * Ingot prefab naming the ore that smelts into it.
 */
using UnityEngine;

using Persistence;

namespace Crafting.Smelting
{
    public class SmeltingProduct : PersistentBehaviour
    {
        [SerializeField] private Ore educt;

        public Ore Educt => educt;
    }
}
