/// <summary>
/// A tire entry built from a tire visual preset. It makes its own part with type "tires" and is
/// created unlocked at price 0, so it shows no price text.
/// </summary>
public class TirePartItem : BasePartItem
{
    private CarVisualManager.TireVisualSettings m_presetSettings;
    public CarVisualManager.TireVisualSettings presetSettings { get { return m_presetSettings; } }

    public TirePartItem(UIBodyCustomizationContext context, CarVisualManager.TireVisualSettings paramPreset) : base(context)
    {
        m_presetSettings = paramPreset;

        part = new Customization.CarPart{ type = "tires" };
        locked = false;
        price = 0;
    }
}
