/*
 * Decides whether to show the terms-and-conditions scene and holds its configuration. Show reads
 * an accepted flag from PlayerPrefs under a key prefix taken from Settings. When the flag is set,
 * Show loads the next scene directly; otherwise it stores the Settings in the static settings
 * field and loads the terms scene. Settings carries scene names, per-language links and the
 * dev/live choice, and TermsAndConditionsTranslation holds localized texts as an asset. The
 * editor-only Validate methods throw InvalidOperationException naming the first misconfiguration
 * they find.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace VelteVio.TaC
{
    [CreateAssetMenu]
    public class TermsAndConditionsTranslation : ScriptableObject
    {
        public string title;

        [TextArea]
        public string description;

        [FormerlySerializedAs("link1")]
        public string terms;

        [FormerlySerializedAs("link2")]
        public string policy;

        public string accept;
    }

    public static class TermsAndConditions
    {
        /// <summary>
        /// Stores flags in PlayerPrefs as 1 or 0 under keys built from the prefix; for example,
        /// prefix "myGame" keeps Accepted under "myGame/Accepted".
        /// </summary>
        internal class PersistentSettings
        {
            private readonly string prefix;

            public PersistentSettings(string prefix)
            {
                this.prefix = prefix;
            }

            internal static string GetPPKey(string prefix, string part) => $"{prefix}/{part}";

            public bool Seen
            {
                get => PlayerPrefs.GetInt(GetPPKey(prefix, nameof(Seen)), 0) != 0;
                set => PlayerPrefs.SetInt(GetPPKey(prefix, nameof(Seen)), value ? 1 : 0);
            }

            public bool Accepted
            {
                get => PlayerPrefs.GetInt(GetPPKey(prefix, nameof(Accepted)), 0) != 0;
                set => PlayerPrefs.SetInt(GetPPKey(prefix, nameof(Accepted)), value ? 1 : 0);
            }
        }

        /// <summary>
        /// Assigned by Show just before the terms scene loads; null until then.
        /// </summary>
        internal static TermsAndConditions.Settings settings;

        public enum ApiDeveloperMode
        {
            FromDebugBuild,
            ForceDev,
            ForceLive,
        }

        [Serializable]
        public class Settings
        {
            public string playerPrefsKey;
            [Internal.SceneReference]
            public string termsAndConditionsScene;
            [Internal.SceneReference]
            public string nextScene;

            [SerializeField]
            private List<Language> translations;

            private Dictionary<SystemLanguage, Language> c_Translations;

            public Settings()
            {
                termsAndConditionsScene = "TermsAndConditions";
                translations = new List<Language> { new Language { key = SystemLanguage.English }, new Language { key = SystemLanguage.German }, new Language { key = SystemLanguage.Spanish }, };
            }

            [SerializeField]
            internal ApiDeveloperMode developerMode;

            /// <summary>
            /// FromDebugBuild follows Debug.isDebugBuild, so development builds report dev mode and
            /// release builds do not. The setter can only pick ForceDev or ForceLive, never
            /// FromDebugBuild again.
            /// </summary>
            public bool DeveloperMode
            {
                get
                {
                    switch(developerMode)
                    {
                        case ApiDeveloperMode.ForceDev: return true;
                        case ApiDeveloperMode.ForceLive: return false;
                        default: return UnityEngine.Debug.isDebugBuild;
                    }
                }
                set => developerMode = value ? ApiDeveloperMode.ForceDev : ApiDeveloperMode.ForceLive;
            }

            /// <summary>
            /// Built from the serialized list on first access and then cached, so later changes to
            /// the list are not seen. A null list gives an empty map, and ToDictionary throws when
            /// two entries share a language.
            /// </summary>
            public Dictionary<SystemLanguage, Language> Translations => c_Translations ?? (c_Translations = (translations ?? new List<Language>()).ToDictionary(k => k.key));

            /// <summary>
            /// A new set is built on each call, so changing it does not affect the translations.
            /// </summary>
            public HashSet<SystemLanguage> Languages => new HashSet<SystemLanguage>(Translations.Keys);

            [Serializable]
            public class Language
            {
                public SystemLanguage key;
                [FormerlySerializedAs("link1")]
                public string terms;
                [FormerlySerializedAs("link2")]
                public string policy;
                public TermsAndConditionsTranslation overrideTranslation;
            }
        }

        /// <summary>
        /// Inserts or updates an entry; an existing entry has all three fields overwritten, so
        /// omitting overrideTranslation resets it to null.
        /// </summary>
        public static void Add(this Dictionary<SystemLanguage, Settings.Language> d, SystemLanguage key, string terms, string policy, TermsAndConditionsTranslation overrideTranslation = null)
        {
            if(!d.TryGetValue(key, out var value))
                d[key] = value = new Settings.Language();

            value.terms = terms;
            value.policy = policy;
            value.overrideTranslation = overrideTranslation;
        }

        public static bool Show(Settings settings)
        {
            PersistentSettings pp = new PersistentSettings(settings.playerPrefsKey);

            if(pp.Accepted)
            {
                // terms already accepted
                SceneManager.LoadScene(settings.nextScene);
                return false;
            }

            // TaC not accepted yet
            // we need to show the popup
            TermsAndConditions.settings = settings;
            SceneManager.LoadScene(settings.termsAndConditionsScene);
            return true;
        }

        #region Editor Validation

        /// <summary>
        /// Calls to these methods are removed unless UNITY_EDITOR is defined, so builds without it
        /// skip validation.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        private static void ValidateStringNotEmpty(string apiKey, string what)
        {
            if(string.IsNullOrEmpty(apiKey))
                throw new InvalidOperationException($"{what} not set");
        }

        [Conditional("UNITY_EDITOR")]
        private static void ValidateTranslations(Settings s)
        {
            Dictionary<SystemLanguage, Settings.Language> translation;
            // Reading Translations can throw from ToDictionary on duplicate keys; the exception is
            // rethrown with a clearer message.
            try { translation = s.Translations; }
            catch (Exception e) { throw new InvalidOperationException("Duplicate entry in serialized Translations settings", e); }

            if(translation == null || translation.Count == 0)
                throw new InvalidOperationException("No Translations setup");

            foreach (var pair in translation)
            {
                // value check
                if(!Enum.IsDefined(typeof(SystemLanguage), pair.Key))
                    throw new InvalidOperationException($"Unknown Language: {pair.Key}");
                
                // Each language needs both links non-empty; the first missing one aborts
                // validation.
                if(string.IsNullOrEmpty(pair.Value.terms) || string.IsNullOrEmpty(pair.Value.policy))
                    throw new InvalidOperationException($"Missing link for {pair.Key}");
            }
        }

        [Conditional("UNITY_EDITOR")]
        private static void ValidateScene(string sceneName, string message)
        {
            if(string.IsNullOrEmpty(sceneName))
                throw new InvalidOperationException($"{message} is not set");

            // check if scene is added to build settings
            var scene = $"{sceneName}.unity";
            // Compares only the file name, so "TermsAndConditions" matches
            // "Assets/Scenes/TermsAndConditions.unity" in any folder.
            for (var i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
            {
                if(scene == SceneUtility.GetScenePathByBuildIndex(i).Split('/').Last())
                    return;
            }

            throw new InvalidOperationException($"{sceneName} is not a valid scene for {message}. add it to build settings");
        }

        #endregion
    }
}
