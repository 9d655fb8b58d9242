// Stand-in for Unity's XR Interaction Toolkit (the 1.0-style API): interactors, interactables, the
// interaction manager that hovers and selects each frame, controllers and locomotion.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace UnityEngine.XR.Interaction.Toolkit
{
    public class BaseInteractionEventArgs
    {
        public XRBaseInteractor interactor { get; set; }
        public XRBaseInteractable interactable { get; set; }
    }

    public class SelectEnterEventArgs : BaseInteractionEventArgs { }
    public class SelectExitEventArgs : BaseInteractionEventArgs { public bool isCanceled { get; set; } }
    public class HoverEnterEventArgs : BaseInteractionEventArgs { }
    public class ActivateEventArgs : BaseInteractionEventArgs { }

    [Serializable] public class SelectEnterEvent : UnityEvent<SelectEnterEventArgs> { }
    [Serializable] public class SelectExitEvent : UnityEvent<SelectExitEventArgs> { }
    [Serializable] public class ActivateEvent : UnityEvent<ActivateEventArgs> { }

    public class XRInteractionManager : MonoBehaviour
    {
        internal static XRInteractionManager Find() =>
            FindObjectOfType<XRInteractionManager>() ?? new GameObject("XR Interaction Manager").AddComponent<XRInteractionManager>();

        public void SelectEnter(XRBaseInteractor interactor, XRBaseInteractable interactable)
        {
            if (interactable.selectingInteractor == interactor) return;
            if (interactable.selectingInteractor) SelectExit(interactable.selectingInteractor, interactable);
            if (interactor.selectTarget) SelectExit(interactor, interactor.selectTarget);
            var args = new SelectEnterEventArgs { interactor = interactor, interactable = interactable };
            interactor.OnSelectEntering(args);
            interactable.OnSelectEntering(args);
            interactor.OnSelectEntered(args);
            interactable.OnSelectEntered(args);
        }

        public void SelectExit(XRBaseInteractor interactor, XRBaseInteractable interactable) => Exit(interactor, interactable, false);

        internal void Exit(XRBaseInteractor interactor, XRBaseInteractable interactable, bool canceled)
        {
            if (interactor.selectTarget != interactable || interactable.selectingInteractor != interactor) return;
            var args = new SelectExitEventArgs { interactor = interactor, interactable = interactable, isCanceled = canceled };
            interactor.OnSelectExiting(args);
            interactable.OnSelectExiting(args);
            interactor.OnSelectExited(args);
            interactable.OnSelectExited(args);
        }

        // Each frame: hands let go when no longer select-active; every socket and direct interactor
        // hovers what its trigger overlaps and may hover, and selects one it may select.
        private void Update()
        {
            var interactables = FindObjectsOfType<XRBaseInteractable>().Where(i => i.isActiveAndEnabled).ToList();
            foreach (var interactor in FindObjectsOfType<XRBaseInteractor>())
            {
                if (!interactor.isActiveAndEnabled || interactor.interactionManager != this) continue;
                var socket = interactor as XRSocketInteractor;
                var selectActive = socket ? socket.socketActive : interactor.isSelectActive;
                if (!socket && interactor.selectTarget && !selectActive) SelectExit(interactor, interactor.selectTarget);

                var triggers = interactor.GetComponents<Collider>().Where(c => c.isTrigger && c.Live).ToList();
                var inReach = interactables.Where(i => i.isActiveAndEnabled && i.colliders.Any(c => c && c.Live && triggers.Any(t => t.bounds.Intersects(c.bounds)))).ToList();
                interactor.hoverTargets.RemoveAll(i => !inReach.Contains(i) || !interactor.CanHover(i) || !i.IsHoverableBy(interactor));
                foreach (var interactable in inReach)
                {
                    if (interactor.hoverTargets.Contains(interactable) || !interactable.isActiveAndEnabled) continue;
                    if (!interactor.CanHover(interactable) || !interactable.IsHoverableBy(interactor)) continue;
                    interactor.hoverTargets.Add(interactable);
                    // In this stub only the interactor hears of a hover, and a target dropped from
                    // hoverTargets gets no exit call; in the toolkit hover enter and exit are also
                    // sent to the interactable and raised as events.
                    interactor.OnHoverEntered(new HoverEnterEventArgs { interactor = interactor, interactable = interactable });
                }

                if (!selectActive || !interactor.allowSelect || interactor.selectTarget) continue;
                var target = interactor.hoverTargets.FirstOrDefault(i => i.isActiveAndEnabled && interactor.CanSelect(i) && i.IsSelectableBy(interactor));
                if (target) SelectEnter(interactor, target);
            }
        }
    }

    public abstract class XRBaseInteractable : MonoBehaviour
    {
        public List<Collider> colliders = new List<Collider>();
        public XRInteractionManager interactionManager;
        public SelectEnterEvent selectEntered = new SelectEnterEvent();
        public SelectExitEvent selectExited = new SelectExitEvent();
        /// <summary>
        /// Nothing in this stub raises activated; in the toolkit a controller interactor's activate
        /// input raises it on the interactable it has selected.
        /// </summary>
        public ActivateEvent activated = new ActivateEvent();

        public XRBaseInteractor selectingInteractor { get; private set; }
        public bool isSelected => selectingInteractor;

        protected virtual void Awake()
        {
            if (!interactionManager) interactionManager = XRInteractionManager.Find();
            if (colliders.Count == 0) colliders.AddRange(GetComponentsInChildren<Collider>());
        }

        protected virtual void Reset() { }

        // A selected interactable that is disabled is let go of, as a canceled exit.
        protected virtual void OnDisable()
        {
            if (selectingInteractor) interactionManager.Exit(selectingInteractor, this, true);
        }

        public virtual bool IsHoverableBy(XRBaseInteractor interactor) => true;
        public virtual bool IsSelectableBy(XRBaseInteractor interactor) => true;

        protected internal virtual void OnSelectEntering(SelectEnterEventArgs args) => selectingInteractor = args.interactor;
        protected internal virtual void OnSelectEntered(SelectEnterEventArgs args) => selectEntered.Invoke(args);
        protected internal virtual void OnSelectExiting(SelectExitEventArgs args) => selectingInteractor = null;
        protected internal virtual void OnSelectExited(SelectExitEventArgs args) => selectExited.Invoke(args);
    }

    public class XRSimpleInteractable : XRBaseInteractable { }

    public abstract class XRBaseInteractor : MonoBehaviour
    {
        public XRInteractionManager interactionManager;
        public Transform attachTransform;
        /// <summary>
        /// The manager here never checks this mask when choosing hover or select targets, whereas
        /// the toolkit filters its targets by interaction layer mask.
        /// </summary>
        public LayerMask interactionLayerMask = -1;
        public bool allowSelect = true;
        public SelectEnterEvent selectEntered = new SelectEnterEvent();
        public SelectExitEvent selectExited = new SelectExitEvent();

        // The host's grip: whether this interactor wants to select.
        public bool isSelectActive { get; set; }
        public XRBaseInteractable selectTarget { get; private set; }
        public List<XRBaseInteractable> hoverTargets { get; } = new List<XRBaseInteractable>();

        protected virtual void Awake()
        {
            if (!interactionManager) interactionManager = XRInteractionManager.Find();
            if (!attachTransform)
            {
                attachTransform = new GameObject($"[{name}] Attach").transform;
                attachTransform.SetParent(transform, false);
            }
        }

        public virtual bool CanHover(XRBaseInteractable interactable) => true;
        public virtual bool CanSelect(XRBaseInteractable interactable) => true;

        protected internal virtual void OnSelectEntering(SelectEnterEventArgs args) => selectTarget = args.interactable;
        protected internal virtual void OnSelectEntered(SelectEnterEventArgs args) => selectEntered.Invoke(args);
        protected internal virtual void OnSelectExiting(SelectExitEventArgs args) => selectTarget = null;
        protected internal virtual void OnSelectExited(SelectExitEventArgs args) => selectExited.Invoke(args);
        protected internal virtual void OnHoverEntered(HoverEnterEventArgs args) { }
    }

    public class XRDirectInteractor : XRBaseInteractor { }

    public class XRSocketInteractor : XRBaseInteractor
    {
        public bool socketActive { get; set; } = true;

        public override bool CanHover(XRBaseInteractable interactable) => base.CanHover(interactable) && socketActive;

        // A socket holds one interactable and takes none that another interactor holds.
        public override bool CanSelect(XRBaseInteractable interactable) =>
            base.CanSelect(interactable) && socketActive && (selectTarget ? selectTarget == interactable : !interactable.isSelected);
    }

    [Flags]
    public enum PoseDataFlags { NoData = 0, Position = 1, Rotation = 2 }

    public class XRControllerState
    {
        public PoseDataFlags poseDataFlags;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
    }

    public static class XRInteractionUpdateOrder
    {
        public enum UpdatePhase { Fixed }
    }

    public abstract class XRBaseController : MonoBehaviour
    {
        private XRControllerState controllerState = new XRControllerState();
        public bool enableInputTracking = true;

        public bool GetControllerState(out XRControllerState state)
        {
            state = controllerState;
            return true;
        }

        public void SetControllerState(XRControllerState state) => controllerState = state;

        protected virtual void Awake() { }

        protected virtual void UpdateTrackingInput(XRControllerState state) { }

        protected virtual void ApplyControllerState(XRInteractionUpdateOrder.UpdatePhase updatePhase, XRControllerState state)
        {
            if ((state.poseDataFlags & PoseDataFlags.Position) != 0) transform.localPosition = state.position;
            if ((state.poseDataFlags & PoseDataFlags.Rotation) != 0) transform.localRotation = state.rotation;
        }
    }

    public class ActionBasedController : XRBaseController
    {
        public InputActionProperty positionAction, rotationAction;

        // The pose of the actions that exist, flagged as tracked.
        protected override void UpdateTrackingInput(XRControllerState state)
        {
            state.poseDataFlags = PoseDataFlags.NoData;
            if (positionAction.action != null)
            {
                state.position = positionAction.action.ReadValue<Vector3>();
                state.poseDataFlags |= PoseDataFlags.Position;
            }
            if (rotationAction.action != null)
            {
                state.rotation = rotationAction.action.ReadValue<Quaternion>();
                state.poseDataFlags |= PoseDataFlags.Rotation;
            }
        }
    }

    public class XRRig : MonoBehaviour
    {
        public GameObject cameraGameObject;
        public GameObject rig => gameObject;
    }

    public class LocomotionSystem : MonoBehaviour
    {
        public XRRig xrRig;
    }

    public abstract class LocomotionProvider : MonoBehaviour
    {
        public LocomotionSystem system;

        protected virtual void Awake()
        {
            if (!system) system = FindObjectOfType<LocomotionSystem>();
        }
    }
}
