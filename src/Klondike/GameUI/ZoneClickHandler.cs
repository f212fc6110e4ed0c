/*
 * Turns a pointer click on a zone into a UnityEvent carrying that zone's Zone, which code can
 * subscribe to through Clicked alongside listeners wired in the inspector.
 */
using Klondike.Rules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Klondike.GameUI
{
    [RequireComponent(typeof(ZoneLayout))]
    public class ZoneClickHandler : MonoBehaviour, IPointerClickHandler
    {
        private ZoneLayout zoneLayout;
        [SerializeField] private ZoneEvent onClick = new ZoneEvent();

        public event UnityAction<Zone> Clicked
        {
            add => onClick.AddListener(value);
            remove => onClick.RemoveListener(value);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Debug.Log("Zone click", this);
            onClick.Invoke(gameObject.GetComponent(ref zoneLayout).Zone);
        }

        /// <summary>
        /// A concrete non-generic subclass lets Unity serialize the event in the inspector.
        /// </summary>
        [System.Serializable]
        private class ZoneEvent : UnityEvent<Zone>
        {
        }
    }
}
