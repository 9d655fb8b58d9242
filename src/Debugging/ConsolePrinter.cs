/*
 * Shows the latest Unity log message on a UI Text for messageDuration seconds while a progress bar
 * shrinks from full to zero. Each new message replaces the text and restarts the timer, so only
 * one removal coroutine runs at a time. Disabling unsubscribes from the log and stops that
 * coroutine.
 */
using System.Collections;

using UnityEngine;

using UnityEngine.UI;

namespace Debugging
{
    [RequireComponent(typeof(Text))]
    public class ConsolePrinter : MonoBehaviour
    {
        [SerializeField] private float messageDuration;
        [SerializeField] private RectTransform progressPanel;

        private Text text;
        private Coroutine logCoroutine;

        private void Awake()
        {
            text = GetComponent<Text>();
            text.text = "";
        }

        private void OnEnable()
        {
            Application.logMessageReceived += OnLog;
        }

        private void OnDisable()
        {
            Application.logMessageReceived -= OnLog;
            TryStopRemove();
        }

        /// <summary>
        /// The message type and stack trace are ignored, so warnings and errors display the same as
        /// plain logs.
        /// </summary>
        private void OnLog(string message, string stackTrace, LogType type)
        {
            text.text = message;
            TryStopRemove();
            ResetProgress();
            logCoroutine = StartCoroutine(RemoveMessage());
        }

        private IEnumerator RemoveMessage()
        {
            float progress = 0;
            while (progress < 1)
            {
                yield return null;
                // With messageDuration 2 at 60 fps, progress rises by about 0.0083 per frame, so
                // the bar reaches zero after about 120 frames.
                progress += Time.deltaTime / messageDuration;
                SetProgress(1 - progress);
            }

            ResetProgress();
            text.text = "";
            logCoroutine = null;
        }

        private void SetProgress(float value)
        {
            Vector3 scale = progressPanel.localScale;
            scale.x = value;
            progressPanel.localScale = scale;
        }

        private void ResetProgress()
        {
            SetProgress(0);
        }

        private void TryStopRemove()
        {
            if (logCoroutine == null)
                return;

            StopCoroutine(logCoroutine);
            logCoroutine = null;
        }
    }
}
