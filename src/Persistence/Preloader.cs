/*
 * Builds the playable world for the active save over several frames. It instantiates the world
 * prefab inactive and builds object pools seeded with the objects already placed in it. On a first
 * play it registers and initializes those objects. Otherwise it replaces them with pooled objects
 * and a fresh player restored from the saved WorldState. Both paths register every object before
 * initializing any, so components can look up others by id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pooling;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Persistence {
    public class Preloader {
        #region Fields

        private readonly GameObject worldPrefab;
        private readonly ObjectPoolAtlas poolAtlas;
        private readonly Action<GameObject> onFinished;
        
        private GameObject world;
        private IEnumerable<PersistentObject> initialObjects;
        private PersistentPlayer initialPlayer;
        private PersistentPlayer playerPrefab;
        private IOrderedEnumerable<WorldState.ObjectInfo> objectInfos;
        private WorldState.ObjectInfo playerInfo;
        private Dictionary<LiteDB.ObjectId, PersistentObject> objects;
        private PersistentPlayer player;

        #endregion

        #region Constructor

        public Preloader(GameObject worldPrefab, ObjectPoolAtlas poolAtlas, PersistentPlayer playerPrefab, Action<GameObject> onFinished) {
            this.worldPrefab = worldPrefab;
            this.poolAtlas = poolAtlas;
            this.onFinished = onFinished;
            this.playerPrefab = playerPrefab;
        }

        #endregion
        
        #region Public Methods

        public IEnumerator Preload() {
            yield return null;
            PreloadWorld();
            PreloadObjects();
            if (!SaveManager.Instance.ActiveSave.HasData()) {
                // On first play just use predefine positions and bypass Workflow system.
                foreach (var po in initialObjects) po.Register();
                initialPlayer.Register();
                // Registering before activating the world, and initializing afterwards, lets
                // components resolve each other's ids during initialization.
                world.SetActive(true);
                foreach (var po in initialObjects) po.Initialize();
                initialPlayer.Initialize();
            }
            else {
                // Restore data and bypass Workflow system.
                using var state = SaveManager.Instance.ActiveSave.GetWorldState();
                yield return RegisterObjects(state);
                InitializeObjects();
            }
            onFinished(world);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Deactivating the prefab asset before Instantiate makes the clone start inactive, so none
        /// of its components wake until the world is activated. The asset is restored afterwards.
        /// </summary>
        private void PreloadWorld() {
            // Initialize world in inactive state to prevent further activation.
            worldPrefab.SetActive(false);
            world = Object.Instantiate(worldPrefab);
            world.name = "World";
            worldPrefab.SetActive(true);
        }

        private void PreloadObjects() {
            // Scene-placed objects other than the player seed the pools.
            initialObjects = world.GetComponentsInChildren<PersistentObject>().Where(po => !(po is PersistentPlayer));
            initialPlayer = world.GetComponentInChildren<PersistentPlayer>();
            ObjectPool.Initialize(poolAtlas, initialObjects);
        }

        private IEnumerator RegisterObjects(WorldState worldState) {
            var state = worldState.GetState();
            Debug.Assert(state.HasValue);
            playerInfo = state.Value.Item1;
            // Sorting by path length puts each parent first, since a child's path is its parent's
            // path plus a separator and name. FindParent can then locate parents that were
            // themselves restored; for example, World/Table sorts before World/Table/Cup.
            objectInfos = state.Value.Item2.OrderBy(info => info.Path.Length);
            // Remove placeholders.
            Object.Destroy(initialPlayer.gameObject);
            // Deactivated placeholders become free pool entries that the pooled requests below
            // reuse. The frame wait lets the deferred Destroy of the placeholder player complete.
            foreach (var instance in initialObjects) instance.gameObject.SetActive(false);
            yield return null;
            // Initialize world in active state in start state when objects are loaded.
            world.SetActive(true);
            player = RegisterPlayer(playerInfo);
            objects = new Dictionary<LiteDB.ObjectId, PersistentObject>();
            // Objects are requested with initialize false, so none is initialized until
            // InitializeObjects runs after all are registered.
            foreach (var info in objectInfos) objects.Add(info.Id, RegisterObject(info));
        }

        private void InitializeObjects() {
            player.Initialize(playerInfo);
            foreach (var info in objectInfos) objects[info.Id].Initialize(info);
        }

        private static PersistentObject RegisterObject(WorldState.ObjectInfo info) {
            var result = ObjectPool.RequestInstance<PersistentObject>(
                info.AssetGuid,
                info.Position,
                info.Rotation,
                FindParent(info.Path),
                false
            );
            result.Register(info.Id);
            return result;
        }

        private PersistentPlayer RegisterPlayer(WorldState.ObjectInfo info) {
            player = Object.Instantiate(playerPrefab,
                info.Position, info.Rotation, FindParent(info.Path));
            player.gameObject.name = info.Name;
            player.Register(info.Id);
            return player;
        }

        private static Transform FindParent(string path) {
            var objectNames = path.Split('/').ToList();
            Debug.Assert(objectNames.Count > 0);
            // A single name means the object sits at the scene root, so it has no parent.
            if (objectNames.Count == 1) return null;
            var result = SceneManager.GetActiveScene().GetRootGameObjects()
                .First(go => go.name == objectNames[0]).transform;
            // The first name is matched against the active scene's root objects, the middle names
            // are walked with Transform.Find, and the last name is the object itself. For
            // World/Props/Crate the result is the Props transform.
            foreach (var objectName in objectNames.Skip(1).Take(objectNames.Count - 2)) result = result.Find(objectName);
            return result;
        }

        #endregion
    }
}
