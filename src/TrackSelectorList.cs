/// <summary>
/// Moves a two-level selection through a list of rows, where each row's selectionIndex picks one of
/// its sub-items. Up and down clear the old row's sub-selection and move selectedIndex within the
/// list bounds. They then carry the column over to the new row. Left and right move the column
/// within the current row. Every call refreshes through UpdateList and returns the selected
/// sub-item, or null.
/// </summary>
public class TrackSelectorList : ListView<TrackSelectorListItem, TrackSelectorItemController>
{
	public TrackSubItem NavigationUp()
	{
		// Takes the old row's column and clears it. A -1, meaning no column, becomes column 0.
		int subItemIndex = ResetSelectionSubItem();

		if (subItemIndex < 0)
		{
			subItemIndex = 0;
		}
		
		selectedIndex--;

		if (selectedIndex < 0)
		{
			selectedIndex = 0;
		}
	
		TrackSelectorListItem listItem = GetSelectedItem();
		if (listItem != null)
		{
			listItem.selectionIndex = subItemIndex;
		}

		UpdateList();

		return listItem?.GetSelectedSubItem();
	}
	
	public TrackSubItem NavigationDown()
	{
		int subItemIndex = ResetSelectionSubItem();
		
		if (subItemIndex < 0)
		{
			subItemIndex = 0;
		}
		
		selectedIndex++;
		if (selectedIndex >= GetCount())
		{
			selectedIndex = GetCount() - 1;
		}

		TrackSelectorListItem listItem = GetSelectedItem();

		if (listItem != null)
		{
			listItem.selectionIndex = subItemIndex;

			// Steps back to the nearest column that holds a sub-item. For example, column 3 on a
			// row with two sub-items ends on 1. If no column holds one, the loop stops at 0.
			for (int i = listItem.selectionIndex; i >= 0; i--)
			{
				listItem.selectionIndex = i;

				if (listItem.GetSelectedSubItem() != null)
				{
					break;
				}
			}
		}

		UpdateList();
		return listItem?.GetSelectedSubItem();
	}
	
	public TrackSubItem NavigationLeft()
	{
		TrackSelectorListItem listItem = GetSelectedItem();
		
		if (listItem == null)
		{
			return null;
		}

		listItem.selectionIndex--;
		if (listItem.selectionIndex < 0)
		{
			listItem.selectionIndex = 0;
		}

		UpdateList();
		
		return listItem.GetSelectedSubItem();
	}
	
	public TrackSubItem NavigationRight()
	{
		TrackSelectorListItem listItem = GetSelectedItem();
		
		if (listItem == null)
		{
			return null;
		}

		listItem.selectionIndex++;
		
		// The column is capped at 4, allowing at most five columns.
		if (listItem.selectionIndex > 4)
		{
			listItem.selectionIndex = 4;
		}

		for (int i = listItem.selectionIndex; i >= 0; i--)
		{
			listItem.selectionIndex = i;
			
			if (listItem.GetSelectedSubItem() != null)
			{
				break;
			}
		}
		
		UpdateList();
		
		return listItem.GetSelectedSubItem();
	}

	private int ResetSelectionSubItem()
	{
		TrackSelectorListItem listItem = GetSelectedItem();

		if (listItem == null)
		{
			return 0;
		}
		int subItemIndex;
		subItemIndex = listItem.selectionIndex;
		// -1 marks that row as having no selected sub-item, so only the newly chosen row shows a
		// selection.
		listItem.selectionIndex = -1;
		UpdateList();

		return subItemIndex;
	}
}
