/*
 * Builds a multi-column text block from paired value and name lists, which are filled through
 * chainable calls. Print lines each pair up as a right-aligned value, a colon and a left-aligned
 * name. Each column is sized to the longest value and the longest name, and as many columns are
 * fitted as the inherited line width allows. Rows start with a single space and follow a title
 * line.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System;

public class SetOfValuesPrinter : StringPrinter
{
    private List<string> m_values = new List<string>();
    private List<string> m_names = new List<string>();

    private string m_title = "";

    public SetOfValuesPrinter(string title)
    {
        m_title = title + ": ";
    }

    public SetOfValuesPrinter AddVarValue(string value)
    {
        m_values.Add(value);
        return this;
    }

    public SetOfValuesPrinter AddVarName(string value)
    {
        m_names.Add(value);
        return this;
    }

    public string Print()
    {
        // Pairs are matched by position, so mismatched counts return an error string instead of a
        // table.
        if ( m_names.Count != m_values.Count)
        {
            return "Error: names and values counts are different!";
        }

        int maxValueLength = 0;
        foreach (var item in m_values)
        {
            maxValueLength = Mathf.Max(maxValueLength, item.Length);
        }

        int maxNameLength = 0;
        foreach (var item in m_names)
        {
            maxNameLength = Mathf.Max(maxNameLength, item.Length);
        }

        // Worked example: a longest value of 5 and a longest name of 10 give an itemWidth of 17.
        // With lineWidth 150 that fits 8 items per line, and (150 - 136) / 8 + 1 gives 2 extra
        // spaces between items.
        int itemWidth = maxValueLength + maxNameLength + 2;
        int itemsPerLine = Mathf.Max(1, lineWidth / itemWidth);
        int additionalSpaceSize = Mathf.Max(0, (lineWidth - itemsPerLine * itemWidth) / itemsPerLine + 1);

        StringBuilder sb = new StringBuilder(m_title + Environment.NewLine + " ");

        int counter = 0;
        for (int i = 0; i < m_values.Count; i++)
        {
            sb.Append(m_values[i].PadLeft(maxValueLength, ' ') + ":" + m_names[i].PadRight(maxNameLength));
            ++counter;
            if (counter == itemsPerLine)
            {
                counter = 0;
                // The row break is skipped after the last item, so the output never ends with an
                // empty row.
                if ( i != m_values.Count - 1)
                {
                    sb.Append(Environment.NewLine + " ");
                }                
            }
            else
            {
                sb.Append("".PadLeft(additionalSpaceSize, ' '));
            }
        }

        return sb.ToString();
    }
}
