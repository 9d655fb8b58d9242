/*
 * Base for components that turn a hand interactor into a constrained world pose for the attached
 * object.
 */
using UnityEngine;

namespace Interaction.Attach
{
    [DisallowMultipleComponent]
    public abstract class AttachConstraint : MonoBehaviour
    {
        /// <summary>
        /// Calculates the attachment transform while taking into account travel constraints
        /// </summary>
        /// <param name="interactor">Interactor that is doing the attaching</param>
        /// <returns>Target world position that the attachable should take according to the constraint</returns>
        public abstract Pose CalculateTransform(HandInteractor interactor);

        /// <summary>
        /// Unity invokes Reset only in the editor, so constraints added at runtime leave the
        /// collider's trigger setting untouched.
        /// </summary>
        protected void Reset()
        {
            GetComponent<Collider>().isTrigger = true;
        }
    }
}
