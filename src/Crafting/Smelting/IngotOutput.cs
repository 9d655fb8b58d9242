/*
 * Output socket that shows molten metal rising and then holds the finished ingot. The filling
 * transform's local z is interpolated between the min and max heights according to smelting
 * progress. SpawnIngot takes an ingot from the pool at the attach transform and selects it into
 * this socket, which makes IsEmpty false while it is held.
 */
using UnityEngine;

using Interaction;
using Pooling;

namespace Crafting.Smelting
{
    public class IngotOutput : OutputSocket
    {
        [Header("Filling")]
        [SerializeField] private Transform filling;
        [SerializeField] private float fillingMinHeight = -0.32f;
        [SerializeField] private float fillingMaxHeight = 0;

        public bool IsEmpty => !selectTarget;

        #region Runtime
        protected override void Awake()
        {
            base.Awake();

            UpdateFillingHeight(0);
        }

        public void UpdateFillingHeight(float progress)
        {
            Debug.Assert(progress >= 0 && progress <= 1);

            Vector3 position = filling.localPosition;
            // With the default heights, progress 0.5 places the filling at z = -0.16.
            position.z = Mathf.Lerp(fillingMinHeight, fillingMaxHeight, progress);
            filling.localPosition = position;
        }

        public void SpawnIngot(SmeltingProduct product)
        {
            GrabInteractable ingot = ObjectPool.RequestInstance<GrabInteractable>(
                product.AssetGuid,
                attachTransform.position,
                attachTransform.rotation);
            interactionManager.SelectEnter(this, ingot);
        }
        #endregion // Runtime
    }
}
