/*
 * Builds a UI Text string with string.Format, reading each variable's untyped value as an argument
 * at the moment SetValue is called.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using VelteVio.ScriptableArchitecture.Variables;


namespace VelteVio.ScriptableArchitecture.Components
{
    [RequireComponent(typeof(Text))]
    public class SetTextFormat : MonoBehaviour
    {
        public StringReference format;
        public Variable[] args;
        public Text text;

        private object[] argValues = new object[0];

        public void SetValue()
        {
            if (text != null)
            {
                // The argument buffer is reused between calls and resized to match args. Each slot
                // i fills placeholder {i} in the format string.
                Array.Resize(ref argValues, args.Length);
                for (int i = 0; i < args.Length; i++)
                {
                    argValues[i] = args[i].UntypedValue;
                }
                text.text = string.Format(format.Value, argValues);
            }
        }

        private void Reset()
        {
            text = GetComponent<Text>();
        }
    }
}
