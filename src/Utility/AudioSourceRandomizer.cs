/*
 * Plays a randomly chosen clip from a list on the attached AudioSource. A clip is chosen on Awake
 * and chosen again on every PlayRandom call before playing.
 */
using System;
using UnityEngine;

namespace Utility {
    [RequireComponent(typeof(AudioSource))]
    public class AudioSourceRandomizer : MonoBehaviour {
        #region Fields

        [SerializeField] private AudioClip[] clips;
        
        private AudioSource audioSource;
        
        #endregion

        #region Animation Event Callbacks

        public void PlayRandom() {
            RandomizeClip();
            audioSource.Play();
        }
        
        #endregion

        #region Runtime Callbacks

        private void Awake() {
            audioSource = GetComponent<AudioSource>();
            RandomizeClip();
        }

        #endregion

        #region Private Methods

        private void RandomizeClip() {
            // Range with int bounds excludes the maximum, so every clip index is possible. Clips
            // must not be empty.
            audioSource.clip = clips[UnityEngine.Random.Range(0, clips.Length)];
        }

        #endregion
    }
}
