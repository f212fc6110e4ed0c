/*
 * Registers itself with the chosen GameEvent while enabled and unregisters when disabled, turning
 * each raise into an invocation of its UnityEvent. Code can subscribe through Raised, which adds
 * to that same UnityEvent.
 */
using UnityEngine;
using UnityEngine.Events;

namespace VelteVio.ScriptableArchitecture.GameEvents
{
    public sealed class GameEventListener : MonoBehaviour
    {
        [SerializeField] 
        private GameEvent listenTo;

        [SerializeField] 
        private bool fireWhenEnabled;

        [SerializeField] 
        private bool executeInEditMode;

        [SerializeField] 
        private UnityEvent onEvent = new UnityEvent();

        public GameEvent ListenTo => listenTo;

        public event UnityAction Raised
        {
            add => onEvent.AddListener(value);
            remove => onEvent.RemoveListener(value);
        }
        
        private void OnEnable()
        {
            if (listenTo)
            {
                listenTo.AddListener(this);
            }

            // Invokes the response on every enable, whether or not an event is assigned.
            if (fireWhenEnabled)
            {
                onEvent.Invoke();
            }
        }

        private void OnDisable()
        {
            if (listenTo)
            {
                listenTo.RemoveListener(this);
            }
        }

        internal void OnEventRaised(GameEvent @event)
        {
            // Exceptions are logged rather than rethrown, so one failing response does not stop
            // GameEvent.Raise from reaching the remaining listeners.
            try
            {
                onEvent.Invoke();
            }
            catch(System.Exception e)
            {
                Debug.LogException(e, this);
            }
        }
    }
}
