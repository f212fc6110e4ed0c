/*
 * Defines four scoring presets and the rules they share. Score and permission tables are indexed
 * [source kind, destination kind] in ZoneKind order (Talon, Waste, Tableau, Foundation), and all
 * four presets use AllowedZoneChanges. AllowRecycle and RecyclePenalty read a per-preset penalty
 * array.
 */
using UnityEngine;


namespace Klondike.Rules {
  public class Ruleset {
    /// <summary>
    /// Waste to tableau 5, waste or tableau to foundation 10, foundation to tableau -15.
    /// </summary>
    private static readonly int[,] ClassicScore = new int[,] {
      { 0, 0, 0, 0 },
      { 0, 0, 5, 10 },
      { 0, 0, 0, 10 },
      { 0, 0, -15, 0 }
    };

    private static readonly int[,] VegasScore = new int[,] {
      { 0, 0, 0, 0 },
      { 0, 0, 0, 5 },
      { 0, 0, 0, 5 },
      { 0, 0, -5, 0 }
    };

    /// <summary>
    /// Talon to waste; waste to talon, tableau or foundation; tableau to tableau or foundation;
    /// foundation to tableau.
    /// </summary>
    private static readonly bool[,] AllowedZoneChanges = new bool[,] {
      { false, true, false, false },
      { true, false, true, true },
      { false, false, true, true },
      { false, false, true, false }
    };

    public static readonly Ruleset Classic = new Ruleset {
      ZoneChange = ClassicScore,
      UncoverTableauCard = 5,
      recyclePenalty = new[] { 100 },
      allowRecycleAfterLast = true
    };

    public static readonly Ruleset ClassicDraw3 = new Ruleset {
      ZoneChange = ClassicScore,
      UncoverTableauCard = 5,
      recyclePenalty = new[] { 0, 0, 20 },
      allowRecycleAfterLast = true,
      Draw3 = true
    };

    public static readonly Ruleset Vegas = new Ruleset {
      StartScore = -52,
      ZoneChange = VegasScore,
      recyclePenalty = new int[0]
    };

    public static readonly Ruleset VegasDraw3 = new Ruleset {
      StartScore = -52,
      ZoneChange = VegasScore,
      recyclePenalty = new int[2],
      Draw3 = true
    };

#pragma warning disable 0414
    private int[] recyclePenalty;

    private bool allowRecycleAfterLast;
#pragma warning restore 0414

    public bool[,] CanChangeZone { get; private set; } = AllowedZoneChanges;

    public int StartScore { get; private set; }
    public int[,] ZoneChange { get; private set; }
    public int UncoverTableauCard { get; private set; }

    private Ruleset() { }

    public bool AllowRecycle(int recyclesDone) {
      // Recycle n (counted from 0) is allowed while n is below the array length, or always with
      // allowRecycleAfterLast: Vegas's empty array allows none, VegasDraw3 allows two.
      return recyclesDone < recyclePenalty.Length || allowRecycleAfterLast;
    }

    public int RecyclePenalty(int recyclesDone) {
      // Entries past the end repeat the last one, so ClassicDraw3 charges 0, 0, then 20 for every
      // later recycle.
      return recyclePenalty[Mathf.Min(recyclesDone, recyclePenalty.Length - 1)];
    }

    public bool Draw3 { get; private set; }

    public bool AllowMoveFromFoundation {
      get {
        // True if any foundation row entry is allowed; the shared table allows foundation to
        // tableau.
        for(int i = 0; i < 4; ++i) {
          if(CanChangeZone[(int)ZoneKind.Foundation, i]) {
            return true;
          }
        }
        return false;
      }
    }

  }
}
