using Binding;

// A list element that stands for a record with an id (a vinyl, a vinyl category...).
public class BaseIdentifiedListElementData : BaseListElementData
{
    public int id { get; protected set; }

    public BaseIdentifiedListElementData(int id)
    {
        this.id = id;
    }
}
