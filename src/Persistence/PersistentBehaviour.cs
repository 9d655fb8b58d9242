/*
 * Base for behaviours that sit beside a PersistentObject. The component is cached in Awake and
 * also fetched lazily by the property, so access before Awake still works. AssetGuid forwards to
 * it.
 */
using UnityEngine;

namespace Persistence {
    [RequireComponent(typeof(PersistentObject))]
    public class PersistentBehaviour : MonoBehaviour {
        private PersistentObject persistentObject;

        public PersistentObject PersistentObject {
            get {
                if (!persistentObject) persistentObject = GetComponent<PersistentObject>();
                return persistentObject;
            }
        }

        public string AssetGuid => PersistentObject.AssetGuid;

        protected virtual void Awake() => InitializePersistentObject();

        private void InitializePersistentObject() => persistentObject = GetComponent<PersistentObject>();
    }
}
