/*
 * Empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;

namespace GrabBehaviours.Book
{
    public class RecipeEductDisplay : MonoBehaviour
    {
    }
}
