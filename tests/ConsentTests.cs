/*
 * Checks the Klondike example's consent flow end to end through Host, and tests the TaC
 * translation settings and the Catch coroutine wrapper directly, all on the stubbed engine.
 * Consent state is kept in PlayerPrefs, which the stub stores in a file that outlives each Host,
 * so the flow tests clear it first and read it back to check what was saved. Private fields of the
 * TaC types are filled by reflection through Set, so renaming those fields breaks these tests at
 * run time, not at compile time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Klondike.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using VelteVio.TaC;
using VelteVio.TaC.Internal;
using Xunit;
using Language = VelteVio.TaC.TermsAndConditions.Settings.Language;

namespace Klondike.Tests
{
    public class ConsentTests
    {
        /// <summary>
        /// Name of the active scene; the tests read it to see where the start-up and accept steps
        /// led.
        /// </summary>
        private static string Scene => SceneManager.GetActiveScene().name;

        /// <summary>
        /// Writes an instance field by name, public or private. A misspelt name makes GetField
        /// return null, and the call then throws NullReferenceException.
        /// </summary>
        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

        [Fact]
        public void FirstStart_ShowsConsentInPlayersLanguage_AcceptPostsAndGoesHome_NextStartGoesHome()
        {
            var culture = CultureInfo.CurrentUICulture;
            // With the stub, Application.systemLanguage follows this culture, so de-DE makes the
            // player's language German; the finally block restores the old culture for later
            // tests.
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            try
            {
                // Clears saved consent so that this host starts as a first launch.
                PlayerPrefs.DeleteAll();
                using (var host = new Host(new StringWriter()))
                {
                    Assert.Equal("TermsAndConditions", Scene);
                    Assert.Contains("Bevor du spielst", host.Render());
                    // Seen is stored as soon as the terms are shown, before any answer; Accepted
                    // stays 0 until an accept succeeds.
                    Assert.Equal(1, PlayerPrefs.GetInt("KlondikeTaC/Seen", 0));
                    Assert.Equal(0, PlayerPrefs.GetInt("KlondikeTaC/Accepted", 0));

                    host.Command("accept");
                    // One accept makes exactly one post, keyed by field name; lang is the
                    // SystemLanguage name, and the legal links are the German ones.
                    var post = Assert.Single(host.consentEndpoint.Posts);
                    Assert.Equal(SystemInfo.deviceUniqueIdentifier, post["id"]);
                    Assert.Equal(Application.identifier, post["game"]);
                    Assert.Equal("German", post["lang"]);
                    Assert.Equal("https://example.com/klondike/de/terms", post["legal.terms_conditions"]);
                    Assert.Equal("https://example.com/klondike/de/privacy", post["legal.privacy_policy"]);
                    Assert.Equal("Home", Scene);
                }
                // A new host made after the first is disposed reads the stored consent, so it
                // opens Home and posts nothing.
                using (var next = new Host(new StringWriter()))
                {
                    Assert.Equal("Home", Scene);
                    Assert.Empty(next.consentEndpoint.Posts);
                }
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void EndpointDown_AcceptSaysItFailedAndStays()
        {
            PlayerPrefs.DeleteAll();
            // consentDown makes posting fail, so accept cannot store consent.
            using var host = new Host(new StringWriter(), consentDown: true);
            Assert.DoesNotContain("could not be sent", host.Render());
            // Two accepts in a row: the failure text shows only after an attempt, and a repeated
            // failure still keeps the terms screen with its accept button.
            host.Command("accept");
            host.Command("accept");
            Assert.Equal("TermsAndConditions", Scene);
            Assert.Contains("could not be sent", host.Render());
            Assert.Contains("[accept]", host.Render());
            Assert.Equal(0, PlayerPrefs.GetInt("KlondikeTaC/Accepted", 0));
        }

        /// <summary>
        /// Builds a settings asset whose private translations array holds instances of the private
        /// nested TranslationPair type. Array.CreateInstance gives an array of that exact element
        /// type, which an object[] would not, so the reflected SetValue accepts it. A null fallback
        /// leaves defaultTranslation unset.
        /// </summary>
        private static TermsAndConditionsSettings Texts(TermsAndConditionsTranslation fallback, params (SystemLanguage, TermsAndConditionsTranslation)[] entries)
        {
            var pairType = typeof(TermsAndConditionsSettings).GetNestedType("TranslationPair", BindingFlags.NonPublic);
            var pairs = Array.CreateInstance(pairType, entries.Length);
            for (int i = 0; i < entries.Length; i++)
            {
                var pair = Activator.CreateInstance(pairType);
                Set(pair, "language", entries[i].Item1);
                Set(pair, "translation", entries[i].Item2);
                pairs.SetValue(pair, i);
            }
            return Engine.CreateAsset<TermsAndConditionsSettings>(s =>
            {
                Set(s, "translations", pairs);
                Set(s, "defaultTranslation", fallback);
            });
        }

        [Fact]
        public void TranslationsAsset_FallsBackToDefault_AndValidateNamesEachError()
        {
            var en = Engine.CreateAsset<TermsAndConditionsTranslation>();
            var de = Engine.CreateAsset<TermsAndConditionsTranslation>();
            var texts = Texts(de, (SystemLanguage.English, en), (SystemLanguage.German, de));
            // A language with no entry, French here, maps to the language whose translation is the
            // fallback, German, and the indexer then gives that translation.
            Assert.Equal(SystemLanguage.English, texts.GetLanguage(SystemLanguage.English));
            Assert.Equal(SystemLanguage.German, texts.GetLanguage(SystemLanguage.French));
            Assert.Same(en, texts[SystemLanguage.English]);
            Assert.Same(de, texts[SystemLanguage.French]);
            // A complete, consistent asset validates without throwing.
            texts.ValidateInternal();

            // Only the start of each message is compared, so a message may carry more detail after
            // it.
            void Fails(string message, TermsAndConditionsSettings s) =>
                Assert.StartsWith(message, Assert.Throws<InvalidOperationException>(s.ValidateInternal).Message);
            // In order, these are: no fallback, a fallback that no entry holds, English listed
            // twice, and a Spanish entry with no translation.
            Fails("Default Translation not set", Texts(null, (SystemLanguage.English, en)));
            Fails("Invalid Default Translation", Texts(de, (SystemLanguage.English, en)));
            Fails("Duplicate Language", Texts(en, (SystemLanguage.English, en), (SystemLanguage.English, de)));
            Fails("Missing translation for language Spanish", Texts(en, (SystemLanguage.English, en), (SystemLanguage.Spanish, null)));
        }

        [Fact]
        public void SettingsTranslations_RefuseDuplicateLanguage_AndAddOverwritesEntry()
        {
            var duplicate = new TermsAndConditions.Settings();
            Set(duplicate, "translations", new List<Language> { new Language { key = SystemLanguage.English }, new Language { key = SystemLanguage.English } });
            // Two entries with the same key make reading Translations throw rather than keep one
            // of them.
            Assert.Throws<ArgumentException>(() => duplicate.Translations);

            var translations = new TermsAndConditions.Settings().Translations;
            var english = translations[SystemLanguage.English];
            english.overrideTranslation = Engine.CreateAsset<TermsAndConditionsTranslation>();
            translations.Add(SystemLanguage.English, "terms", "policy");
            translations.Add(SystemLanguage.French, "termes", "politique");
            // Adding a language that is already present updates the existing entry in place,
            // replacing terms and policy and clearing its override.
            Assert.Same(english, translations[SystemLanguage.English]);
            Assert.Equal(("terms", "policy"), (english.terms, english.policy));
            Assert.Null(english.overrideTranslation);
            Assert.Equal("termes", translations[SystemLanguage.French].terms);
            Assert.Equal(4, translations.Count);
        }

        /// <summary>
        /// An enumerator whose second MoveNext throws. Call 1 sets Calls to 1 and returns true;
        /// call 2 sets it to 2 and throws. Current is the call count.
        /// </summary>
        private class ThrowsOnce : IEnumerator
        {
            public int Calls;
            public object Current => Calls;
            public bool MoveNext() => ++Calls == 2 ? throw new InvalidOperationException("step") : Calls < 5;
            public void Reset() { }
        }

        [Fact]
        public void Catch_ReportsThrowingStepOnce_AndEndsCoroutine()
        {
            var steps = new ThrowsOnce();
            var caught = new List<Exception>();
            var routine = steps.Catch(caught.Add);
            while (routine.MoveNext()) { }
            // Calls stays at 2, so once the wrapped step throws, the routine ends without calling
            // MoveNext again, and the handler gets that one exception.
            Assert.Equal(2, steps.Calls);
            Assert.Equal("step", Assert.Single(caught).Message);
        }
    }
}
