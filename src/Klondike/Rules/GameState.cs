/*
 * Holds the changing layout of a deal: four foundations, seven tableau columns, the talon, the
 * waste and the recycle count. Each pile is a list from bottom to top, so its last card is the
 * playable one. GetZone maps a Zone to its list, and GetZones fills a card-indexed map of every
 * card's zone for the move generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.Collections;


namespace Klondike.Rules {
  public class GameState {
    public readonly List<Card>[] foundations = {
      new List<Card>(13),
      new List<Card>(13),
      new List<Card>(13),
      new List<Card>(13)
    };

    public readonly List<Card>[] tableaux = {
      new List<Card>( 1),
      new List<Card>( 2),
      new List<Card>( 3),
      new List<Card>( 4),
      new List<Card>( 5),
      new List<Card>( 6),
      new List<Card>( 7)
    };

    /// <summary>
    /// Index of the first face-up card in each column, which is also the number of face-down cards
    /// beneath it; the starting values 0 to 6 leave only the last card of columns sized 1 to 7 face
    /// up.
    /// </summary>
    public readonly int[] tableauxFaceUp = {
      0,
      1,
      2,
      3,
      4,
      5,
      6
    };

    public readonly List<Card> talon = new List<Card>(52);
    public readonly List<Card> waste = new List<Card>();

    /// <summary>
    /// Waste-to-talon recycles so far; MoveProcessor increments it and Ruleset reads it for the
    /// limit and the penalty.
    /// </summary>
    public int recyclesDone;

    public GameState(Ruleset rules) {
      if(rules == null) {
        throw new ArgumentNullException(nameof(rules));
      }
      Rules = rules;
    }

    public Ruleset Rules { get; }


    public List<Card> GetZone(Zone zone) {
      switch(zone.Kind) {
      case ZoneKind.Talon:
        return talon;
      case ZoneKind.Waste:
        return waste;
      case ZoneKind.Tableau:
        return tableaux[zone.Index];
      case ZoneKind.Foundation:
        return foundations[zone.Index];
      default:
        throw new IndexOutOfRangeException($"{nameof(zone)}.{nameof(zone.Kind)}");
      }
    }

    public List<Card> GetZone(Card card) {
      if(!card.IsValid) {
        return null;
      }
      foreach(var zone in tableaux.Concat(foundations).Concat(new[] { talon, waste })) {
        if(zone.Contains(card)) {
          return zone;
        }
      }
      throw new ArgumentException($"Card {card} was valid but no zone found");
    }

    public IEnumerable<Card> ZoneAfter(Card card) {
      var zone = GetZone(card);
      if(zone == null) {
        return null;
      }
      return zone.Skip(zone.IndexOf(card));
    }


    public void GetZones(NativeSlice<Zone> zones) {
      foreach(var card in talon) {
        zones[card] = Zone.Talon;
      }
      foreach(var card in waste) {
        zones[card] = Zone.Waste;
      }
      for(int i = 0; i < 4; ++i) {
        foreach(var card in foundations[i]) {
          zones[card] = Zone.Foundation((Suit)i);
        }
      }
      for(int i = 0; i < 7; ++i) {
        foreach(var card in tableaux[i]) {
          zones[card] = Zone.Tableau(i);
        }
      }
    }
  }
}
