using Plugin.Settings;

namespace RadiologyMeasurements.Settings
{
    /// <summary>
    /// User choices kept across launches; null when none is stored.
    /// </summary>
    public static class UserSettings
    {
        public static string Language
        {
            get { return CrossSettings.Current.GetValueOrDefault(nameof(Language), null); }
            set { CrossSettings.Current.AddOrUpdateValue(nameof(Language), value); }
        }
    }
}
