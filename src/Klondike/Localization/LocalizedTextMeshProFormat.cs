/*
 * Fills the attached TextMeshPro text with a translated format string whose placeholders come from
 * serialized Variable values. Enabling subscribes to each variable's change event so a change
 * re-runs the base class's localization update; disabling unsubscribes.
 */
using Lean.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using VelteVio.ScriptableArchitecture.Variables;

namespace Klondike.Localization
{
  [ExecuteInEditMode]
  [DisallowMultipleComponent]
  [RequireComponent(typeof(TextMeshProUGUI))]
  public class LocalizedTextMeshProFormat : LeanLocalizedBehaviour
  {
    [SerializeField]
    private Variable[] formatArgs = new Variable[0];
    /// <summary>
    /// Reused buffer, resized to match formatArgs on each update.
    /// </summary>
    private object[] argValues = new object[0];

    private TextMeshProUGUI text;

    protected override void OnEnable()
    {
      base.OnEnable();

      foreach (var arg in formatArgs)
      {
        // Removing before adding keeps exactly one subscription per variable, even if OnEnable
        // runs again without a matching OnDisable. Empty slots have nothing to subscribe to.
        if (arg == null) continue;
        arg.ValueChanged -= OnFormatArgChanged;
        arg.ValueChanged += OnFormatArgChanged;
      }
    }

    private void OnFormatArgChanged()
    {
      UpdateLocalization();
    }

    protected override void OnDisable()
    {
      base.OnDisable();

      foreach (var arg in formatArgs)
      {
        if (arg == null) continue;
        arg.ValueChanged -= OnFormatArgChanged;
      }
    }

    public override void UpdateTranslation(LeanTranslation translation)
    {
      if (translation != null)
      {
        // Resizing keeps the buffer the same length as formatArgs if that array's length changes.
        System.Array.Resize(ref argValues, formatArgs.Length);

        for (var i = 0; i < argValues.Length; i++)
        {
          // An empty slot passes null, which string.Format renders as an empty string.
          argValues[i] = formatArgs[i]?.UntypedValue;
        }

        gameObject.GetComponent(ref text).text = SafeFormat(translation.Text, argValues);
      }
    }

    private static string SafeFormat(string format, params object[] args)
    {
      try
      {
        // For example, "Score {0}" with one argument of 12 gives "Score 12"; with no arguments the
        // text is returned untouched.
        return (args?.Length > 0) ? string.Format(format, args) : format;
      }
      catch
      {
        // A bad format, such as "{1}" with only one argument, throws, so the raw translation is
        // shown instead.
        return format;
      }
    }
  }
}
