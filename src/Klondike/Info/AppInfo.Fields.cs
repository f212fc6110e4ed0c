using UnityEngine;


namespace Klondike.Info {
    
    public partial class AppInfo {
        /// <summary>
        /// Receives Application.version on each enable.
        /// </summary>
        [SerializeField] private StringEvent appVersion;
    }
}
