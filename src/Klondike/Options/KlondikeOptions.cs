/*
 * Holds the game's six settings in one asset and tells subscribers which one changed. Every
 * property setter goes through Set, which stores the field and raises PropertyChanged with the
 * property's name only when the value differs. A subscriber can therefore react to the named
 * option, and a repeated assignment raises nothing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

namespace Klondike.Options
{
    [CreateAssetMenu]
    public class KlondikeOptions : ScriptableObject, INotifyPropertyChanged
    {
        [SerializeField]
        private bool vegas;
        [SerializeField]
        private bool draw3;
        [SerializeField]
        private bool hints;
        [SerializeField]
        private bool timer;
        [SerializeField]
        private bool audio;
        [SerializeField]
        private int gameBackgroundIndex;

        /// <summary>
        /// Carries only the property name, such as "Draw3"; the new value is already stored when it
        /// is raised, so a handler can read it from the property.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public bool Vegas
        {
            get => vegas;
            set => Set(ref vegas, value, nameof(Vegas));
        }

        public bool Draw3
        {
            get => draw3;
            set => Set(ref draw3, value, nameof(Draw3));
        }

        public bool Hints
        {
            get => hints;
            set => Set(ref hints, value, nameof(Hints));
        }

        public bool Timer
        {
            get => timer;
            set => Set(ref timer, value, nameof(Timer));
        }

        public bool Audio
        {
            get => audio;
            set => Set(ref audio, value, nameof(Audio));
        }

        public int GameBackgroundIndex
        {
            get => gameBackgroundIndex;
            set => Set(ref gameBackgroundIndex, value, nameof(GameBackgroundIndex));
        }

        /// <summary>
        /// Raises PropertyChanged only after the stored value has changed, so an equal assignment
        /// notifies no one.
        /// </summary>
        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
