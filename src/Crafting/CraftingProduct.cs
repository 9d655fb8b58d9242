/*
 * Craftable prefab listing its required educts; Educts wraps the serialized array in a new
 * read-only view on each access.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

using Persistence;

namespace Crafting
{
    public class CraftingProduct : PersistentBehaviour
    {
        [SerializeField] private CraftingEduct[] educts;

        public IReadOnlyCollection<CraftingEduct> Educts => 
            new ReadOnlyCollection<CraftingEduct>(educts);
    }
}
