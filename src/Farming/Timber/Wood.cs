/*
 * Burnable wood piece with a length and an axis that WoodTree aligns along the log; Awake
 * normalizes the axis after the base setup.
 */
using Crafting.Fire;
using UnityEngine;

namespace Farming.Timber
{
    public class Wood : HeatSource
    {
        [SerializeField] private Vector3 direction;
        [SerializeField] private float length;

        public Vector3 Direction => direction;
        public float Length => length;

        protected override void Awake()
        {
            base.Awake();

            direction.Normalize();
        }
    }
}
