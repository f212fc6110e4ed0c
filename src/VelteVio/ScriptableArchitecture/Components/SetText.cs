/*
 * Copies a string reference into a sibling UI Text whenever SetValue is called.
 */
using UnityEngine;
using UnityEngine.UI;
using VelteVio.ScriptableArchitecture.Variables;


namespace VelteVio.ScriptableArchitecture.Components
{
    [RequireComponent(typeof(Text))]
    public class SetText : MonoBehaviour
    {
        public StringReference value;
        public Text text;

        public void SetValue()
        {
            if (text != null)
            {
                text.text = value.Value;
            }
        }

        /// <summary>
        /// Reset runs when the component is added or reset in the editor, so the Text field fills
        /// itself.
        /// </summary>
        private void Reset()
        {
            text = GetComponent<Text>();
        }
    }
}
