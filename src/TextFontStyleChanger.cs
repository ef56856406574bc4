/*
 * Lets a UI event set the font style of the Text component on the same GameObject from an integer
 * value.
 */
using UnityEngine.UI;

public class TextFontStyleChanger : UnityEngine.MonoBehaviour
{
    private Text m_label;

    private void Awake()
    {
        m_label = GetComponent<Text>();
    }

    public void SetFontStyle(int style)
    {
        if (m_label != null)
        {
            m_label.fontStyle = (UnityEngine.FontStyle)style;
        }
    }
}
