/*
 * Asset that maps card ranks and suits to sprites. Rank n reads ranks element n - 1, and suits
 * index an array rebuilt from the four named fields after deserialization.
 */
using System;
using Klondike.Rules;
using UnityEngine;
using UnityEngine.Serialization;


namespace Klondike.GameUI
{
[CreateAssetMenu]
public class CardSprites : ScriptableObject
{
    
    [SerializeField]
    private SuitSprites suits;
    [SerializeField] private Sprite[] ranks = new Sprite[13];
    
    
    /// <summary>
    /// Rank 1 reads element 0 and rank 13 reads element 12.
    /// </summary>
    public Sprite ForRank(int rank) => ranks[rank - 1];

    public Sprite ForSuit(Suit suit) => suits[suit];
    
    
    [Serializable]
    private class SuitSprites : ISerializationCallbackReceiver
    {
    
        public Sprite hearts, diamonds, clubs, spades;

        public Sprite this[Suit suit] => array[(int) suit];
        
        private Sprite[] array;
    
        public void OnAfterDeserialize() {
            array = new[] { hearts, diamonds, clubs, spades };
        }

        public void OnBeforeSerialize() {
            // Nothing to do
        }
    }
}
}
