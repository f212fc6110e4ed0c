// The boot scene (0) and the consent screen (1), built as their Unity scenes would be.
using UnityEngine;
using VelteVio.TaC;

namespace Klondike.Example
{
    public partial class Host
    {
        private readonly TermsAndConditions.Settings consentSettings = new TermsAndConditions.Settings
        {
            playerPrefsKey = "KlondikeTaC",
            nextScene = "Home"
        };

        private void BuildBoot()
        {
            new GameObject("GDPR").AddComponent<KlondikeGDPR>().settings = consentSettings;
        }

        private void BuildConsent()
        {
        }
    }
}
