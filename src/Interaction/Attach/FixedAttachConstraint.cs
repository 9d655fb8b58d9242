/*
 * Attaches a hand at a fixed pose, mirrored sideways by handedness.
 */
using UnityEngine;

namespace Interaction.Attach
{
    [RequireComponent(typeof(Collider))]
    public class FixedAttachConstraint : AttachConstraint
    {
        [SerializeField, Tooltip("The Transform used as attach. If empty, this GameObjects transform is used.")]
        private Transform target;

        [SerializeField]
        private float attachDistance = 0.03f;

        public override Pose CalculateTransform(HandInteractor interactor)
        {
            return CalculatePose(interactor.Sign);
        }

        private Pose CalculatePose(float sign)
        {
            Transform t = target ? target : transform;
            // Right hands (Sign -1) are offset along +right by attachDistance and left hands along
            // -right, e.g. ±0.03 with the default.
            Vector3 attachOffset = t.TransformDirection(Vector3.right) * (attachDistance * -sign);
            return new Pose(t.position + attachOffset, t.rotation);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.white;
            // Draws the segment between the left-hand and right-hand attach points.
            Gizmos.DrawLine(CalculatePose(-1).position, CalculatePose(1).position);
        }
    }
}
