/*
 * Finds legal moves for hints and auto-play by building candidate GameActions and keeping those
 * MoveValidator.Validate accepts. GenerateMove picks a destination for one given card.
 * GenerateValidMoves and GenerateFirstValidMove walk the whole state in one fixed priority:
 * foundation moves, waste to tableau, runs headed by each column's first face-up card, foundation
 * to tableau, deeper tableau cards, then draw or recycle. HintKind bits switch the optional groups
 * on, and the two whole-state methods differ only in yielding every match or returning the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.Collections;


namespace Klondike.Rules {
  public static class MoveGenerator {
    /// <summary>
    /// Bits combine with |; All sets every bit and Default enables none of the optional move
    /// groups.
    /// </summary>
    [Flags]
    public enum HintKind {
      Default = 0,

      AllowMoveFromFoundation = 1 << 0,
      AllowFreeMoveBetweenTableaux = 1 << 1,
      IncludeDrawAndRecycle = 1 << 2,

      All = -1,
    }


    /// <summary>
    /// Returns the first valid destination or null. The card's own suit foundation is tried for any
    /// source, then tableaux 0 to 6 for waste and tableau sources, then tableaux for a foundation
    /// source when both the flag and the ruleset allow it.
    /// </summary>
    public static GameAction? GenerateMove(Card card, Zone source, GameState gameState,
      HintKind flags = HintKind.Default) {

      var move = new GameAction {
        card = card,
        source = source,
        dest = Zone.Foundation(card.Suit)
      };

      if(MoveValidator.Validate(move, gameState)) {
        return move;
      }

      if(source.Kind == ZoneKind.Waste) {
        // Test waste to tableau
        for(int i = 0; i < 7; ++i) {
          move.dest = Zone.Tableau(i);

          if(MoveValidator.Validate(move, gameState)) {
            return move;
          }
        }
      }

      if(source.Kind == ZoneKind.Tableau) {
        var tableau = gameState.tableaux[source.Index];
        int index = tableau.IndexOf(card);
        bool checkNonFaceUp = (flags & HintKind.AllowFreeMoveBetweenTableaux) == HintKind.AllowFreeMoveBetweenTableaux;
        // Without the free-move flag only the column's first face-up card may move, taking the run
        // above it; a king (rank 13) there is skipped when no face-down card lies beneath, as the
        // move would uncover nothing, e.g. faceUp 0 with a king at index 0.
        if(checkNonFaceUp ||
          (index == gameState.tableauxFaceUp[source.Index] && // Card is face up
           (card.Rank < 13 || gameState.tableauxFaceUp[source.Index] > 0))) { // There will be face-up card
          // Test tableau to tableau
          for(int i = 0; i < 7; ++i) {
            move.dest = Zone.Tableau(i);

            if(MoveValidator.Validate(move, gameState)) {
              return move;
            }
          }
        }
      }

      // Both the caller's flag and the ruleset must allow moves off a foundation.
      bool checkFromFoundation = (flags & HintKind.AllowMoveFromFoundation) == HintKind.AllowMoveFromFoundation;
      if(checkFromFoundation && gameState.Rules.AllowMoveFromFoundation && source.Kind == ZoneKind.Foundation) {
        // Test foundation to tableau
        for(int i = 0; i < 7; ++i) {
          move.dest = Zone.Tableau(i);

          if(MoveValidator.Validate(move, gameState)) {
            return move;
          }
        }
      }

      return null;
    }


    
    /// <summary>
    /// Lazily yields every valid move; the native zone map sits in the using block, so it is
    /// released when enumeration ends or the enumerator is disposed. The map is built once at the
    /// start, so the state should stay unchanged while the sequence is read.
    /// </summary>
    public static IEnumerable<GameAction> GenerateValidMoves(GameState gameState,
      HintKind flags = HintKind.Default) {
      //
      // These rules are defined as a sequence of tests that should be run one
      // after the other based on some precedence
      //
      using(var zones = new NativeArray<Zone>(52, Allocator.Temp)) {
        // zones[card] gives the pile holding a card, which the foundation search needs because it
        // knows the wanted card but not where it lies.
        gameState.GetZones(zones);

        for(int i = 0; i < 4; ++i) {
          // Test moves to the foundations
          int rank = gameState.foundations[i].LastOrDefault().Rank;
          // A foundation topped by rank 13 is complete; otherwise the next rank of that suit is
          // sought, e.g. a top of 4 in foundation 0 looks for the 5 of Hearts wherever it lies,
          // and Validate rejects it unless it is the top of a pile it may leave.
          if(rank < 13) {
            // Non-full foundation - test that the next card can be placed
            var card = new Card(rank + 1, (Suit)i);
            var move = new GameAction {
              card = card,
              source = zones[card],
              dest = Zone.Foundation(card.Suit)
            };

            if(MoveValidator.Validate(move, gameState)) {
              yield return move;
            }
          }
        }

        // Only the waste's top card can go to a tableau; the same move value is reused with each
        // column as destination.
        if(gameState.waste.Count > 0) {
          var result = new GameAction {
            card = gameState.waste.Last(),
            source = Zone.Waste
          };

          // Test waste to tableau
          for(int i = 0; i < 7; ++i) {
            result.dest = Zone.Tableau(i);

            if(MoveValidator.Validate(result, gameState)) {
              yield return result;
            }
          }
        }

        for(int i = 0; i < 7; ++i) {
          if(gameState.tableaux[i].Count > 0) {
            // Column i's first face-up card heads the movable run, so moving it carries every card
            // above it.
            var move = new GameAction {
              source = Zone.Tableau(i),
              card = gameState.tableaux[i][gameState.tableauxFaceUp[i]]
            };

            // A king already at the bottom of its column could only go to another empty column, so
            // it is skipped.
            if(move.card.Rank < 13 || gameState.tableauxFaceUp[i] > 0) {
              // Test tableau to tableau
              for(int j = 0; j < 7; ++j) {
                if(j != i) {
                  move.dest = Zone.Tableau(j);

                  if(MoveValidator.Validate(move, gameState)) {
                    yield return move;
                  }
                }
              }
            }
          }
        }

        // Test foundation to tableau
        if((flags & HintKind.AllowMoveFromFoundation) == HintKind.AllowMoveFromFoundation &&
          gameState.Rules.AllowMoveFromFoundation) {
          // Takes each foundation's top card, dropping those whose LastOrDefault is not a valid
          // card.
          foreach(var card in gameState.foundations.Select(Enumerable.LastOrDefault).Where(c => c.IsValid)) {
            var move = new GameAction {
              card = card,
              source = zones[card]
            };

            for(int i = 0; i < 7; ++i) {
              move.dest = Zone.Tableau(i);

              if(MoveValidator.Validate(move, gameState)) {
                yield return move;
              }
            }
          }
        }

        // Test tableau to tableau with free movement between cards
        if((flags & HintKind.AllowFreeMoveBetweenTableaux) == HintKind.AllowFreeMoveBetweenTableaux) {
          for(int i = 0; i < 7; ++i) {
            if(gameState.tableaux[i].Count > 0) {
              var move = new GameAction {
                source = Zone.Tableau(i)
              };

              // Cards above the first face-up one are tried as run heads, splitting a face-up run;
              // the first face-up card itself was handled earlier.
              for(int c = gameState.tableauxFaceUp[i] + 1; c < gameState.tableaux[i].Count; ++c) {
                move.card = gameState.tableaux[i][c];

                for(int j = 0; j < 7; ++j) {
                  if(j != i) {
                    move.dest = Zone.Tableau(j);

                    if(MoveValidator.Validate(move, gameState)) {
                      yield return move;
                    }
                  }
                }
              }
            }
          }
        }

        // Test draw and recycle
        if((flags & HintKind.IncludeDrawAndRecycle) == HintKind.IncludeDrawAndRecycle) {
          // A draw is offered while the talon has cards; only when it is empty is a recycle of the
          // whole waste considered, and Validate applies the recycle limit.
          if(gameState.talon.Count > 0) {
            // The draw names the lowest card taken, since Process moves it and all above: with 5
            // talon cards and Draw3 the index is 2, taking cards 2 to 4; with 2 cards Max clamps
            // to 0 and both are taken.
            var move = new GameAction {
              card = gameState.talon[Mathf.Max(0, gameState.talon.Count - (gameState.Rules.Draw3 ? 3 : 1))],
              source = Zone.Talon,
              dest = Zone.Waste
            };

            if(MoveValidator.Validate(move, gameState)) {
              yield return move;
            }
          } else if(gameState.waste.Count > 0) {
            // Naming the waste's bottom card makes Process move the entire waste back into the
            // talon, reversed.
            var move = new GameAction {
              card = gameState.waste.First(),
              source = Zone.Waste,
              dest = Zone.Talon
            };

            if(MoveValidator.Validate(move, gameState)) {
              yield return move;
            }
          }
        }
      }
    }

    /// <summary>
    /// Same search and priority as GenerateValidMoves, but returns the first accepted move or null,
    /// using index and count checks instead of LINQ and an iterator.
    /// </summary>
    public static GameAction? GenerateFirstValidMove(GameState gameState, HintKind flags = HintKind.Default) {
      //
      // These rules are defined as a sequence of tests that should be run one
      // after the other based on some precedence
      //
      using(var zones = new NativeArray<Zone>(52, Allocator.Temp)) {
        gameState.GetZones(zones);

        for(int i = 0; i < 4; ++i) {
          // Test moves to the foundations
          var foundation = gameState.foundations[i];
          int count = foundation.Count;
          // An empty foundation counts as rank 0, so the ace (rank 1) of that suit is sought.
          int rank = count == 0 ? 0 : foundation[count - 1].Rank;
          if(rank < 13) {
            // Non-full foundation - test that the next card can be placed
            var card = new Card(rank + 1, (Suit)i);
            var move = new GameAction {
              card = card,
              source = zones[card],
              dest = Zone.Foundation(card.Suit)
            };

            if(MoveValidator.Validate(move, gameState)) {
              return move;
            }
          }
        }

        if(gameState.waste.Count > 0) {
          var result = new GameAction {
            card = gameState.waste[gameState.waste.Count - 1],
            source = Zone.Waste
          };

          // Test waste to tableau
          for(int i = 0; i < 7; ++i) {
            result.dest = Zone.Tableau(i);

            if(MoveValidator.Validate(result, gameState)) {
              return result;
            }
          }
        }

        for(int i = 0; i < 7; ++i) {
          if(gameState.tableaux[i].Count > 0) {
            var move = new GameAction {
              source = Zone.Tableau(i),
              card = gameState.tableaux[i][gameState.tableauxFaceUp[i]]
            };

            if(move.card.Rank < 13 || gameState.tableauxFaceUp[i] > 0) {
              // Test tableau to tableau
              for(int j = 0; j < 7; ++j) {
                if(j != i) {
                  move.dest = Zone.Tableau(j);

                  if(MoveValidator.Validate(move, gameState)) {
                    return move;
                  }
                }
              }
            }
          }
        }

        // Test foundation to tableau
        if((flags & HintKind.AllowMoveFromFoundation) == HintKind.AllowMoveFromFoundation &&
          gameState.Rules.AllowMoveFromFoundation) {
          // The count check skips empty foundations; IsValid then guards the top card itself.
          foreach(var cards in gameState.foundations) {
            if(cards.Count > 0) {
              var card = cards[cards.Count - 1];
              if(card.IsValid) {
                var move = new GameAction {
                  card = card,
                  source = zones[card]
                };

                for(int i = 0; i < 7; ++i) {
                  move.dest = Zone.Tableau(i);

                  if(MoveValidator.Validate(move, gameState)) {
                    return move;
                  }
                }
              }
            }
          }
        }

        // Test tableau to tableau with free movement between cards
        if((flags & HintKind.AllowFreeMoveBetweenTableaux) == HintKind.AllowFreeMoveBetweenTableaux) {
          for(int i = 0; i < 7; ++i) {
            if(gameState.tableaux[i].Count > 0) {
              var move = new GameAction {
                source = Zone.Tableau(i)
              };

              for(int c = gameState.tableauxFaceUp[i] + 1; c < gameState.tableaux[i].Count; ++c) {
                move.card = gameState.tableaux[i][c];

                for(int j = 0; j < 7; ++j) {
                  if(j != i) {
                    move.dest = Zone.Tableau(j);

                    if(MoveValidator.Validate(move, gameState)) {
                      return move;
                    }
                  }
                }
              }
            }
          }
        }

        // Test draw and recycle
        if((flags & HintKind.IncludeDrawAndRecycle) == HintKind.IncludeDrawAndRecycle) {
          if(gameState.talon.Count > 0) {
            var move = new GameAction {
              card = gameState.talon[Mathf.Max(0, gameState.talon.Count - (gameState.Rules.Draw3 ? 3 : 1))],
              source = Zone.Talon,
              dest = Zone.Waste
            };

            if(MoveValidator.Validate(move, gameState)) {
              return move;
            }
          } else if(gameState.waste.Count > 0) {
            var move = new GameAction {
              card = gameState.waste.First(),
              source = Zone.Waste,
              dest = Zone.Talon
            };

            if(MoveValidator.Validate(move, gameState)) {
              return move;
            }
          }
        }
      }

      return null;
    }
  }
}
