/*
 * Asset, created from the asset menu, that lists which prefabs get a pool and how large.
 * ObjectPool.Initialize reads Configurations, which wraps the serialized array in a new read-only
 * view on each access.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Pooling {
    [CreateAssetMenu(menuName = "Object Pool Atlas")]
    public class ObjectPoolAtlas : ScriptableObject {
        #region Constants

        private const string PrefabPath = "Assets/Prefabs/";

        #endregion

        #region Fields

        [SerializeField] private ObjectPoolConfiguration[] configurations;
        [SerializeField] private int defaultCount = 100;

        #endregion

        #region Properties

        public int DefaultCount => defaultCount;
        public IReadOnlyCollection<ObjectPoolConfiguration> Configurations => new ReadOnlyCollection<ObjectPoolConfiguration>(configurations);

        #endregion
    }
}
