/*
 * Keeps one SaveManager alive across scenes and tracks which numbered save slot is active. Slots
 * are .db files named by index inside a directory that differs between the editor and builds.
 * ActivateSave creates the Save and loads the game scene, while DeactivateCurrentSave clears it so
 * another can be activated. The nested Save class reads and writes a slot's world state through
 * WorldState.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utility;
using Debug = UnityEngine.Debug;

namespace Persistence {
    [RequireComponent(typeof(DontDestroyOnLoad))]
    public class SaveManager : MonoBehaviour {
        #region Static Fields

        public static SaveManager Instance { get; private set; }
        
        #endregion
        
        #region Fields

        [SerializeField] private bool autoLoadSave0;
        
        private string savePath;
        
        #endregion

        #region Properties

        public Save ActiveSave { get; private set; }

        public bool HasActiveSave => ActiveSave != null;

        #endregion

        #region Init

        private void Awake() {
            // Destroy if there is already a save manager.
            if (Instance != null && Instance != this) {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            // Determine save directory.
            savePath = Application.isEditor ? Path.Combine(Application.dataPath, "SaveTest") : Path.Combine(Application.persistentDataPath, "saves");
            // Auto-load slot 1 save in editor.
            if (autoLoadSave0 && Application.isEditor) ActivateSave(0);
        }

        #endregion

        #region Public Methods

        public bool SavePresentAt(int index) {
            return File.Exists(SavePath(index));
        }

        public void DeleteSave(int index) {
            var path = SavePath(index);
            if (File.Exists(path)) File.Delete(path);
        }

        public void ActivateSave(int index) {
            // Only one save may be active; a second call is ignored with a warning until
            // DeactivateCurrentSave runs.
            if (ActiveSave != null) {
                Debug.LogWarning("Trying to load Save while one is already loaded.");
                return;
            }
            try {
                ActiveSave = new Save(index, savePath);
                // Game is loaded in Game scene.
                SceneManager.LoadScene(1);
            } catch (IOException e) {
                // If creating the Save throws an IOException, ActiveSave stays null and the game
                // scene is not loaded.
                Debug.LogError($"Got IOException '{e.Message}' when attempting to load save at index {index}.");
            }
        }

        public void DeactivateCurrentSave() {
            if (ActiveSave == null) return;
            ActiveSave = null;
        }

        #endregion

        #region Private Methods

        private string SavePath(int index) {
            // Index 3, for example, maps to 3.db inside the save directory.
            return Path.Combine(savePath, $"{index}.db");
        }

        #endregion

        #region Inner Classes

        // A game save stored on disk.
        public class Save {
            #region Fields
            
            private readonly string path;
            
            #endregion

            #region Properties

            public int Index { get; }
            
            #endregion
            
            #region Constructor

            public Save(int index, string directoryPath) {
                Index = index;
                if (!File.Exists(directoryPath)) Directory.CreateDirectory(directoryPath);
                path = Path.Combine(directoryPath, $"{index}.db");
            }
            
            #endregion

            #region Public Methods

            /// <summary>
            /// Each call opens its own WorldState on the save file and disposes it before
            /// returning, so no handle stays open between calls. GetWorldState is the exception: it
            /// leaves disposal to the caller, as the Preloader does with using.
            /// </summary>
            public void SaveObjects(PersistentPlayer player, IEnumerable<PersistentObject> objects) {
                using var state = new WorldState(path);
                state.SaveObjects(player, objects);
            }

            public bool HasData() {
                using var state = new WorldState(path);
                return state.HasData();
            }

            public (WorldState.ObjectInfo player, IEnumerable<WorldState.ObjectInfo> objects)? GetState() {
                using var state = new WorldState(path);
                return state.GetState();
            }

            // Provide world state for manual querying.
            public WorldState GetWorldState() => new WorldState(path);

            #endregion
        }

        #endregion
    }
}
