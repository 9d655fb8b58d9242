/*
 * Attaches a hand against a sphere collider, keeping the hand's current rotation and moving only
 * its position.
 */
using UnityEngine;

namespace Interaction.Attach
{
    [RequireComponent(typeof(SphereCollider))]
    public class SphereAttachConstraint : ColliderAttachConstraint<SphereCollider>
    {
        public override Pose CalculateTransform(HandInteractor interactor)
        {
            Quaternion rotation = interactor.attachTransform.rotation;

            // Pushed out from the centre along the hand's right axis, e.g. radius 0.1 with the
            // default distance 0.005 gives 0.105, with the side chosen by Sign.
            Vector3 position = transform.TransformPoint(Collider.center) -
                (Collider.radius + attachDistance) * interactor.Sign * interactor.attachTransform.right;


            return new Pose(position, rotation);
        }
    }
}
