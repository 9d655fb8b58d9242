/*
 * Runs the game scene once a save is active. Start sets this scene as the single Instance and runs
 * the Preloader as a coroutine. The Preloader's completion callback stores the world root, arms
 * the save-and-reload input, watches the player's health and destroys loading-only objects. Save
 * raises Saving, hands the player and every other PersistentObject to the active save, then raises
 * Saved. ReturnToTitle resets the static pools and registry before leaving.
 */
using System;
using System.Collections;
using System.Linq;
using Pooling;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Utility;
using Object = UnityEngine.Object;

namespace Persistence {
    public class PersistentScene : MonoBehaviour {
        #region Static Properties

        public static PersistentScene Instance { get; private set; }

        #endregion

        #region Properties

        public Transform World { get; private set; }

        #endregion

        #region Events

        public event Action Saving, Saved;

        #endregion
        
        #region Fields

        [SerializeField] private GameObject[] destroyOnLoaded;
        [SerializeField] private GameObject worldPrefab;
        [SerializeField] private ObjectPoolAtlas poolAtlas;
        [SerializeField] private PersistentPlayer playerPrefab;
        [SerializeField] private InputAction saveAndReloadAction;
        
        #endregion

        #region Public Properties

        public float WorldProgress { get; private set; }
        public float ObjectLoadProgress { get; private set; }

        #endregion

        #region Runtime Callbacks

        private void OnDisable() => saveAndReloadAction.Disable();

        // Start preload on save.
        private void Start() {
            Debug.Assert(SaveManager.Instance);
            Debug.Assert(SaveManager.Instance.HasActiveSave);
            Debug.Assert(Instance == null);
            Instance = this;
            WorldProgress = 0f;
            ObjectLoadProgress = 0f;
            StartCoroutine(Preload());
        }

        private IEnumerator Preload() {
            // Yielding the Preloader's enumerator makes this coroutine wait until the whole
            // preload sequence, including its own frame waits, has finished.
            yield return new Preloader(worldPrefab, poolAtlas, playerPrefab, world => {
                World = world.transform;
                // The input saves first and then leaves, so the state written is the one present
                // when it is pressed.
                saveAndReloadAction.started += _ => {
                    Save();
                    ReturnToTitle();
                };
                saveAndReloadAction.Enable();
                FindObjectOfType<PersistentPlayer>().GetComponent<Health>().Depleted += OnPlayerDeath;
                foreach (var go in destroyOnLoaded) Destroy(go);
            }).Preload();
        }

        #endregion

        #region Public Methods

        public void Save() {
            Saving?.Invoke();
            SaveManager.Instance.ActiveSave.SaveObjects(
                FindObjectOfType<PersistentPlayer>(),
                FindObjectsOfType<PersistentObject>().Where(po => !(po is PersistentPlayer))
            );
            Debug.Log("Saved");
            Saved?.Invoke();
        }

        public void ReturnToTitle() {
            // Pools and the id registry are static and hold objects of the scene about to unload,
            // so they are emptied before the title scene at build index 0 is loaded.
            ObjectPool.ClearPools();
            PersistentObject.ClearInstances();
            SaveManager.Instance.DeactivateCurrentSave();
            SceneManager.LoadScene(0);
        }

        /// <summary>
        /// In the editor a death pauses play instead of leaving the scene.
        /// </summary>
        private void OnPlayerDeath() {
            if (Application.isEditor) {
                Debug.Log("Player Died.");
                Debug.Break();
            }
            else ReturnToTitle();
        }

        #endregion
    }
}
