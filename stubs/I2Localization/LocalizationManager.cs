// Stand-in for I2 Localization (I2.Loc): src only imports the namespace; the manager keeps the current
// language and tells its listeners when it changes.
namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        static string s_currentLanguage = "English";

        public static event OnLocalizeCallback OnLocalizeEvent;

        public static string CurrentLanguage
        {
            get => s_currentLanguage;
            set
            {
                if (string.IsNullOrEmpty(value) || value == s_currentLanguage)
                    return;
                s_currentLanguage = value;
                OnLocalizeEvent?.Invoke();
            }
        }
    }
}
