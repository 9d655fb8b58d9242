/*
 * Shows the furnace drain during smelting by setting the alpha of one material on this object. The
 * material turns opaque on SmeltingStarted and transparent on SmeltingStopped and in Awake.
 */
using UnityEngine;

namespace Crafting.Smelting
{
    [RequireComponent(typeof(Furnace))]
    [RequireComponent(typeof(MeshRenderer))]
    public class SmeltingDrainOpacity : MonoBehaviour
    {
        [SerializeField] private int materialIndex;

        private MeshRenderer renderer;

        private void Awake()
        {
            Furnace furnace = GetComponent<Furnace>();

            renderer = GetComponent<MeshRenderer>();

            furnace.SmeltingStarted += OnSmeltingStart;
            furnace.SmeltingStopped += OnSmeltingStop;

            SetAlpha(0);
        }

        private void OnSmeltingStart()
        {
            SetAlpha(1);
        }

        private void OnSmeltingStop()
        {
            SetAlpha(0);
        }

        private void SetAlpha(float alpha)
        {
            // materialIndex must lie within the renderer's material array; only the alpha changes
            // and the RGB channels are kept.
            Color color = renderer.materials[materialIndex].color;
            color.a = alpha;
            renderer.materials[materialIndex].color = color;
        }
    }
}
