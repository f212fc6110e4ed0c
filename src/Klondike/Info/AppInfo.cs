/*
 * Sends Application.version to the listeners of appVersion each time the component is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.Events;


namespace Klondike.Info {
    
    public partial class AppInfo : MonoBehaviour {
        public AppInfo() {
            this.appVersion = new StringEvent();
        }

        void OnEnable() {
            this.appVersion.Invoke(Application.version);
        }

        
        /// <summary>
        /// A concrete, serializable subclass lets Unity serialize the generic string event.
        /// </summary>
        [Serializable]
        class StringEvent : UnityEvent<string> {}
    }
}
