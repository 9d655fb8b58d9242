/*
 * A Weapon whose head hits are what trigger crafting.
 */
using UnityEngine;

namespace Crafting
{
    public class CraftingHammer : Weapon {}
}
