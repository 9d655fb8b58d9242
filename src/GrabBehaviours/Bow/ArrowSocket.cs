/*
 * Spawns an arrow from the object pool into this socket whenever the sibling interactable is
 * grabbed, and swaps it for the next arrow type when that interactable is activated. Both paths go
 * through OnInteractableSelectEnter, which reads the socket's attach pose, requests the arrow for
 * the current selectedIndex and force-selects it through the interaction manager. The socket
 * accepts only grab interactables whose behaviour is an Arrow.
 */
using Interaction;
using Pooling;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

namespace GrabBehaviours.Bow
{
    [RequireComponent(typeof(XRBaseInteractable))]
    public class ArrowSocket : XRSocketInteractor
    {
        /// <summary>
        /// Must not be empty: both the lookup at index 0 and the modulo in OnInteractableActivated
        /// fail on an empty array.
        /// </summary>
        [SerializeField] private Arrow[] arrowReferences;

        private int selectedIndex;



        protected override void Awake()
        {
            base.Awake();

            selectedIndex = 0;

            XRBaseInteractable interactable = GetComponent<XRBaseInteractable>();
            
            interactable.selectEntered.AddListener(_ => OnInteractableSelectEnter());
            interactable.activated.AddListener(_ => OnInteractableActivated());
        }



        public override bool CanSelect(XRBaseInteractable interactable)
        {
            return interactable is GrabInteractable {Behaviour: Arrow} && base.CanSelect(interactable);
        }



        private void OnInteractableSelectEnter()
        {
            // Keeps at most one arrow in the socket, so a repeated grab does not spawn a second
            // one.
            if (selectTarget) return;


            // Trying to use rigidbody.position and rigidbody.rotation caused massive visual problems.
            // Need it here to get the current transform.
            Transform attach = attachTransform;
            Vector3   position = attach.position;
            Quaternion rotation = attach.rotation;


            Arrow arrow = ObjectPool.RequestInstance<Arrow>(arrowReferences[selectedIndex].AssetGuid, position, rotation);
            

            interactionManager.SelectEnter(this, arrow);
        }

        private void OnInteractableActivated()
        {
            XRBaseInteractable currentTarget = selectTarget;
            
            if (currentTarget)
            {
                // The arrow is released before it is deactivated, so selectTarget is empty by the
                // time OnInteractableSelectEnter runs; otherwise its guard would return without
                // spawning.
                interactionManager.SelectExit(this, currentTarget);
                currentTarget.gameObject.SetActive(false);
            }


            selectedIndex++;
            // Wraps around, e.g. with 3 references an index of 2 becomes 3 % 3 = 0.
            selectedIndex %= arrowReferences.Length;


            OnInteractableSelectEnter();
        }
    }
}
