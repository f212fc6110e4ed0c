using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace VelteVio.TaC
{
    /// <summary>
    /// The consent screen of the terms scene: shows the texts for the player's language and posts
    /// the consent when the player accepts. The settings come from TermsAndConditions.Show.
    /// </summary>
    public class TermsAndConditionsPopup : MonoBehaviour
    {
        [SerializeField]
        private TermsAndConditionsSettings translations;

        [SerializeField]
        private TermsAPI api;

        [SerializeField]
        private Text title;

        [SerializeField]
        private Text description;

        [SerializeField]
        private Text accept;

        [SerializeField]
        private Text terms;

        [SerializeField]
        private Text policy;

        /// <summary>
        /// Shown when the consent could not be posted; its own text holds the message.
        /// </summary>
        [SerializeField]
        private GameObject failure;

        private TermsAndConditions.Settings settings;
        private TermsAndConditions.Settings.Language links;
        private SystemLanguage language;

        private void Start()
        {
            settings = TermsAndConditions.settings;
            new TermsAndConditions.PersistentSettings(settings.playerPrefsKey).Seen = true;

            // An unsupported system language falls back to the asset's default language.
            language = translations.GetLanguage(Application.systemLanguage);
            settings.Translations.TryGetValue(language, out links);

            var translation = links != null && links.overrideTranslation ? links.overrideTranslation : translations[language];
            title.text = translation.title;
            description.text = translation.description;
            accept.text = translation.accept;
            terms.text = Link(translation.terms, links?.terms);
            policy.text = Link(translation.policy, links?.policy);
        }

        /// <summary>
        /// Posts the consent; on success marks it accepted and loads the next scene, on failure
        /// shows the failure object and stays so that the player can try again.
        /// </summary>
        public void Accept()
        {
            failure.SetActive(false);
            api.PostConsent(new TermsAPI.PostConsentArgs
            {
                language = language,
                termsUrl = links?.terms,
                privacyUrl = links?.policy,
                developmentMode = settings.DeveloperMode,
            }, OnPosted);
        }

        private void OnPosted(bool success)
        {
            if (!success)
            {
                failure.SetActive(true);
                return;
            }

            new TermsAndConditions.PersistentSettings(settings.playerPrefsKey).Accepted = true;
            SceneManager.LoadScene(settings.nextScene);
        }

        private static string Link(string label, string url) => string.IsNullOrEmpty(label) ? url : $"{label}: {url}";
    }
}
