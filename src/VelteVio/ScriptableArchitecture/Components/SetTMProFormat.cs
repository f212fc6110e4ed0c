/*
 * Fills a TextMeshPro label by formatting a string reference with the current values of a list of
 * variables each time SetValue is called. Reset picks up the label component by default.
 */
using System;
using TMPro;
using UnityEngine;
using VelteVio.ScriptableArchitecture.Variables;

namespace VelteVio.ScriptableArchitecture.Components {
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class SetTMProFormat : MonoBehaviour {
        public StringReference format;
        public Variable[] args;
        public TextMeshProUGUI text;

        private object[] argValues = new object[0];

        public void SetValue() {
            if (text) {
                // Resizing reuses the buffer across calls and keeps it matched to args.
                Array.Resize( ref argValues, args.Length );
                for( var i = 0; i < args.Length; ++i )
                    argValues[i] = args[i].UntypedValue;

                // Two-character backslash-n sequences in the format become real line breaks, so
                // "{0}\n{1}" with values 3 and 4 shows two lines.
                text.text = string.Format(
                    format.Value.Replace( "\\n", "\n" ),
                    argValues );
            }
        }

        void Reset() {
            text = GetComponent<TextMeshProUGUI>();
        }
    }
}
