using Binding.Base;
using UnityEngine;

/// <summary>
/// Сделан представлением так как Property не имеет подписки на изменение дочернего поля
/// </summary>
public class TrackMetaConfigItemController : BaseItemController<TrackConfigMetaItem>
{
    public readonly Property<string> text = new Property<string>(null);

    protected override void Initialize()
    {
        base.Initialize();
    }

    public override void OnClick()
    {
        base.OnClick();
    }

    public override void OnDoubleClick()
    {
        base.OnDoubleClick();
    }

    public override void SetItem(TrackConfigMetaItem newItem)
    {
        base.SetItem(newItem);
        if (newItem == null)
        {
            return;
        }

        text.value = newItem.text;
    }
}
