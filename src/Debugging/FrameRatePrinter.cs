/*
 * Each frame, converts the last frame's duration to whole frames per second and shows it on the
 * sibling Text, colored by two editor thresholds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Debugging
{
    [RequireComponent(typeof(Text))]
    public class FrameRatePrinter : MonoBehaviour
    {
        private Text text;

        [SerializeField] private int yellowThreshold = 72;
        [SerializeField] private int redThreshold = 60;
        
        private void Awake()
        {
            text = GetComponent<Text>();
        }

        // Update is called once per frame
        private void Update()
        {
            // The cast truncates, so a 13.9 ms frame gives 71, not 72.
            int framerate = (int) (1f / Time.deltaTime);
            text.text = framerate.ToString();
            // Comparisons are strict, so exactly 60 shows red and exactly 72 shows yellow.
            text.color = framerate > redThreshold
                ? framerate > yellowThreshold
                    ? Color.white
                    : Color.yellow
                : Color.red;
        }
    }
}
