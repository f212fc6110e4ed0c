using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Klondike.Example;
using Klondike.GameUI;
using Klondike.Rules;
using Klondike.SceneManagement;
using UnityEngine;
using VelteVio.Persistence;

namespace Klondike.Tests
{
    /// <summary>Shared helpers: starting the program, reading the screen and Game's state, capturing the console.</summary>
    internal static class TestUtil
    {
        private const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic;

        /// <summary>
        /// A first start with consent already given: empty prefs, signed out, portrait screen, straight to Home. The prefs file is
        /// kept apart from other test runs sharing the working directory.
        /// </summary>
        public static Host FirstStart(int seed = 1)
        {
            EmptyPrefs();
            UnityEngine.Social.Active.Reset();
            PlayerPrefs.SetInt("KlondikeTaC/Accepted", 1);
            Screen.SetResolution(1080, 1920, true);
            UnityEngine.Random.InitState(seed);
            return Restart();
        }

        /// <summary>The program started again: prefs stay, static state (cached prefs, ad count) starts anew.</summary>
        public static Host Restart()
        {
            Forget<GameSaves>();
            Forget<Klondike.Social.SocialPrefs>();
            typeof(KlondikeSceneManager).GetField("interstitialCount", Static).SetValue(null, 0);
            return new Host(new StringWriter());
        }

        /// <summary>Empty prefs, kept apart from other test runs sharing the working directory.</summary>
        public static void EmptyPrefs()
        {
            Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"klondike-tests-{Environment.ProcessId}")).FullName;
            PlayerPrefs.DeleteAll();
        }

        /// <summary>Forgets the cached prefs object, as a restart of the program would.</summary>
        public static void Forget<T>() where T : PlayerPrefsObject<T> =>
            typeof(PlayerPrefsObject<T>).GetField("m_instance", Static).SetValue(null, null);

        /// <summary>A game dealt by New game from a seeded Home, with options set first.</summary>
        public static Host NewGame(int seed, params string[] options)
        {
            var host = FirstStart(seed);
            foreach (var option in options)
                host.Command("option " + option);
            host.Command("new");
            return host;
        }

        public static GameState State =>
            (GameState)typeof(Game).GetField("gameState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Host.InScenes<Game>().Single());

        /// <summary>The screen without the score, moves and time lines: the table and what is around it.</summary>
        public static string Board(string screen) =>
            Regex.Replace(screen, @"^(Score|Moves|\d\d:\d\d).*\r?\n", "", RegexOptions.Multiline);

        /// <summary>Row and column of a label on the screen.</summary>
        public static (int row, int col) Pos(Host host, string label)
        {
            var lines = host.Render().Split('\n');
            int row = Array.FindIndex(lines, l => Regex.IsMatch(l, $@"(^|\s){Regex.Escape(label)}(\s|$)"));
            return row < 0 ? (-1, -1) : (row, Regex.Match(lines[row], $@"(^|\s)({Regex.Escape(label)})(\s|$)").Groups[2].Index);
        }

        /// <summary>
        /// Every card home but KH, QS in t1, KS, QH in t2, KD in t3 and KC in t4, all face up; talon and waste empty.
        /// </summary>
        public static void NearlyWon()
        {
            var s = State;
            foreach (var zone in s.tableaux.Concat(s.foundations).Append(s.talon).Append(s.waste))
                zone.Clear();
            for (int suit = 0; suit < 4; suit++)
                s.foundations[suit].AddRange(Enumerable.Range(1, suit is 1 or 2 ? 12 : 11).Select(r => new Card(r, (Suit)suit)));
            s.tableaux[0].AddRange(new[] { new Card(13, Suit.Hearts), new Card(12, Suit.Spades) });
            s.tableaux[1].AddRange(new[] { new Card(13, Suit.Spades), new Card(12, Suit.Hearts) });
            s.tableaux[2].Add(new Card(13, Suit.Diamonds));
            s.tableaux[3].Add(new Card(13, Suit.Clubs));
            Array.Clear(s.tableauxFaceUp);
        }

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
