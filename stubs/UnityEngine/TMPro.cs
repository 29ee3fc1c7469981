// Stand-in for TextMesh Pro's text components (TMP_Text, TextMeshPro, TMP_InputField): they keep their text and look, nothing is drawn; not the package's code.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private Color m_fontColor = Color.white;

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public Color color
        {
            get { return m_fontColor; }
            set { m_fontColor = value; }
        }
    }

    public class TextMeshPro : TMP_Text
    {
    }

    // A one-line field: its text, without a caret (the host or a test types by setting text).
    public class TMP_InputField : MonoBehaviour
    {
        [SerializeField] private string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public void MoveToEndOfLine(bool shift, bool ctrl)
        {
        }
    }
}
