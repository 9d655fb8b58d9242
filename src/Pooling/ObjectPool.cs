/*
 * Keeps static per-prefab pools of PersistentObjects, keyed by asset GUID, so objects are reused
 * instead of destroyed and recreated. Initialize builds one pool per atlas entry, seeding it with
 * matching scene objects and cloning the prefab until the configured count is reached.
 * RequestInstance hands out the first pooled object that is not active in the hierarchy and grows
 * the pool if none is free. It then registers, places, activates and optionally initializes that
 * object.
 */
using System.Collections.Generic;
using System.Linq;
using Persistence;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Pooling {
    public class ObjectPool {
        #region Static Fields

        private static Dictionary<string, ObjectPool> pools;

        #endregion

        #region Fields

        private readonly PersistentObject prefab;
        private readonly List<PersistentObject> pooledObjects;

        #endregion

        #region Constructor

        private ObjectPool(PersistentObject prefab, int size = 1,
            IEnumerable<PersistentObject> initialInstances = null) {
            this.prefab = prefab;
            pooledObjects = new List<PersistentObject>();
            if (initialInstances != null) pooledObjects.AddRange(initialInstances);
            var poolParent = new GameObject("[Pool] " + prefab.name).transform;
            // With the prefab inactive its clones start inactive, so they count as free. A pool of
            // size 5 seeded with 2 scene objects clones 3; seeded with 5 or more, it clones none.
            prefab.gameObject.SetActive(false);
            for (var i = pooledObjects.Count; i < size; i++) {
                var instance = Object.Instantiate(prefab, poolParent);
                instance.gameObject.name = prefab.name;
                pooledObjects.Add(instance);
            }
            prefab.gameObject.SetActive(true);
        }

        #endregion

        #region Initialization

        // Create pools for all objects in the given atlas.
        // Places in pool any instances of PersistentObject already present in scene.
        public static void Initialize(ObjectPoolAtlas atlas, IEnumerable<PersistentObject> initialInstances) {
            var poolInstances = new Dictionary<string, List<PersistentObject>>(); // Pool by prefab guid.
            foreach (var instance in initialInstances) {
                if (!poolInstances.ContainsKey(instance.AssetGuid))
                    poolInstances[instance.AssetGuid] = new List<PersistentObject> {instance};
                else
                    poolInstances[instance.AssetGuid].Add(instance);
            }
            pools = new Dictionary<string, ObjectPool>();
            foreach (var spawnable in atlas.Configurations) {
                var prefab = spawnable.Prefab;
                var count = spawnable.Count;
                // Dictionary.Add throws if two atlas entries share a prefab GUID. Scene objects
                // whose GUID has no atlas entry are left out of every pool.
                pools.Add(prefab.AssetGuid, new ObjectPool(prefab, count,
                    poolInstances.TryGetValue(prefab.AssetGuid, out var instances) ? instances : null));
            }
        }

        #endregion

        #region Pool Life Cycle

        /// <summary>
        /// Afterwards every request fails until Initialize runs again.
        /// </summary>
        public static void ClearPools() => pools.Clear();

        #endregion

        #region Instancing

        // Get an instance of the given spawnable.
        // T: type of component to retrieve from instance.
        public static T RequestInstance<T>(string prefabGuid, Transform parent = null, bool initialize = true)
            where T : Component => RequestInstance<T>(prefabGuid, Vector3.zero, Quaternion.identity, parent,
            initialize);

        public static T RequestInstance<T>(string prefabGuid, Vector3 position, Quaternion rotation,
            Transform parent = null, bool initialize = true) where T : Component => RequestInstance(prefabGuid, position,
            rotation, parent, initialize).GetComponent<T>();

        // Get an instance of the given spawnable.
        public static GameObject RequestInstance(string prefabGuid, Transform parent = null,
            bool initialize = true) =>
            RequestInstance(prefabGuid, Vector3.zero, Quaternion.identity, parent, initialize);

        public static GameObject RequestInstance(string prefabGuid, Vector3 position, Quaternion rotation,
            Transform parent = null, bool initialize = true) {
            Debug.Assert(pools.ContainsKey(prefabGuid));
            return pools[prefabGuid].GetInstance(position, rotation, parent, initialize);
        }

        #endregion

        #region Private Methods

        private GameObject GetInstance(Vector3 position, Quaternion rotation, Transform parent, bool initialize) {
            PersistentObject result = null;
            foreach (var instance in pooledObjects) {
                // Destroyed entries are skipped. An object counts as free whenever it is not
                // active in the hierarchy, which includes objects whose parent is inactive.
                if (!instance) continue;
                if (instance.gameObject.activeInHierarchy) continue;
                result = instance;
                break;
            }
            if (result == null) {
                // When no entry is free the pool grows by one instance, with a warning.
                Debug.LogWarning(
                    $"Used amount of '{prefab.gameObject.name}' surpasses pool size (increased to {pooledObjects.Count + 1}).");
                result = Object.Instantiate(prefab);
                pooledObjects.Add(result);
            }
            // Each request gets a fresh id; callers restoring saved objects re-register afterwards
            // with the saved id.
            result.Register();
            // Without a parent the object goes under the world root of the current
            // PersistentScene.
            result.transform.parent = parent ? parent : PersistentScene.Instance.World;
            result.transform.SetPositionAndRotation(position, rotation);
            result.gameObject.SetActive(true);
            // Passing false defers component initialization, so the caller can register several
            // objects before initializing them.
            if (initialize) result.Initialize();
            return result.gameObject;
        }

        #endregion
    }
}
