/*
 * Keeps a set of listener components and calls each live one when raised. The list fixes the call
 * order, and the dictionary maps each listener to its slot, so adding, finding and removing one
 * each take constant time. Raise walks the list backwards. A removal asked for during that walk is
 * either applied at once or queued until the walk ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace VelteVio.ScriptableArchitecture.GameEvents
{
    [CreateAssetMenu(menuName = MenuNames.GameEvent)]
    public sealed class GameEvent : ScriptableObject
    {
        /// <summary>
        /// Maps each listener to its slot in listenerList; the two must stay in step.
        /// </summary>
        private readonly Dictionary<GameEventListener, int> listenerIndices = new Dictionary<GameEventListener, int>();
        /// <summary>
        /// Slot of the listener now being called, or -1 when no raise is running.
        /// </summary>
        private int firing = -1;
        private List<GameEventListener> toRemove;
        private List<GameEventListener> listenerList = new List<GameEventListener>();
        
        private void OnEnable()
        {
            // Rebuilds the slot map from the list whenever their sizes differ.
            if (listenerList.Count != listenerIndices.Count)
            {
                listenerIndices.Clear();
                for (int i = listenerList.Count - 1; i >= 0; i--)
                {
                    listenerIndices.Add(listenerList[i], i);
                }
            }
        }

        public void AddListener(GameEventListener listener)
        {
            if (listenerIndices.ContainsKey(listener))
            {
                return;
            }
            listenerIndices.Add(listener, listenerList.Count);
            listenerList.Add(listener);
        }
        
        public void RemoveListener(GameEventListener listener)
        {
            if (listenerIndices.TryGetValue(listener, out int index))
            {
                // During a raise, only the listener now being called is removed at once; any other
                // waits in toRemove until Raise finishes.
                if(firing != -1 && firing != index)
                {
                    toRemove ??= new List<GameEventListener>();
                    toRemove.Add(listener);
                    return;
                }
                // Swap-remove: removing A from [A,B,C] moves C into slot 0 and updates its index,
                // giving [C,B]. Dropping the map entry last matters when the removed item is
                // itself last, since the index update would otherwise re-add it.
                listenerList[index] = listenerList[listenerList.Count - 1];
                listenerIndices[listenerList[index]] = index;
                listenerList.RemoveAt(listenerList.Count - 1);
                listenerIndices.Remove(listener);
            }
        }

        public void Raise()
        {
            // Walking backwards means that removing the current slot pulls in an element that has
            // already been called.
            for (int i = listenerList.Count - 1; i >= 0; i--)
            {
                firing = i;
                var listener = listenerList[i];
                // Unity's boolean check skips destroyed listeners.
                if (listener)
                {
                    listener.OnEventRaised(this);
                }
            }
            firing = -1;
            // Queued removals run after firing is reset to -1, so each one now applies
            // immediately.
            if(toRemove?.Count > 0)
            {
                toRemove.ForEach(RemoveListener);
                toRemove.Clear();
            }
        }

        private void OnDisable()
        {
            listenerIndices.Clear();
            listenerList.Clear();
        }
    }
}
