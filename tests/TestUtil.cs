using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Klondike.Example;
using Klondike.GameUI;
using Klondike.Rules;
using Klondike.SceneManagement;
using UnityEngine;
using VelteVio.Persistence;

namespace Klondike.Tests
{
    /// <summary>Shared helpers: starting the program, reading Game's state, capturing the console.</summary>
    internal static class TestUtil
    {
        /// <summary>A first start with consent already given: empty prefs, the boot scene goes on to Home.</summary>
        public static Host FirstStart(int seed = 1)
        {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetInt("KlondikeTaC/Accepted", 1);
            typeof(KlondikeSceneManager).GetField("interstitialCount", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
            UnityEngine.Random.InitState(seed);
            return Restart();
        }

        /// <summary>The program started again: prefs stay, the cached save is read anew.</summary>
        public static Host Restart()
        {
            typeof(PlayerPrefsObject<GameSaves>).GetField("m_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            return new Host(new StringWriter());
        }

        /// <summary>A fresh game dealt from a seeded New game.</summary>
        public static Host NewGame(int seed = 1, Action<Host> options = null)
        {
            var host = FirstStart(seed);
            options?.Invoke(host);
            host.Command("new");
            return host;
        }

        public static Game Game => Host.InScenes<Game>().Single();

        public static GameState State => Field<GameState>(Game, "gameState");

        public static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

        public static string Name(Card card) =>
            (card.Rank switch { 1 => "A", 11 => "J", 12 => "Q", 13 => "K", _ => card.Rank.ToString() }) + "HDCS"[(int)card.Suit];

        /// <summary>What the action prints to the console (ads and analytics go there).</summary>
        public static string Console(Action action)
        {
            var previous = System.Console.Out;
            var captured = new StringWriter();
            System.Console.SetOut(captured);
            try
            {
                action();
            }
            finally
            {
                System.Console.SetOut(previous);
            }
            return captured.ToString();
        }
    }
}
