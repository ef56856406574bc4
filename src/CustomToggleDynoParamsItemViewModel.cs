/*
 * Generic on/off dyno parameter row that reads and writes its state through the getter and setter
 * delegates given to the constructor, exposing it as value 0 or 1 and as a yes/no text.
 */
using Binding;

public class CustomToggleDynoParamsItemViewModel : BaseDynoParamsItemViewModel
{
    public override float value
    {
        get
        {
            // Without a getter the value reads as 0.
            float value = 0f;
            if (m_getValueAction != null)
                value = m_getValueAction() ? 1f : 0f;
            return value;
        }
        set
        {
            // 0.5 and above means on, e.g. 0.5 gives true and 0.4 false; without a setter nothing
            // changes.
            bool newValue = value >= 0.5f ? true : false;
            if (m_setValueAction != null)
                m_setValueAction(newValue);
        }
    }

    public override string outputValue
    {
        get
        {
            return m_getValueAction.Invoke() ? m_positiveKey : m_negativeKey;
        }
    }

    string m_tag;
    bool m_defaultValue;
    System.Action<bool> m_setValueAction;
    System.Func<bool> m_getValueAction;

    string m_positiveKey = LocalizationKeys.car_profile_prm_units_yes.Localized();
    string m_negativeKey = LocalizationKeys.car_profile_prm_units_no.Localized();


    public CustomToggleDynoParamsItemViewModel(UIDynostandContext context, string tag, string localizationKey, System.Func<bool> getValueAction, System.Action<bool> setValueAction, string positiveKey = "", string negativeKey = "", bool defaultValue = true)
    {
        m_context = context;
        title = LocalizationKeys.CarProfileParameterCaption.FormatLocalized(localizationKey);
        description = LocalizationKeys.car_profile_prm_description_.FormatLocalized(localizationKey);
        m_tag = tag;
        m_defaultValue = defaultValue;
        m_setValueAction = setValueAction;
        m_getValueAction = getValueAction;
        // Custom texts replace the localized yes/no only when both are given, and they are used as
        // passed.
        if (positiveKey != "" && negativeKey != "")
        {
            m_positiveKey = positiveKey;
            m_negativeKey = negativeKey;
        }
    }

    public override void RevertParameter()
    {
        // Applies the default through the setter; the default is true unless the constructor said
        // otherwise.
        value = m_defaultValue ? 1f : 0f;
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
