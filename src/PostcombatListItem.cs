/*
 * Copies a Data record's title and value strings into bindable properties whenever the element's
 * data changes.
 */
using Binding;
using Binding.Base;
using Binding.Elements;

public class PostcombatListItem : BaseListElement
{
    public class Data : BaseListElementData
    {
		public string title;
		public string value;
	}
	
	public readonly StringProperty title = new StringProperty();
	public readonly StringProperty value = new StringProperty();
	
	protected override void OnDataChange(BaseListElementData newData)
	{
		base.OnDataChange(newData);
		// Data of any other type is ignored after the base handling, so the previous strings stay.
		if (newData is Data data)
		{
			title.value = data.title;
			value.value = data.value;
		}
	}
}
