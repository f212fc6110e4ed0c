/*
 * Holds the settings, seed, move history and timing of one game, plus a container that stores at
 * most one such game alongside running classic and Vegas score totals. GameSaves.Save sizes its
 * array to zero or one slot before calling the base class Save(), so passing null clears the slot,
 * as Delete does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Klondike.Rules;
using UnityEngine;
using UnityEngine.Events;
using VelteVio.Persistence;

namespace Klondike.GameUI
{
    [Serializable]
    public class GameSave
    {
        public bool draw3;
        public bool vegas;
        public bool hints;
        public bool timer;
        public int seed;
        public List<ProcessedMove> history;
        public int undoPerformed;
        public float gameTime;
    }
    [Serializable]
    public class GameSaves: PlayerPrefsObject<GameSaves>
    {
        [SerializeField]
        GameSave[] saves = new GameSave[0];

        /// <summary>
        /// False when the array is null, empty, or holds a null entry.
        /// </summary>
        public bool HasSave => saves?.Length > 0 && saves[0] != null;
        public GameSave Current => saves?.FirstOrDefault();
        public long totalClassicScore;
        public long totalVegasScore;
        public void Save(GameSave save)
        {
            // A null save shrinks the array to empty; otherwise one slot is kept and overwritten
            // below.
            Array.Resize(ref saves, save==null?0:1);
            if (save!=null)
            {
                saves[0] = save;
            }
            Save();
        }
        public void Delete()
        {
            Array.Resize(ref saves, 0);
            Save();

        }
    }
}
