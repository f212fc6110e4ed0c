/*
 * Lists the four suits, with an extension that treats Hearts and Diamonds as red.
 */
using UnityEngine;


namespace Klondike.Rules {
  public enum Suit : int {
    Hearts,
    Diamonds,
    Clubs,
    Spades
  }

  public static class SuitExt {
    public static bool Red(this Suit suit) {
      return suit == Suit.Diamonds || suit == Suit.Hearts;
    }
  }
}
