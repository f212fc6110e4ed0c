/*
 * Unity component that, on Start, passes its inspector-set settings to TermsAndConditions.Show and
 * logs the returned bool.
 */
using UnityEngine;
using VelteVio.TaC;

public class TermsAndConditionsBootstrap : MonoBehaviour
{
    public TermsAndConditions.Settings settings;

    void Start()
    {
        bool accepted = TermsAndConditions.Show(settings);
        Debug.Log(accepted);
    }
}
