/*
 * Serialized recipe entry that pairs a required count with the persistent prefab whose asset GUID
 * identifies matching objects.
 */
using System;
using UnityEngine;

using Persistence;

namespace Crafting
{
    [Serializable]
    public class CraftingEduct
    {
        [SerializeField] private int amount;
        [SerializeField] private PersistentObject prefab;

        public int Amount => amount;
        public PersistentObject Prefab => prefab;
    }
}
