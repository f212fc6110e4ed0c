/*
 * Applies a validated GameAction to the GameState and returns a ProcessedMove with what is needed
 * to score and undo it. Process moves the card and every card above it as one block, flips a newly
 * exposed tableau card and counts recycles; Undo reverses that record on the same state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Klondike.Rules {
  [Serializable]
  public struct ProcessedMove {
    public Card[] cards;
    public Zone from;
    public Zone to;

    public int scoreDelta;

    public bool tableauUncovered;
    public bool recycle;
  }

  public static class MoveProcessor {
    public static ProcessedMove Process(
      GameAction move, GameState gameState) {

      var sourceZone = gameState.GetZone(move.source);
      var destZone = gameState.GetZone(move.dest);

      int cardIndex = sourceZone.IndexOf(move.card);

      // Move cards in one go to simplify and have simple undo
      var processedMove = new ProcessedMove {
        cards = sourceZone.Skip(cardIndex).ToArray(),
        from = move.source,
        to = move.dest,
        scoreDelta = gameState.Rules.ZoneChange[(int)move.source.Kind, (int)move.dest.Kind]
      };

      sourceZone.RemoveRange(cardIndex, sourceZone.Count - cardIndex);

      // Entering the talon or waste inverts the block's order; the array is reversed back so the
      // record keeps source order, which Undo re-appends as is.
      bool reverseCards = move.dest.Kind == ZoneKind.Talon || move.dest.Kind == ZoneKind.Waste;
      if(reverseCards) {
        Array.Reverse(processedMove.cards);
      }
      destZone.AddRange(processedMove.cards);
      if(reverseCards) {
        Array.Reverse(processedMove.cards);
      }

      // Uncover card at the tableau
      if(processedMove.tableauUncovered = move.source.Kind == ZoneKind.Tableau
        && gameState.tableauxFaceUp[move.source.Index] > 0
        && sourceZone.Count == gameState.tableauxFaceUp[move.source.Index]) {

        // Reached when the move took every face-up card, e.g. 4 cards with faceUp 3: moving index
        // 3 leaves 3 cards, so faceUp becomes 2 and the uncover score is added.
        --gameState.tableauxFaceUp[move.source.Index];

        processedMove.scoreDelta += gameState.Rules.UncoverTableauCard;
      }

      // Recycle
      if(processedMove.recycle = move.dest.Kind == ZoneKind.Talon) {
        // The penalty uses the count before this recycle, then the count goes up.
        processedMove.scoreDelta -= gameState.Rules.RecyclePenalty(gameState.recyclesDone++);
      }

      return processedMove;
    }

    /// <summary>
    /// Expects the most recent processed move, since it takes the last cards of the destination and
    /// appends them to the source.
    /// </summary>
    public static void Undo(ProcessedMove processedMove, GameState gameState) {

      var sourceZone = gameState.GetZone(processedMove.from);
      var destZone = gameState.GetZone(processedMove.to);

      sourceZone.AddRange(processedMove.cards);
      destZone.RemoveRange(destZone.Count - processedMove.cards.Length, processedMove.cards.Length);

      // Recover tableau card
      if(processedMove.tableauUncovered) {
        ++gameState.tableauxFaceUp[processedMove.from.Index];
      }
    }

  }
}
