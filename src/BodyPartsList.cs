/// <summary>
/// List view pairing BasePartItem data with UIBodyPart row views.
/// </summary>
public class BodyPartsList : ListView<BasePartItem, UIBodyPart> {
}
