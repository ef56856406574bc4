/*
 * Abstract base for dyno-stand parameter rows, holding title and description text, a float value
 * with its display string, revert hooks and a dyno context reference.
 */
using CarProfile;
using Binding;

public abstract class BaseDynoParamsItemViewModel : BaseListItem
{
    public string title { get; protected set; }
    public string description { get; protected set; }
    public CarProfileController controller { get; protected set; }
    public virtual float value
    {
        get;
        set;
    }

    public virtual string outputValue
    {
        get;
        protected set;
    }

    protected UIDynostandContext m_context;

    public abstract void RevertParameter();

    public abstract void RevertToDefualt();

    public virtual void OnUpMouse() { }

    /// <summary>
    /// Gives 999 for any other item unless a subclass overrides it.
    /// </summary>
    public virtual int CompareTo(BaseDynoParamsItemViewModel other)
    {
        return 999;
    }
}
