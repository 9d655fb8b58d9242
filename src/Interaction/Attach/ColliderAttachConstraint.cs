/*
 * Base for attach constraints that need a specific collider type; the non-generic class lets code
 * refer to any of them without naming T.
 */
using UnityEngine;

namespace Interaction.Attach
{
    public abstract class ColliderAttachConstraint : AttachConstraint { }

    public abstract class ColliderAttachConstraint<T> : ColliderAttachConstraint where T : Collider
    {
        /// <summary>
        /// Field assignment guarantee through RequieComponent.
        /// </summary>
        public T Collider { get; private set; }

        [SerializeField] protected float attachDistance = 0.005f;
        
        protected void Awake()
        {
            // RequireComponent on the subclasses keeps this non-null; marking it a trigger keeps
            // the hand-detection volume from blocking physically.
            Collider = GetComponent<T>();
            Collider.isTrigger = true;
        }
    }
}
