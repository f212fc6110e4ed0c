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

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Vegas
        {
            get => vegas;
            set
            {
                if (vegas == value) return;
                vegas = value;
                OnPropertyChanged(nameof(Vegas));
            }
        }

        public bool Draw3
        {
            get => draw3;
            set
            {
                if (draw3 == value) return;
                draw3 = value;
                OnPropertyChanged(nameof(Draw3));
            }
        }

        public bool Hints
        {
            get => hints;
            set
            {
                if (hints == value) return;
                hints = value;
                OnPropertyChanged(nameof(Hints));
            }
        }

        public bool Timer
        {
            get => timer;
            set
            {
                if (timer == value) return;
                timer = value;
                OnPropertyChanged(nameof(Timer));
            }
        }

        public bool Audio
        {
            get => audio;
            set
            {
                if (audio == value) return;
                audio = value;
                OnPropertyChanged(nameof(Audio));
            }
        }

        public int GameBackgroundIndex
        {
            get => gameBackgroundIndex;
            set
            {
                if (gameBackgroundIndex == value) return;
                gameBackgroundIndex = value;
                OnPropertyChanged(nameof(GameBackgroundIndex));
            }
        }

        /// <summary>
        /// Raised only after the stored value has changed, so an equal assignment notifies no one.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
