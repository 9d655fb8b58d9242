/*
 * Gives each persistent scene object an ObjectId and a static id-to-object registry, so saved
 * references can be resolved back to live objects. Register must run before Initialize, as the
 * asserts check. Initialize then fills every IPersistableComponent in the hierarchy, either with
 * defaults or with the per-component documents from a saved ObjectInfo. CollectComponentData
 * produces those documents in the same component order.
 */
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using UnityEngine;

namespace Persistence {
    [DisallowMultipleComponent] 
    public class PersistentObject : MonoBehaviour {
        #region Static Fields

        private static Dictionary<ObjectId, PersistentObject> instances;

        #endregion
        
        #region Properties

        public ObjectId Id { get; private set; }
        
        #endregion
        
        #region Fields

        [HideInInspector] [SerializeField] private string assetGuid;

        #endregion

        #region Properties

        public string AssetGuid => assetGuid;

        #endregion
        
        #region Static Methods

        public static T GetInstance<T>(ObjectId id) where T : Component => GetInstance(id).GetComponent<T>();

        /// <summary>
        /// Returns null both for unknown ids and for objects whose own GameObject is inactive, such
        /// as pooled instances that are not in use.
        /// </summary>
        public static PersistentObject GetInstance(ObjectId id) =>
            instances.TryGetValue(id, out var instance) ? instance.gameObject.activeSelf ? instance : null : null;

        public static void ClearInstances() => instances.Clear();

        #endregion

        #region Public Methods

        public void Register() => Register(ObjectId.NewObjectId());

        public void Register(ObjectId id) {
            if (instances == null) instances = new Dictionary<ObjectId, PersistentObject>();
            // Re-registering drops the previous id first, so an object is listed only once; Add
            // throws if another object already holds the new id.
            if (Id != null) instances.Remove(Id);
            Id = id;
            instances.Add(Id, this);
        }

        public void Initialize() {
            Debug.Assert(Id != null && instances.ContainsKey(Id));
            foreach (var component in GetComponentsInChildren<IPersistableComponent>())
                component.InitWithoutPersistableData();
        }

        public void Initialize(WorldState.ObjectInfo info) {
            Debug.Assert(Id != null && instances.ContainsKey(Id));
            var components = GetComponentsInChildren<IPersistableComponent>();
            // Data is matched by index, so the component count and order here must equal those
            // used by CollectComponentData when saving.
            for (var i = 0; i < components.Length; i++)
                components[i].InitFromPersistableData(info.ComponentData[i]);
        }

        public BsonDocument[] CollectComponentData() {
            return GetComponentsInChildren<IPersistableComponent>().Select(c => {
                var data = new BsonDocument();
                c.ToPersistableData(ref data);
                return data;
            }).ToArray();
        }

        #endregion
    }
}
