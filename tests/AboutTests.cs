using RadiologyMeasurements.Helpers;
using RadiologyMeasurements.Service;
using RadiologyMeasurements.Settings;
using Xunit;

namespace RadiologyMeasurements.Tests
{
    /// <summary>
    /// The About tab, its pages and the language choice.
    /// </summary>
    public class AboutTests
    {
        [Fact]
        public void AboutShowsTheAppInfoAndOpensItsPagesAndOtherApps()
        {
            using var device = new Device();
            device.Home();

            var about = device.Do(p => p.Nav("menu_about"));
            Assert.Contains("textViewTitle: About", about);
            Assert.Contains("  [0] textView: Radiology Measurements / Normal values of radiological measurements.\n" +
                "  [1] tile: About us\n  [2] tile: Terms of use\n  [3] tile: Rate Radiology Measurements\n" +
                "  [4] tile: Send feedback\n  [5] tile: Language : English", about);

            var aboutUs = device.Do(p => p.Item("listview_about", 1));
            Assert.Contains("textViewTitle: About us", aboutUs);
            Assert.Contains("about_dialog_webview: A team of radiologists.", aboutUs);
            // Back and then WaitIdle let the list come back before row 2 is tapped; Do gives the
            // screen printed after the last step, so only the Terms of use page is asserted here.
            Assert.Contains("about_dialog_webview: The measurements are given for information only.", device.Do(p => { p.Back(); p.WaitIdle(); p.Item("listview_about", 2); }));

            device.Do(p => p.Back());
            Assert.Contains("handed to another app: android.intent.action.VIEW market://details?id=fr.valdetix.radiologymeasurements", device.Do(p => p.Item("listview_about", 3)));
            var feedback = device.Do(p => p.Item("listview_about", 4));
            Assert.Contains("handed to another app: android.intent.action.CHOOSER", feedback);
            Assert.Contains("message/rfc822 EMAIL=feedback@beldafen.com SUBJECT=Feedback on RadiologyMeasurements", feedback);
        }

        [Fact]
        public void FrenchChosenInAboutTranslatesTheAppAndLastsAfterARestart()
        {
            using var device = new Device();
            device.Home();
            device.Do(p => p.Nav("menu_about"));

            var dialog = device.Do(p => p.Item("listview_about", 5));
            Assert.Contains("dialog: Choose your language", dialog);
            Assert.Contains("[Choose] [Cancel]", dialog);
            // Row 0 of the dialog is French, as the next step shows; picking it and then pressing
            // Cancel must leave the row at English.
            Assert.Contains("[5] tile: Language : English", device.Do(p => { p.Choose(0); p.Button("Cancel"); }));

            var french = device.Do(p => { p.Item("listview_about", 5); p.Choose(0); p.Button("Choose"); });
            Assert.Contains("textViewTitle: A propos", french);
            Assert.Contains("[0] textView: Radiology Measurements / Valeurs normales des mesures radiologiques.", french);
            Assert.Contains("[5] tile: Langue : Français", french);
            Assert.Contains("bottomNavigation: Homme | Femme | Enfant | A propos*", french);

            // Home is called again for the restart, so the French titles here must come from the
            // choice saved before it.
            var restarted = device.Home();
            Assert.Contains("textViewTitle: Homme", restarted);
            Assert.Contains("categoryTextView: Genou", restarted);
            Assert.Contains("[0] LabelTxt: Hauteur patellaire", device.Do(p => p.Item("listView", 0)));
        }

        [Fact]
        public void TranslationFallsBackToTheKeyAndToEnglish()
        {
            using var device = new Device();
            device.Home();
            var translation = ServiceLocator.Instance.Get<TranslationService>();

            // An unknown key comes back unchanged rather than as an error or an empty string.
            Assert.Equal("NO_SUCH_KEY", translation.t("NO_SUCH_KEY"));
            App.Lang = "FR";
            Assert.Equal("Annuler", translation.t("CANCEL"));
            // Under FR this key is expected to come back as the key itself.
            Assert.Equal("DEVICE_CANNOT_SEND_EMAIL", translation.t("DEVICE_CANNOT_SEND_EMAIL"));
            // With a saved language the app does not offer, the current language name is expected
            // to be English.
            UserSettings.Language = "DE";
            Assert.Equal("English", translation.GetCurrentLanguageName());
        }
    }
}
