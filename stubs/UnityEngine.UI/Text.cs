// Stand-in for UnityEngine.UI.Text: holds its text; draws nothing.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        [SerializeField]
        private string m_Text = "";

        public string text
        {
            get => m_Text;
            set => m_Text = value;
        }
    }
}
