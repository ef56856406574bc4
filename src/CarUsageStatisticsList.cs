/// <summary>
/// List view pairing CarUsageStatListItem data with CarUsageStatItemController rows.
/// </summary>
public class CarUsageStatisticsList : ListView<CarUsageStatListItem, CarUsageStatItemController>
{
}
