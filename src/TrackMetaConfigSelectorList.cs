/*
 * List view binding track configuration items to their row controllers.
 */
using Binding.Base;
using UnityEngine;

public class TrackMetaConfigSelectorList : ListView<TrackConfigMetaItem, TrackMetaConfigItemController>
{ }
