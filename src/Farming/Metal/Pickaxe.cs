/*
 * Farming tool whose target sources are metal veins.
 */
namespace Farming.Metal
{
    public class Pickaxe : FarmingTool<Vein> { }
}
