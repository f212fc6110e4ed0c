/*
 * Packs a pile reference into one serializable byte, with the kind in the low two bits and the
 * index above them.
 */
using System;

using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;

using Unity.Jobs;
using Unity.Collections;

namespace Klondike.Rules {
  public enum ZoneKind : int {
    Talon,
    Waste,
    Tableau,
    Foundation
  }

  [Serializable]
  public struct Zone {
    [SerializeField] private byte _val;

    public Zone(ZoneKind kind, int index) {
      // E.g. Tableau(5) is 5<<2|2 = 22, giving Kind 22&3 = 2 and Index 22>>2 = 5; indexes up to 63
      // fit.
      _val = (byte)(index << 2 | (int)kind);
    }

    public ZoneKind Kind => (ZoneKind)(_val & 3);
    public int Index => _val >> 2;

    public static Zone Talon => new Zone(ZoneKind.Talon, 0);
    public static Zone Waste => new Zone(ZoneKind.Waste, 0);

    public static Zone Tableau(int index) {
      return new Zone(ZoneKind.Tableau, index);
    }

    public static Zone Foundation(Suit suit) {
      return new Zone(ZoneKind.Foundation, (int)suit);
    }

    public override string ToString() {
      return $"{Kind} {Index}";
    }
  }
}
