/*
 * List entry for one track configuration. It keeps the selector context and the configuration and
 * caches the localized name at construction. After base handling, a click goes to SetTrackInfo and
 * a double click to LoadTrack.
 */
using UnityEngine;

public class TrackConfigMetaItem : BaseListItem
{
    public UISelectorTrackMetaConfigContext context { get; private set; }
    public TrackLayout.Data.TrackMetaConfig meta { get; private set; }
    public string text { get; private set; }
    
    public TrackConfigMetaItem(UISelectorTrackMetaConfigContext context, TrackLayout.Data.TrackMetaConfig meta)
    {
        this.context = context;
        this.meta = meta;
        this.text = meta.GetLocalizedName();
    }

    public override void OnClick()
    {
        base.OnClick();

        context.SetTrackInfo(this);
    }

    public override void OnDoubleClick()
    {
        base.OnDoubleClick();

        context.LoadTrack(this);
    }
}
