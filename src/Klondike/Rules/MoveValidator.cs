using System.Runtime.CompilerServices;
using System.Linq;
using UnityEngine;


namespace Klondike.Rules {
  public static class MoveValidator {
    /// <summary>
    /// True when the card is the top of its foundation and moves from there are allowed, the top of
    /// the waste, or face up in some tableau.
    /// </summary>
    public static bool IsPlayable(Card card, GameState gameState) {
      // Foundation or last of waste
      if(gameState.foundations[(int)card.Suit].LastOrDefault() == card) {
        return gameState.Rules.AllowMoveFromFoundation;
      }

      if(gameState.waste.LastOrDefault() == card) {
        return true;
      }

      // Any part of tableaux face up
      for(int i = 0; i < 7; ++i) {
        // IndexOf gives -1 for a card that is absent, so that tableau never matches.
        if(gameState.tableaux[i].IndexOf(card) >= gameState.tableauxFaceUp[i]) {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Checks ownership, the zone-change table, source rules, then destination rules, in that
    /// order.
    /// </summary>
    public static bool Validate(GameAction move, GameState gameState) {

      if(!gameState.GetZone(move.source).Contains(move.card)) {
        return false;
      }

      if(!gameState.Rules.CanChangeZone[(int)move.source.Kind, (int)move.dest.Kind]) {
        return false;
      }

      switch(move.source.Kind) {
        case ZoneKind.Talon:
          // Top of talon
          if(move.card !=
            gameState.talon[Mathf.Max(0, gameState.talon.Count - (gameState.Rules.Draw3 ? 3 : 1))]) {
            return false;
          }
          break;
        case ZoneKind.Waste:
          // Top of waste
          if(move.card != (move.dest.Kind == ZoneKind.Talon ? gameState.waste.First() : gameState.waste.Last())) {
            return false;
          }
          break;
        case ZoneKind.Tableau:
          // Face up card
          if(gameState.tableaux[move.source.Index].IndexOf(move.card) <
            gameState.tableauxFaceUp[move.source.Index]) {
            return false;
          }
          break;
        case ZoneKind.Foundation:
          if(!gameState.Rules.AllowMoveFromFoundation) {
            return false;
          }
          break;
      }

      switch(move.dest.Kind) {
        case ZoneKind.Talon:
          // Cards can be recycled to the talon if recycling is 
          // still allowed and the talon is empty
          return gameState.Rules.AllowRecycle(gameState.recyclesDone) && gameState.talon.Count == 0;
        case ZoneKind.Waste:
          // No rules on moving cards to the waste
          return true;
        case ZoneKind.Tableau:
          var tableauTop = gameState.tableaux[move.dest.Index].LastOrDefault();
          if(!tableauTop.IsValid) {
            // Kings can only be placed over an empty space
            return move.card.Rank == 13;
          }

          // Alternating colours and an 1 rank difference between cards
          return tableauTop.Suit.Red() != move.card.Suit.Red() && tableauTop.Rank - move.card.Rank == 1;
        case ZoneKind.Foundation:
          // Only the last card of a zone can go to a foundation
          if(move.card != gameState.GetZone(move.source).Last()) {
            return false;
          }

          // Matching foundation only
          if(move.card.Suit != (Suit)move.dest.Index) {
            return false;
          }

          var foundationTop = gameState.foundations[move.dest.Index].LastOrDefault();

          // One rank higher
          return move.card.Rank - foundationTop.Rank == 1;
      }

      return false;
    }
  }
}
