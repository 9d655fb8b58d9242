/*
 * Chooses where a grabbing hand attaches to this object. It collects every AttachConstraint on the
 * object and its children, asks each for a pose for the given hand and moves a dedicated child
 * Transform to the candidate nearest the hand's attach point. InitializeTransform must run before
 * Align or AlignDefault, since both write to that child.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

namespace Interaction.Attach
{
    public class VariableAttach : MonoBehaviour
    {
        public Transform Transform { get; private set; }


        [SerializeField] private AttachConstraint defaultConstraint;

        private IEnumerable<AttachConstraint> constraints;


        private void Awake()
        {
            // Includes constraints on this GameObject itself, not only on its children.
            constraints = GetComponentsInChildren<AttachConstraint>();
        }

        public void InitializeTransform()
        {
            Transform             = new GameObject("Transform").transform;
            Transform.parent      = transform;
            Transform.localPosition = Vector3.zero;
            Transform.localRotation = Quaternion.identity;
        }

        public void Align(HandInteractor interactor)
        {
            // Squared distance orders the same as distance while avoiding a square root; CanGrab
            // filters the candidates first.
            Pose attachPose = constraints
                .Select(constraint => constraint.CalculateTransform(interactor))
                .Where(t => interactor.CanGrab(t.position))
                .OrderBy(t => (t.position - interactor.attachTransform.position).sqrMagnitude)
                .FirstOrDefault();


            // FirstOrDefault returns the default Pose when no constraint passed, and this
            // comparison detects that case.
            if (attachPose != default)
            {
                Transform.SetPositionAndRotation(attachPose.position, attachPose.rotation);
            }
            
            else
            {
                Debug.Log("dang");
                
                // Without a usable constraint, the attach follows the hand's own attach pose
                // exactly.
                Transform.SetPositionAndRotation(
                    interactor.attachTransform.position,
                    interactor.attachTransform.rotation);
            }
        }

        public void AlignDefault(HandInteractor interactor)
        {
            // Without a default constraint, the Transform keeps its previous pose.
            if (defaultConstraint)
            {
                Pose p = defaultConstraint.CalculateTransform(interactor);
                Transform.SetPositionAndRotation(p.position, p.rotation);
            }
        }
    }
}
