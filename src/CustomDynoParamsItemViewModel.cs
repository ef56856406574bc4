/*
 * Dyno parameter row for a car's traction-control setting, kept in the car settings prefs. Reading
 * value returns the stored flag as 0 or 1, and writing it stores and saves the flag. outputValue
 * shows localized yes or no.
 */
using Binding;

public class CustomDynoParamsItemViewModel : BaseDynoParamsItemViewModel
{
    public override float value
    {
        get
        {
            if (m_prefsCars.GetTCForXDS(m_carId) == false)
                return 0f;
            return 1f;
        }
        set
        {
            // Values below 0.5 store false and others true, e.g. 0.7 stores true; each write saves
            // the prefs at once.
            m_prefsCars.SetTCForXDS(m_carId, value < 0.5f ? false : true);
            m_prefsCars.Save();
        }
    }
    public override string outputValue
    {
        get
        {
            return m_prefsCars.GetTCForXDS(m_carId) ? LocalizationKeys.car_profile_prm_units_yes.Localized() : LocalizationKeys.car_profile_prm_units_no.Localized();
        }
    }

    private int m_carId;
    private PrefsModels.CarSettingsModel m_prefsCars;
    private string m_tag;

    public CustomDynoParamsItemViewModel(UIDynostandContext context, int carId, PrefsModels.CarSettingsModel prefsCars, string tag)
    {
        m_context = context;
        title = LocalizationKeys.CarProfileParameterCaption.FormatLocalized("traction_control");
        description = LocalizationKeys.car_profile_prm_description_.FormatLocalized("traction_control");
        m_carId = carId;
        m_prefsCars = prefsCars;
        m_tag = tag;
    }

    /// <summary>
    /// Turns the setting off, which also saves.
    /// </summary>
    public override void RevertParameter()
    {
        value = 0f;
    }

    public override void RevertToDefualt()
    {
        RevertParameter();
    }

    public override void OnClick()
    {
        m_context.OnClick(this);
    }
}
