/*
 * Ties background music to the audio option: enabling initializes the manager, subscribes to
 * option changes and applies the current value, and later changes to that option are forwarded
 * until disable unsubscribes.
 */
using UnityEngine;
using Klondike.Options;

namespace Klondike.Audio {
    public class BgmController : MonoBehaviour {
        [SerializeField] private KlondikeOptions options = default; 
        [SerializeField] private AudioManager audioManager = default;

        void OnEnable() {
            audioManager.Initialize();
            // Removing first keeps a repeated enable from adding the handler twice.
            options.PropertyChanged -= Options_PropertyChanged;
            options.PropertyChanged += Options_PropertyChanged;
            OnAudioOptionChange( options.Audio );
        }
        void OnDisable() {
            options.PropertyChanged -= Options_PropertyChanged;
        }

        void Options_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Changes to other properties are ignored.
            if( e.PropertyName == nameof( options.Audio ) ) {
                OnAudioOptionChange( options.Audio );
            }
        }
        
        void OnAudioOptionChange(bool audio) {
            audioManager.SetBgm( audio );
        }
    }
}
