// Stand-in for TMPro.TextMeshProUGUI: holds its text; draws nothing.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        [SerializeField]
        private string m_text = "";

        public string text
        {
            get => m_text;
            set => m_text = value;
        }
    }
}
