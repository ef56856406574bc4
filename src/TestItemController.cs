/*
 * Test list row showing a title and a width:height text; a click rewrites the height part.
 */
using Binding.Base;
using UnityEngine;

public class TestItemController : BaseItemController<TestListItem>
{
    private TestListItem _currentListItem;

    public Property<string> title = new Property<string>("");
    public Property<string> sizeText = new Property<string>("");

    public override void SetItem(TestListItem listItem)
    {
        // The item is kept for OnClick, which does nothing until one is set.
        _currentListItem = listItem;

        title.value = listItem.title;
        sizeText.value = listItem.width.ToString() + ":" + listItem.height.ToString();

        base.SetItem(listItem);
    }

    public override void OnClick()
    {
        if (_currentListItem == null)
        {
            return;
        }

        // A height above 41 shows 40, otherwise 80. For example, width 100 with height 50 becomes
        // '100:40'.
        var iGoodCoords = new Vector2(_currentListItem.width, _currentListItem.height > 41 ? 40 : 80);

        sizeText.value = iGoodCoords.x.ToString() + ":" + iGoodCoords.y.ToString();
    }
}
