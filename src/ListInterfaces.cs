// An item of a list view.
public interface IBaseListItem
{
	void OnClick();

	void OnDoubleClick();
}

// A list view as its item controllers see it.
public interface IListView<T>
{
	int GetCount();

	T GetItem(int index);

	// true when the click makes a double click
	bool OnClick(int index);

	void OnDoubleClick(int index);

	void RecalcList();
}
