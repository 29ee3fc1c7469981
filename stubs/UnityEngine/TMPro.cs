// Stand-in for TextMesh Pro's text components (TMP_Text, TextMeshPro, TMP_InputField): they keep their text and look, nothing is drawn; not the package's code.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private Color m_fontColor = Color.white;
        [SerializeField] private float m_fontSize = 36f;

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

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }
    }

    public class TextMeshPro : TMP_Text
    {
    }

    /// <summary>A one-line field: its text and a caret index into it (the host or a test types by setting text).</summary>
    public class TMP_InputField : MonoBehaviour
    {
        [SerializeField] private string m_Text = "";
        private int m_CaretPosition;

        public string text
        {
            get { return m_Text; }
            set
            {
                m_Text = value ?? "";
                m_CaretPosition = System.Math.Min(m_CaretPosition, m_Text.Length);
            }
        }

        public int caretPosition
        {
            get { return m_CaretPosition; }
            set { m_CaretPosition = System.Math.Clamp(value, 0, m_Text.Length); }
        }

        /// <summary>Puts the caret after the last character (there is no selection to extend).</summary>
        public void MoveToEndOfLine(bool shift, bool ctrl)
        {
            m_CaretPosition = m_Text.Length;
        }
    }
}
