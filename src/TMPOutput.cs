/*
 * Shows a scrolling log of rich-text lines in a TextMeshPro field. It keeps every line in memory
 * but renders a window of at most 50 lines. While fewer than 50 lines exist, new text is appended
 * directly. At 50 or more, changes set a dirty flag, and Update rebuilds the window from the
 * scrollbar position, which it also does when the scrollbar has moved since the last LateUpdate.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TMPOutput : MonoBehaviour
{
	private const string LINE_HEIGHT_FORMAT = "<line-height=100%>{0}</line-height>";
	private const int MAX_LINES = 50;
	
	
    private TextMeshProUGUI m_text;
    
    StringBuilder m_stringBuilder = new StringBuilder();
    List<string> m_lines = new List<string>(MAX_LINES);
    
    private List<string> m_linesToRemove = new List<string>(MAX_LINES);
    
    [SerializeField] private ScrollRect m_scrollRect;
    private Scrollbar m_scrollbar;
    
    private float m_scrollValue;
    private bool m_dirty = false;
   
    void Awake()
    {
		m_text = GetComponent<TextMeshProUGUI>();
		m_scrollbar = m_scrollRect.verticalScrollbar;
    }
    
    void Start()
    {
	    UpdateVisible();
    }
   
    public void AddLine(string line, bool skipDoubleLastLine)
    {
	    line = String.Format(LINE_HEIGHT_FORMAT,line);
	    
	    if (skipDoubleLastLine)
	    {
		    // With skipDoubleLastLine, a line that equals the last stored one after wrapping is
		    // dropped, so repeated lines in a row appear once.
		    if ((m_lines.Count > 0 ? m_lines[m_lines.Count - 1] : String.Empty) == line)
		    {
			    return;
		    }
	    }
	    
	    m_lines.Add(line);
	    
	    if (m_lines.Count < MAX_LINES) 
	    {
		    m_stringBuilder.AppendLine(line);
		    m_text.SetText(m_stringBuilder);
	    }
	    else 
	    {
		    m_dirty = true;
	    }
    }

    public void ClearTextField()
    {
	    m_lines.Clear();
	    m_stringBuilder.Clear();
	    m_text.SetText(m_stringBuilder);
    }
    
    public void RemoveLines(string playerId)
    {
	    m_linesToRemove.Clear();

	    foreach (string item in m_lines)
	    {
	    	// The match is a substring test on the opening link tag, so it also catches ids that
	    	// begin with playerId.
	    	if (item.Contains("<link=" + playerId))
		    {
			    m_linesToRemove.Add(item);
		    }
	    }
	    
	    foreach (string item in m_linesToRemove)
	    {
		    // Removal goes through a second list because m_lines cannot be modified while it is
		    // being enumerated. Each duplicate is in the removal list, so every copy is removed.
		    m_lines.Remove(item);
	    }
	    
	    m_stringBuilder.Clear();
	    
	    if (m_lines.Count < MAX_LINES) 
	    {
		    foreach (string item in m_lines)
		    {
			    m_stringBuilder.AppendLine(item);
		    }
		    m_text.SetText(m_stringBuilder);
	    }
	    else 
	    {
		    m_dirty = true;
	    }
    }
    
    public void SetFontSize (int size)
    {
		m_text.fontSize = size;	
		m_scrollbar.value = m_scrollValue;
		UpdateVisible();
    }
    
    void Update()
    {
	    if (m_scrollValue != m_scrollbar.value) 
	    {
		    m_dirty = true;	
	    }
	    
	    if (m_dirty)
	    {
		    UpdateVisible();
		    m_dirty = false;
	    }
    }
    
    void LateUpdate()
    {
	    m_scrollValue = m_scrollbar.value;
    }
    
    private void UpdateVisible()
    {
	    int count = m_lines.Count;
	    
	    if (m_lines.Count < MAX_LINES) return;
	    
	    m_scrollValue = m_scrollbar.value;

	    int begin = Mathf.Max(Mathf.CeilToInt(count * (1 - m_scrollValue)) - MAX_LINES, 0);
	    int end = Mathf.Min(begin + MAX_LINES, count);
	    
	    m_stringBuilder.Clear();
	    for (; begin < end; begin++)
	    {
		    m_stringBuilder.AppendLine(m_lines[begin]);
	    }
	    
	    m_text.SetText(m_stringBuilder);
	    
	    // Sensitivity shrinks as the log grows. 50 / count is 1 at 50 lines, giving 50, and 0.25
	    // at 200 lines, giving about 12.5.
	    m_scrollRect.scrollSensitivity = Mathf.Lerp(0.01f, 50f, Mathf.Clamp01(50f/count));
    }
}
