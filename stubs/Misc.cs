// Stand-in for the Unity engine: renderers, materials, textures, audio, cameras, gizmos, UnityEvents,
// scene management, UI Text and TextMeshPro. Renderers, audio and UI hold their data; nothing is drawn
// or played.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FilterMode { Point }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        private readonly Color[] pixels;
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        public int width { get; }
        public int height { get; }
        public FilterMode filterMode { get; set; }
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        /// <summary>
        /// Coordinates outside the texture throw or land in another row here; Unity clamps or
        /// repeats them according to the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        public void Apply() { }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Color color = Color.white;
        public Material() { }
        internal Material(Material source) { color = source.color; textures = new Dictionary<string, Texture>(source.textures); }
        public void SetTexture(string propertyName, Texture value) => textures[propertyName] = value;
        public Texture GetTexture(string propertyName) => textures.TryGetValue(propertyName, out var t) ? t : null;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials;
        public Material material
        {
            get
            {
                // Returns the stored material itself; Unity's material getter gives the renderer
                // its own copy on first use, so edits here reach every renderer sharing it.
                if (materials.Length == 0) materials = new[] { new Material() };
                return materials[0];
            }
            set => materials = new[] { value };
        }
    }

    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }
    public class MeshFilter : Component { }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];
        public float startWidth, endWidth;
        public void SetPositions(Vector3[] newPositions) => positions = newPositions.ToArray();
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true once set, as no clip ever finishes here; in Unity it turns false
        /// when playback ends.
        /// </summary>
        public void Play() => isPlaying = clip;
    }

    public class Camera : Behaviour
    {
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
    }

    // Editor drawing: nothing is drawn here.
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase { }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        // Only the editor's persistent listeners would be called: the stand-in has none.
        public void Invoke() { }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0)
        {
            foreach (var listener in listeners.ToList()) listener(arg0);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public GameObject[] GetRootGameObjects() => Engine.roots.Where(r => !r.keep).ToArray();
    }

    public static class SceneManager
    {
        internal static int activeSceneIndex;
        // Takes effect at the end of the frame: the host's builder for the index builds the scene.
        public static void LoadScene(int sceneBuildIndex) => Engine.pendingScene = sceneBuildIndex;
        public static Scene GetActiveScene() => new Scene { buildIndex = activeSceneIndex };
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text = "";
        public float alpha = 1f;
    }
}

namespace UnityEngine.XR
{
    [Flags]
    public enum InputTrackingState { None = 0, Position = 1, Rotation = 2 }
}

namespace UnityEngine.Serialization { internal static class Namespace { } }
namespace UnityEngine.Assertions { internal static class Namespace { } }
namespace UnityEngine.SpatialTracking { internal static class Namespace { } }
namespace UnityEngine.InputSystem.Utilities { internal static class Namespace { } }
