/*
 * Marks its GameObject in Awake so it survives scene loads.
 */
using UnityEngine;

namespace Utility {
    public class DontDestroyOnLoad : MonoBehaviour {
        private void Awake() => DontDestroyOnLoad(gameObject);
    }
}
