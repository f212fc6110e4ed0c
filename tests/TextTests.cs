/*
 * Checks that on-screen text follows the game and the chosen language, and how the localized and
 * TextMeshPro format components build their strings. The first test drives a whole Host through
 * commands and reads its rendered screen. The others build one component in a scene of its own
 * through InScene, then compare the TextMeshProUGUI text with the expected string.
 */
using System;
using System.IO;
using Klondike.Example;
using Klondike.Localization;
using Lean.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using VelteVio.ScriptableArchitecture.Components;
using VelteVio.ScriptableArchitecture.Variables;
using Xunit;

namespace Klondike.Tests
{
    public class TextTests
    {
        [Fact]
        public void ScreenTextsFollowTheGameInEitherLanguage()
        {
            // Consent is stored before the Host is made, so it starts without asking for it.
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetInt("KlondikeTaC/Accepted", 1);
            // CurrentLanguage is static and shared between tests, so it is set here and set back
            // to English at the end.
            LeanLocalization.CurrentLanguage = "English";
            UnityEngine.Random.InitState(5);
            var host = new Host(new StringWriter());
            Assert.Contains(Application.version, host.Render());

            host.Command("new");
            var screen = host.Render();
            Assert.Contains("Score: 0", screen);
            Assert.Contains("Moves: 0", screen);
            host.Command("tap talon");
            Assert.Contains("Moves: 1", host.Render());

            host.Command("language German");
            // After the switch, the move count carries on from 1 to 2 and the labels are German.
            host.Command("tap talon");
            screen = host.Render();
            Assert.Contains("Punkte: 0", screen);
            Assert.Contains("Züge: 2", screen);

            // 61 seconds read as 01:01, and the "01:0" prefix matches it.
            host.Command("wait 61");
            Assert.Contains("01:0", host.Render());

            host.totalScore.Value = 120;
            host.Command("home");
            Assert.Contains("Total score: 120", host.Render());
            LeanLocalization.CurrentLanguage = "English";
        }

        /// <summary>
        /// Resets the Engine, registers scene 9 whose build adds a "Text" object with T and runs
        /// setUp on it, loads that scene and steps once, so the component has run before it is
        /// returned.
        /// </summary>
        private static T InScene<T>(Action<T> setUp) where T : Component
        {
            Engine.Reset();
            T component = null;
            Engine.RegisterScene(9, "Texts", () =>
            {
                component = new GameObject("Text").AddComponent<T>();
                setUp(component);
            });
            SceneManager.LoadScene(9);
            Engine.Step(0.1f);
            return component;
        }

        [Fact]
        public void LocalizedFormatKeepsBracesWhenItCannotFormatOrHasNoArgs()
        {
            LeanLocalization.CurrentLanguage = "English";
            // "{braces}" is not a valid composite format item, so formatting this phrase would
            // throw, and the text is expected to keep the phrase as written.
            LeanLocalization.AddPhrase("Test Braces", "English", "{braces} {0}");
            var text = InScene<LocalizedTextMeshProFormat>(t =>
            {
                Host.Set(t, "translationName", "Test Braces");
                Host.Set(t, "formatArgs", new Variable[] { Engine.CreateAsset<IntVariable>() });
            });
            var label = text.GetComponent<TextMeshProUGUI>();
            Assert.Equal("{braces} {0}", label.text);
            // With no format args, the phrase is expected unchanged too, {0} included.
            Host.Set(text, "formatArgs", new Variable[0]);
            text.UpdateLocalization();
            Assert.Equal("{braces} {0}", label.text);
        }

        [Fact]
        public void LocalizedFormatFollowsItsVariablesPastAnEmptySlot()
        {
            LeanLocalization.CurrentLanguage = "English";
            LeanLocalization.AddPhrase("Test Slots", "English", "[{0}] {1}");
            var moves = Engine.CreateAsset<IntVariable>();
            var text = InScene<LocalizedTextMeshProFormat>(t =>
            {
                Host.Set(t, "translationName", "Test Slots");
                // The first slot is null; the expected "[] 4" shows it formats as empty, while
                // moves still fills {1}.
                Host.Set(t, "formatArgs", new Variable[] { null, moves });
            });
            // Set after the scene is loaded and with no refresh call, so the text must follow the
            // variable's change.
            moves.Value = 4;
            Assert.Equal("[] 4", text.GetComponent<TextMeshProUGUI>().text);
        }

        [Fact]
        public void TMProFormatTurnsBackslashNIntoALineBreak()
        {
            var min = Engine.CreateAsset<IntVariable>();
            min.Value = 3;
            var clock = InScene<SetTMProFormat>(c =>
            {
                c.text = c.GetComponent<TextMeshProUGUI>();
                // The escaped "\\n" is a backslash followed by n in the format; SetValue is
                // expected to turn it into a real line break.
                c.format = new StringReference("Time\\n{0}");
                c.args = new Variable[] { min };
            });
            clock.SetValue();
            Assert.Equal("Time\n3", clock.text.text);
        }
    }
}
