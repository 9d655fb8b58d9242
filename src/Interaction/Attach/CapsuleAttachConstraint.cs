/*
 * Computes a hand's attach pose on a capsule collider. The hand position is projected onto the
 * capsule axis and clamped to the straight section between the hemisphere centres. The hand is
 * then placed against the side at radius plus attachDistance, facing along its own forward
 * direction flattened perpendicular to the axis. With allowEndGrab, a hand beyond that section
 * instead attaches at the end, offset along the axis.
 */
using System;
using UnityEngine;

namespace Interaction.Attach
{
    [RequireComponent(typeof(CapsuleCollider))]
    public class CapsuleAttachConstraint : ColliderAttachConstraint<CapsuleCollider>
    {
        [SerializeField]
        private bool allowEndGrab;


        public override Pose CalculateTransform(HandInteractor interactor)
        {
            Debug.Assert(Collider);


            Vector3 colliderCenter = transform.TransformPoint(Collider.center);

            Vector3 centerToHand = interactor.transform.position - colliderCenter;



            Vector3 capsuleAxis;
            // Unity encodes the capsule direction as 0, 1 and 2 for the local X, Y and Z axes.
            switch (Collider.direction)
            {
                case 0: capsuleAxis = Vector3.right; break;
                case 1: capsuleAxis = Vector3.up; break;
                case 2: capsuleAxis = Vector3.forward; break;
                default: throw new Exception();
            }

            Vector3 capsuleAxisNormal = transform.rotation * capsuleAxis;

            float axialProjection = Vector3.Dot(capsuleAxisNormal, centerToHand);

            // E.g. height 2 and radius 0.25 clamp the projection to [-0.75, 0.75], the centres of
            // the two hemispheres.
            Vector3 projectedCenter = colliderCenter + capsuleAxisNormal * 
                Mathf.Clamp(axialProjection, 
                    -Collider.height * 0.5f + Collider.radius,
                     Collider.height * 0.5f - Collider.radius);



            // A plane through the origin removes the axial component of the hand's forward vector;
            // if forward is parallel to the axis, the result is zero and the hand's down vector is
            // used instead.
            Vector3 direction = new Plane(capsuleAxisNormal, 0).ClosestPointOnPlane(interactor.transform.forward);

            if (direction.sqrMagnitude < Mathf.Epsilon)
            {
                direction = new Plane(capsuleAxisNormal, 0).ClosestPointOnPlane(-interactor.transform.up);
            }


            Quaternion rotation;
            Vector3 position;
            
            
            if (!allowEndGrab || Mathf.Abs(axialProjection) < Collider.height * 0.5f - Collider.radius)
            {
                float handUp = Vector3.Dot(capsuleAxisNormal, interactor.transform.up);
                // Mathf.Sign chooses which way along the axis the hand's up points; a hand exactly
                // perpendicular defaults to the positive axis.
                if (Mathf.Abs(handUp) < Mathf.Epsilon) handUp = 1;
                
                rotation = Quaternion.LookRotation(direction, capsuleAxisNormal * Mathf.Sign(handUp));
                // Sign is -1 for a right hand, so it lands at +right × (radius + attachDistance)
                // and a left hand on the opposite side.
                position = projectedCenter - rotation * Vector3.right * (interactor.Sign * (Collider.radius + attachDistance));
            }
            
            else
            {
                Vector3 up = new Plane(capsuleAxisNormal, 0).ClosestPointOnPlane(interactor.transform.up);
                if (up.sqrMagnitude < Mathf.Epsilon)
                {
                    up = new Plane(capsuleAxisNormal, 0).ClosestPointOnPlane(-interactor.transform.right);
                }

                rotation = Quaternion.LookRotation(direction, up);
                // End grab: the attach point sits attachDistance past the hemisphere centre, on
                // the end the hand is nearest.
                position = projectedCenter + capsuleAxisNormal * (Mathf.Sign(axialProjection) * attachDistance);
            }


            return new Pose(position, rotation);
        }
    }
}
