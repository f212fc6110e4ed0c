/*
 * Passes pointer drops on this object to the ZoneLayout on the same GameObject, which records the
 * drop.
 */
using Klondike.Rules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Klondike.GameUI
{
    [RequireComponent(typeof(ZoneLayout))]
    public class ZoneDropHandler : MonoBehaviour, IDropHandler
    {
        private ZoneLayout zoneLayout;

        public void OnDrop(PointerEventData eventData)
        {
            gameObject.GetComponent(ref zoneLayout).OnDrop(eventData);
        }
    }
}
