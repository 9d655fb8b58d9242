/*
 * A socket interactor that accepts only active GrabInteractables and saves which item it holds.
 * Its own XRSimpleInteractable lets a user grab the socket to pull the held item straight into
 * their hand. Subclasses can narrow acceptance through the protected CanHover and CanSelect hooks.
 * Through IPersistableComponent it spawns a pooled starting item, writes the held item's id and
 * active flag, and reselects that item by id on load.
 */
using Interaction;
using LiteDB;
using Pooling;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

namespace Persistence {
    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(XRSimpleInteractable))]
    public class PersistentSocket : XRSocketInteractor, IPersistableComponent {
        #region Fields

        [SerializeField] private GrabInteractable initialTarget;
        [SerializeField] private bool singleUse;

        private XRSimpleInteractable interactable;

        #endregion

        #region Runtime Callbacks

        protected override void Awake() {
            base.Awake();
            interactable = GetComponent<XRSimpleInteractable>();
            // Selecting the socket itself triggers handing its held item over to that same
            // interactor.
            interactable.selectEntered.AddListener(args => ReleaseInteractable(args.interactor));
        }

        public override bool CanHover(XRBaseInteractable interactable) =>
            interactable.gameObject.activeInHierarchy && interactable is GrabInteractable gi && CanHover(gi) &&
            base.CanHover(interactable);

        public override bool CanSelect(XRBaseInteractable interactable) =>
            interactable.gameObject.activeInHierarchy && interactable is GrabInteractable gi && CanSelect(gi) &&
            base.CanSelect(interactable);

        #endregion

        #region Protected Methods

        protected virtual bool CanHover(GrabInteractable interactable) => true;
        protected virtual bool CanSelect(GrabInteractable interactable) => true;

        #endregion


        #region Override Methods

        protected override void OnSelectExited(SelectExitEventArgs args) {
            base.OnSelectExited(args);
            // A single-use socket stops accepting items once its first item is removed.
            if (singleUse) socketActive = false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The order matters: the interactor lets go of the socket, then the socket lets go of its
        /// item, then an AttachInteractable is aligned to the interactor, and only then does the
        /// interactor select the freed item.
        /// </summary>
        private void ReleaseInteractable(XRBaseInteractor interactor) {
            if (!selectTarget) return;
            var target = selectTarget;
            interactionManager.SelectExit(interactor, interactable);
            interactionManager.SelectExit(this, target);
            if (target is AttachInteractable attachTarget) attachTarget.AlignGlobal(interactor);
            interactionManager.SelectEnter(interactor, target);
        }

        #endregion

        #region IPersistableComponent Methods

        public virtual void InitWithoutPersistableData() {
            if (!initialTarget || string.IsNullOrEmpty(initialTarget.AssetGuid)) return;
            var target = ObjectPool.RequestInstance<GrabInteractable>(initialTarget.AssetGuid);
            interactionManager.SelectEnter(this, target);
        }

        public virtual void ToPersistableData(ref BsonDocument data) {
            if (selectTarget) data["SelectTarget"] = (selectTarget as GrabInteractable).Id;
            data["socketActive"] = socketActive;
        }

        public virtual void InitFromPersistableData(in BsonDocument data) {
            // The id is resolved through the PersistentObject registry, so the held object must
            // already be registered and active when this runs.
            if (data.TryGetValue("SelectTarget", out var targetId))
                interactionManager.SelectEnter(this, PersistentObject.GetInstance<XRBaseInteractable>(targetId));
            socketActive = data["socketActive"];
        }

        #endregion
    }
}
