using VelteVio.TaC;
using UnityEngine;

public class KlondikeGDPR : MonoBehaviour
{
    public TermsAndConditions.Settings settings;
    // Start is called before the first frame update
    void Start()
    {
        // Runs once at startup; the result says whether the consent screen appeared.
        bool shown = TermsAndConditions.Show(settings);
        Debug.Log(shown);
    }

}
