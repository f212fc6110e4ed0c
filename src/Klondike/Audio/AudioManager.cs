/*
 * Creates one background-music source from a prefab, keeps it across scene loads, and switches it
 * on or off on request.
 */
using UnityEngine;

namespace Klondike.Audio {
    [CreateAssetMenu]
    public class AudioManager : ScriptableObject {
        [SerializeField] private AudioSource bgmPrefab = default;
        private AudioSource bgmInstance;

        internal void Initialize() {
            if ( !bgmInstance ) {
                bgmInstance = Instantiate( bgmPrefab );
                DontDestroyOnLoad( bgmInstance );
            }
        }
        /// <summary>
        /// Initialize must run first, or the instance is unset.
        /// </summary>
        public void SetBgm(bool enabled) {
            bgmInstance.enabled = enabled;
        }
    }
}
