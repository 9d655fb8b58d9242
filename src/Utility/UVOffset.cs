/*
 * Empty component whose only effect is requiring a MeshFilter.
 */
using UnityEngine;

namespace Utility {
    [RequireComponent(typeof(MeshFilter))]
    public class UVOffset : MonoBehaviour {
    }
}
