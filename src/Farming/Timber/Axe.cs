/*
 * Farming tool whose target sources are wood trees.
 */
using UnityEngine;

using Interaction;

namespace Farming.Timber
{
    public class Axe : FarmingTool<WoodTree> { }
}
