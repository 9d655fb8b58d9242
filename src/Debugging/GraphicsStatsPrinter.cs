/*
 * Holds Text references for draw call and set pass counts and declares no methods.
 */
using UnityEngine;

using UnityEngine.UI;

namespace Debugging
{
    public class GraphicsStatsPrinter : MonoBehaviour
    {
        [SerializeField] private Text drawCallText;
        [SerializeField] private Text setPassText;
    }
}
