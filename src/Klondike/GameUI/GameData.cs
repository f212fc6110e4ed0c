/*
 * Shared asset through which UI components pass input signals to one another: drag and click
 * state, the last drop, talon clicks, hint and undo requests, and a counted refresh flag. Nothing
 * here acts on these values; other code polls and resets them.
 */
using System;
using Klondike.Options;
using Klondike.Rules;
using Klondike.SceneManagement;
using UnityEngine;
using UnityEngine.Analytics;
using VelteVio.ScriptableArchitecture;

namespace Klondike.GameUI
{
    [CreateAssetMenu]
    public class GameData : ScriptableObject
    {
        [NonSerialized] public Card draggingCard;
        [NonSerialized] public Vector3 dragCardPressPosition;
        [NonSerialized] public Vector3 dragCardPositionDelta;
        [NonSerialized] public Card clickedCard;
        [NonSerialized] public Card doubleClickedCard;
        public DropData dropped;

        public bool TalonClicked { get; set; }

        /// <summary>
        /// Works as a counter. Setting true adds one, and setting false removes one but never goes
        /// below zero, so two sets to true followed by one false still read true.
        /// </summary>
        public bool RefreshAllCards
        {
            get { return RefreshAllCardsDelay > 0; }
            set
            {
                if (value)
                    RefreshAllCardsDelay++;
                else if (RefreshAllCardsDelay > 0)
                    RefreshAllCardsDelay--;
            }
        }

        public int RefreshAllCardsDelay { get; set; }

        public bool HintRequested { get; set; }
        
        public bool UndoRequested { get; set; }
    }

    public struct DropData
    {
        public Card card;
        public Zone zone;

        public static implicit operator bool(DropData dropData) => dropData.card.IsValid;
    }
}
