// Stand-in for Lean.Localization: a current language, phrases by name and language, and behaviours that follow them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Localization
{
    /// <summary>One phrase in one language.</summary>
    public class LeanTranslation
    {
        public LeanTranslation(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public static class LeanLocalization
    {
        private static readonly Dictionary<(string, string), LeanTranslation> phrases = new Dictionary<(string, string), LeanTranslation>();
        private static readonly List<LeanLocalizedBehaviour> behaviours = new List<LeanLocalizedBehaviour>();
        private static string currentLanguage = "English";

        /// <summary>Setting a new language updates every enabled behaviour.</summary>
        public static string CurrentLanguage
        {
            set
            {
                if (currentLanguage != value)
                {
                    currentLanguage = value;
                    UpdateTranslations();
                }
            }
        }

        /// <summary>Adds or replaces a phrase's text in a language, and updates the behaviours showing it.</summary>
        public static void AddPhrase(string phraseName, string language, string text)
        {
            phrases[(phraseName, language)] = new LeanTranslation(text);
            if (language == currentLanguage)
            {
                foreach (var behaviour in behaviours.ToArray())
                {
                    if (behaviour.TranslationName == phraseName)
                    {
                        behaviour.UpdateLocalization();
                    }
                }
            }
        }

        /// <summary>The phrase in the current language, or null when it has none.</summary>
        public static LeanTranslation GetTranslation(string phraseName)
        {
            if (string.IsNullOrEmpty(phraseName))
            {
                return null;
            }
            phrases.TryGetValue((phraseName, currentLanguage), out LeanTranslation translation);
            return translation;
        }

        public static void UpdateTranslations()
        {
            foreach (var behaviour in behaviours.ToArray())
            {
                behaviour.UpdateLocalization();
            }
        }

        internal static void Register(LeanLocalizedBehaviour behaviour)
        {
            if (!behaviours.Contains(behaviour))
            {
                behaviours.Add(behaviour);
            }
        }

        internal static void Unregister(LeanLocalizedBehaviour behaviour)
        {
            behaviours.Remove(behaviour);
        }
    }

    /// <summary>A component that shows a phrase and follows the current language while enabled.</summary>
    public abstract class LeanLocalizedBehaviour : MonoBehaviour
    {
        [SerializeField]
        private string translationName;

        private bool registered;

        public string TranslationName
        {
            get => translationName;
            set
            {
                translationName = value;
                if (registered)
                {
                    UpdateLocalization();
                }
            }
        }

        protected virtual void OnEnable()
        {
            LeanLocalization.Register(this);
            registered = true;
            UpdateLocalization();
        }

        protected virtual void OnDisable()
        {
            LeanLocalization.Unregister(this);
            registered = false;
        }

        public void UpdateLocalization()
        {
            UpdateTranslation(LeanLocalization.GetTranslation(translationName));
        }

        /// <summary>Called with the phrase in the current language, or null when there is none.</summary>
        public abstract void UpdateTranslation(LeanTranslation translation);
    }
}
