/*
 * Describes one move: a card, the zone it leaves and the zone it enters.
 */
using UnityEngine;


namespace Klondike.Rules {
  public struct GameAction {
    public Card card;
    public Zone source;
    public Zone dest;

    public override string ToString() {
      return $"[{nameof(GameAction)}: {card} from {source} to {dest}";
    }
  }
}
