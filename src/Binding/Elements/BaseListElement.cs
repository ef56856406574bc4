using Binding.Base;

namespace Binding.Elements
{
	// The view of an item of a bound list: it shows the item's data.
	public class BaseListElement : BehaviourBindingTarget
	{
		public BaseListElementData data { get; private set; }

		public void SetData(BaseListElementData newData)
		{
			data = newData;
			OnDataChange(newData);
		}

		protected virtual void OnDataChange(BaseListElementData newData)
		{
		}
	}
}
