/*
 * Holds a hint label and sets its text when one is found.
 */
using TMPro;
using UnityEngine;

public class BottomOnlyHint : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI m_hintLabel;

    private void Awake()
    {
        // Without a label assigned in the Inspector, a child named "Hint" is looked up via
        // FindChildDeph.
        if (m_hintLabel == null)
        {
            var buttonTrans = transform.FindChildDeph("Hint");
            if (buttonTrans != null)
                m_hintLabel = buttonTrans.GetComponent<TextMeshProUGUI>();
        }
    }

    public void SetHintText(string hint)
    {
        if (m_hintLabel != null)
            m_hintLabel.text = hint;
    }
}
