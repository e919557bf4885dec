using System;
using RadiologyMeasurements.Helpers;
using RadiologyMeasurements.Service;
using RadiologyMeasurements.Settings;

namespace RadiologyMeasurements
{
    /// <summary>
    /// Process-wide settings: the backend address, the current language and the shared services.
    /// </summary>
    public static class App
    {
        public static string BackendUrl => Environment.GetEnvironmentVariable("BACKEND_URL") ?? "http://xray-ws.valdetix.example";

        /// <summary>
        /// "EN" or "FR".
        /// </summary>
        public static string Lang { get; set; }

        public static void Initialize()
        {
            ServiceLocator.Instance.Register(new CloudDataStore());
            ServiceLocator.Instance.Register(new RadiologyService());
            ServiceLocator.Instance.Register(new TranslationService());
            Lang = UserSettings.Language ?? "EN";
        }
    }
}
