/*
 * The page name given to the constructor is captured in LoadTextCommand, which asks DataStore for
 * that page and stores the result in Text through SetProperty; Text stays null until the command
 * runs.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RadiologyMeasurements.ViewModels
{
    /// <summary>
    /// Loads one static page of the database in the current language.
    /// </summary>
    public class AboutLongVersionViewModel : BaseViewModel
    {
        public Command LoadTextCommand { get; set; }

        string text;
        public string Text
        {
            get { return text; }
            set { SetProperty(ref text, value); }
        }

        public AboutLongVersionViewModel(string page)
        {
            LoadTextCommand = new Command(async () => await ExecuteLoadTextCommand(page));
        }

        async Task ExecuteLoadTextCommand(string page)
        {
            // There is no busy guard, so running the command again starts another load, and
            // whichever load finishes last sets Text.
            Text = await DataStore.LoadStaticPage(page);
        }
    }
}
