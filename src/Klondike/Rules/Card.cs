/*
 * Packs a playing card into one serialized byte, with the rank in the upper bits and the suit in
 * the low two bits; equality, hashing and the int conversion all work on that byte.
 */
using System;
using UnityEngine;
using Rank = System.Int32;

namespace Klondike.Rules
{
    [Serializable]
    public struct Card : IEquatable<Card>
    {
        public Card(Rank rank, Suit suit)
        {
            // The rank is shifted above the two suit bits, so rank 12 with suit 2 gives 12*4+2 =
            // 50.
            _val = (byte)(rank << 2 | (int)suit);
        }

        private Card(byte val)
        {
            _val = val;
        }

        public Suit Suit {
            get { return (Suit)(_val & 3); }
        }

        public Rank Rank {
            get { return _val >> 2; }
        }

        public bool IsValid {
            // Ranks 1 to 13 with suits 0 to 3 fill bytes 4 to 55; rank 0, as in Null, falls below
            // 4.
            get { return _val >= 4 && _val < 56; }
        }

        public static Card FromIndex(int index)
        {
            // Index 0 maps to byte 4, the first rank-1 card; the int conversion below undoes this
            // by subtracting 4.
            return new Card((byte)(index + 4));
        }

        public override bool Equals(object obj)
        {
            return obj is Card && Equals((Card)obj);
        }

        public override int GetHashCode()
        {
            return _val.GetHashCode();
        }

        public bool Equals(Card other)
        {
            return _val == other._val;
        }

        public static bool operator ==(Card lhs, Card rhs)
        {
            return lhs._val == rhs._val;
        }

        public static bool operator !=(Card lhs, Card rhs)
        {
            return lhs._val != rhs._val;
        }

        public static implicit operator int(Card card)
        {
            return card._val - 4;
        }

        public static Card Null {
            get { return new Card(); }
        }

        public override string ToString()
        {
            return IsValid ? string.Format("{0} of {1}", rankNames[Rank], Suit) : string.Format("Invaid card {0}", _val);
        }

        private static readonly string[] rankNames = {
            string.Empty,
            "Ace",
            "2", "3", "4", "5", "6", "7", "8", "9", "10",
            "Jack",
            "Queen",
            "King"
        };
        [SerializeField]
        private byte _val;
    }
}
