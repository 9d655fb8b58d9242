/*
 * Gives each hand its own authored attach pose: the world pose of rightTarget or leftTarget, with
 * no offset applied.
 */
using UnityEngine;

namespace Interaction.Attach
{
    [RequireComponent(typeof(Collider))]
    public class LeftRightAttachConstraint : AttachConstraint
    {
        [SerializeField] private Transform leftTarget;
        [SerializeField] private Transform rightTarget;

        public override Pose CalculateTransform(HandInteractor interactor)
        {
            return interactor.IsRightHand ?
                new Pose(rightTarget.position, rightTarget.rotation):
                new Pose(leftTarget.position, leftTarget.rotation);
        }
    }
}
