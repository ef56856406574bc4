/*
 * List item carrying only a title, set once by the constructor.
 */
using UnityEngine;

public class TestListItem : BaseListItem
{
    public string title;

    public TestListItem(string title)
    {
        this.title = title;
    }
}
