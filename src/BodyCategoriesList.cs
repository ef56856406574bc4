/// <summary>
/// List view pairing BodyCategoryItem data with UIBodyCategory row views.
/// </summary>
public class BodyCategoriesList : ListView<BodyCategoryItem, UIBodyCategory> {
}
