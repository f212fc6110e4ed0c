/*
 * Maps languages to translation assets, with a default translation as fallback, configured as an
 * asset. The indexer and GetLanguage both fall back to the default when a language is not listed.
 * DefaultLanguage finds the language whose pair holds the default asset. ValidateInternal checks
 * the setup these lookups rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VelteVio.TaC
{
    [CreateAssetMenu]
    internal class TermsAndConditionsSettings : ScriptableObject
    {
        [Serializable]
        private class TranslationPair
        {
            public SystemLanguage language;
            public TermsAndConditionsTranslation translation;
        }

        [SerializeField]
        private TermsAndConditionsTranslation defaultTranslation;

        [SerializeField]
        private TranslationPair[] translations = new[]
        {
            new TranslationPair { language = SystemLanguage.English },
            new TranslationPair { language = SystemLanguage.German },
            new TranslationPair { language = SystemLanguage.Spanish },
        };

        /// <summary>
        /// A linear scan where the first matching pair wins; an unlisted language gets
        /// defaultTranslation, which is null if it was never set.
        /// </summary>
        public TermsAndConditionsTranslation this[SystemLanguage language]
        {
            get
            {
                foreach (var pair in translations)
                {
                    if (pair.language == language)
                        return pair.translation;
                }

                return defaultTranslation;
            }
        }

        /// <summary>
        /// First throws InvalidOperationException if no pair references the default translation.
        /// </summary>
        public SystemLanguage DefaultLanguage => translations.First(t => t.translation == defaultTranslation).language;

        public HashSet<SystemLanguage> Languages => new HashSet<SystemLanguage>(translations.Select(t => t.language));

        /// <summary>
        /// For example, with English, German and Spanish listed and English holding the default,
        /// French returns English while German returns German.
        /// </summary>
        public SystemLanguage GetLanguage(SystemLanguage language)
        {
            foreach (var pair in translations)
            {
                if (pair.language == language)
                    return pair.language;
            }

            return DefaultLanguage;
        }

        public void ValidateInternal()
        {
            if(!defaultTranslation)
                throw new InvalidOperationException("Default Translation not set");
            
            if(translations.All(t => t.translation != defaultTranslation))
                throw new InvalidOperationException("Invalid Default Translation. must be one of the defined languages");

            // Builds a dictionary only to detect duplicate languages; the result is discarded.
            try { translations.ToDictionary(k => k.language); }
            catch (Exception e) { throw new InvalidOperationException("Duplicate Language in translation", e); }

            foreach (var pair in translations)
            {
                if (!pair.translation)
                    throw new InvalidOperationException($"Missing translation for language {pair.language}");
            }
        }
    }
}
