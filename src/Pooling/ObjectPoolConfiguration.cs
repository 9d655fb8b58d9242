/*
 * Serializable pair of a PersistentObject prefab and a pool size. ObjectPool.Initialize uses Count
 * as the minimum number of instances in the pool, counting scene objects already present.
 */
using System;
using Persistence;
using UnityEngine;

namespace Pooling {
    [Serializable]
    public class ObjectPoolConfiguration {
        #region Fields
    
        [SerializeField] private PersistentObject prefab;
        [SerializeField] private int count;
    
        #endregion

        #region Properties

        public PersistentObject Prefab => prefab;
        public int Count => count;
        
        #endregion

        #region Constructor

        public ObjectPoolConfiguration(PersistentObject prefab, int count) {
            this.prefab = prefab;
            this.count = count;
        }
        
        #endregion
    }
}
