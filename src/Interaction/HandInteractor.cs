/*
 * Direct interactor for one hand. It exposes its handedness and a Sign (-1 right, +1 left) that
 * the attach constraints use to mirror offsets. When it selects or releases a ClimbInteractable,
 * it switches its HandPoser into or out of climbing before raising EnteredClimb or ExitedClimb.
 * CanGrab returns true for every point, so VariableAttach.Align keeps every candidate pose.
 */
using System;
using Persistence;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

namespace Interaction
{
    [RequireComponent(typeof(HandPoser))]
    public class HandInteractor : XRDirectInteractor
    {
        [SerializeField] private bool isRightHand;
        [SerializeField] private Collider physicsCollider;

        
        public bool IsRightHand => isRightHand;
        public Collider PhysicsCollider => physicsCollider;

        public event Action<HandInteractor> EnteredClimb;
        public event Action<HandInteractor> ExitedClimb;


        public float Sign => IsRightHand ? -1 : 1;


        public HandPoser Poser { get; private set; }


        protected override void Awake()
        {
            base.Awake();

            // RequireComponent ensures the HandPoser exists, so Poser is non-null after Awake.
            Poser = GetComponent<HandPoser>();
        }

        protected override void OnSelectEntering(SelectEnterEventArgs args)
        {
            base.OnSelectEntering(args);

            if (args.interactable is ClimbInteractable interactable)
            {
            }
        }


        protected override void OnSelectEntered(SelectEnterEventArgs args)
        {
            base.OnSelectEntered(args);

            if (args.interactable is AttachInteractable attachInteractable)
            {
                if (attachInteractable is ClimbInteractable) EnterClimb();
            }
        }

        protected override void OnSelectExited(SelectExitEventArgs args)
        {
            base.OnSelectExited(args);

            if (args.interactable is AttachInteractable attachInteractable)
            {
                if (attachInteractable is ClimbInteractable) ExitClimb();
            }
        }



        public bool CanGrab(Vector3 center)
        {
            return true;
        }


        private void EnterClimb()
        {
            // The pose changes before listeners are notified, so handlers already see the climb
            // pose.
            Poser.EnterClimb();

            EnteredClimb?.Invoke(this);
        }

        private void ExitClimb()
        {
            Poser.ExitClimb();
            
            ExitedClimb?.Invoke(this);
        }



    }
}
