// The boot scene (0) and the consent screen (1), built as their Unity scenes would be. The consent server is the local
// ConsentEndpoint that the host starts; TermsAPI's dev and live URLs point at it.
using System;
using System.Collections.Generic;
using System.Reflection;
using ConsentServer;
using UnityEngine;
using UnityEngine.UI;
using VelteVio.TaC;

namespace Klondike.Example
{
    public partial class Host : IDisposable
    {
        /// <summary>
        /// The engine is static, so one host runs at a time: a new host stops the endpoint of the one before.
        /// </summary>
        private static ConsentEndpoint runningEndpoint;

        /// <summary>
        /// Where the consent screen posts; with consentDown it was stopped at once, so a post fails.
        /// </summary>
        public readonly ConsentEndpoint consentEndpoint;

        private readonly TermsAndConditions.Settings consentSettings = ConsentSettings();

        private readonly TermsAndConditionsSettings consentTexts = Engine.CreateAsset<TermsAndConditionsSettings>(FillConsentTexts);

        public void Dispose() => consentEndpoint?.Stop();

        private static ConsentEndpoint StartConsentEndpoint(bool down)
        {
            runningEndpoint?.Stop();
            runningEndpoint = new ConsentEndpoint();
            if (down)
                runningEndpoint.Stop();
            return runningEndpoint;
        }

        private static TermsAndConditions.Settings ConsentSettings()
        {
            var settings = new TermsAndConditions.Settings
            {
                playerPrefsKey = "KlondikeTaC",
                nextScene = "Home"
            };
            Set(settings, "translations", new List<TermsAndConditions.Settings.Language>
            {
                ConsentLinks(SystemLanguage.English, "en"),
                ConsentLinks(SystemLanguage.German, "de"),
                ConsentLinks(SystemLanguage.Spanish, "es"),
            });
            return settings;
        }

        private static TermsAndConditions.Settings.Language ConsentLinks(SystemLanguage language, string code) =>
            new TermsAndConditions.Settings.Language
            {
                key = language,
                terms = $"https://example.com/klondike/{code}/terms",
                policy = $"https://example.com/klondike/{code}/privacy"
            };

        private static void FillConsentTexts(TermsAndConditionsSettings asset)
        {
            var english = ConsentText("Before you play",
                "To play Klondike, please read and accept our Terms of Service and our Privacy Policy.",
                "Terms of Service", "Privacy Policy", "Accept");
            var german = ConsentText("Bevor du spielst",
                "Um Klondike zu spielen, lies bitte unsere Nutzungsbedingungen und unsere Datenschutzerklärung und stimme ihnen zu.",
                "Nutzungsbedingungen", "Datenschutzerklärung", "Zustimmen");
            var spanish = ConsentText("Antes de jugar",
                "Para jugar a Klondike, lee y acepta nuestras Condiciones de servicio y nuestra Política de privacidad.",
                "Condiciones de servicio", "Política de privacidad", "Aceptar");
            var pairType = typeof(TermsAndConditionsSettings).GetNestedType("TranslationPair", BindingFlags.NonPublic);
            var pairs = Array.CreateInstance(pairType, 3);
            var entries = new (SystemLanguage, TermsAndConditionsTranslation)[]
            {
                (SystemLanguage.English, english), (SystemLanguage.German, german), (SystemLanguage.Spanish, spanish)
            };
            for (int i = 0; i < entries.Length; i++)
            {
                var pair = Activator.CreateInstance(pairType, true);
                Set(pair, "language", entries[i].Item1);
                Set(pair, "translation", entries[i].Item2);
                pairs.SetValue(pair, i);
            }
            Set(asset, "translations", pairs);
            Set(asset, "defaultTranslation", english);
        }

        private static TermsAndConditionsTranslation ConsentText(string title, string description, string terms, string policy, string accept) =>
            Engine.CreateAsset<TermsAndConditionsTranslation>(t =>
            {
                t.title = title;
                t.description = description;
                t.terms = terms;
                t.policy = policy;
                t.accept = accept;
            });

        private void BuildBoot()
        {
            new GameObject("GDPR").AddComponent<KlondikeGDPR>().settings = consentSettings;
        }

        private void BuildConsent()
        {
            var api = new GameObject("Terms API").AddComponent<TermsAPI>();
            api.devEndpointUrl = consentEndpoint.Url;
            api.liveEndpointUrl = consentEndpoint.Url;

            var canvas = new GameObject("Canvas");
            Text ConsentLine(string name)
            {
                var go = new GameObject(name);
                go.transform.SetParent(canvas.transform);
                return go.AddComponent<Text>();
            }
            var title = ConsentLine("Title");
            var description = ConsentLine("Description");
            var terms = ConsentLine("Terms");
            var policy = ConsentLine("Policy");
            var failure = ConsentLine("Failure");
            failure.text = "Your consent could not be sent. Please check your connection and try again.";

            var popup = canvas.AddComponent<TermsAndConditionsPopup>();
            Set(popup, "translations", consentTexts);
            Set(popup, "api", api);
            Set(popup, "title", title);
            Set(popup, "description", description);
            Set(popup, "terms", terms);
            Set(popup, "policy", policy);
            Set(popup, "failure", failure.gameObject);
            var acceptButton = AddButton("accept", popup.Accept, canvas.transform);
            Set(popup, "accept", acceptButton.AddComponent<Text>());
            failure.gameObject.SetActive(false);
        }
    }
}
