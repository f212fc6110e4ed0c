/*
 * Walks a pile kept as a linked list: nextPointers, looked up by a card, gives the card after it,
 * and iteration stops once the next card equals end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;


namespace Klondike.Rules {
  public struct ZoneIterator : IEnumerator<Card> {
    private Card current;
    private Card next;
    private Card end;

    [ReadOnly]
    private NativeArray<Card> nextPointers;

    public ZoneIterator(Card head, NativeArray<Card> nextPtrs, Card end = default(Card)) {
      current = default(Card);
      next = head;
      nextPointers = nextPtrs;
      this.end = end;
    }

    public Card Current => current;

    object IEnumerator.Current => Current;

    public void Dispose() { }

    /// <summary>
    /// Current stays default until the first MoveNext; Reset is not supported.
    /// </summary>
    public bool MoveNext() {
      if(next == end) {
        return false;
      }
      current = next;
      next = nextPointers[next];
      return true;
    }

    public void Reset() {
      throw new NotSupportedException();
    }
  }
}
