/*
 * Feeds the About list with six rows: row 0 shows the view model's text rendered as HTML, and rows
 * 1 to 5 show translated menu labels. GetView chooses a row builder by position, each builder
 * inflates its own layout and fills one text view, and the inner enum's order ties positions to
 * labels. Both builders share one inflater, fetched on first use, and the view model and
 * translation service are captured at construction.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Text.Method;
using RadiologyMeasurements.Service;
using RadiologyMeasurements.ViewModels;
using RadiologyMeasurements.Helpers;
using RadiologyMeasurements.Models.Enumerations;

namespace RadiologyMeasurements.Droid.Pages.About {
    public class AboutAdapter : ArrayAdapter<string> {
        TranslationService TranslationService; private AboutLongVersionViewModel ViewModel;

        /// <summary>
        /// Row order: AppInfo is position 0 and Language is position 5. AboutFragment's click
        /// handler uses its own enum in the same order, so changing the order here alone would send
        /// taps to the wrong action.
        /// </summary>
        enum AboutItem
        {
            AppInfo,
            AboutUs,
            TermsOfUse,
            RateRadiologyMeasurements,
            SendFeedback,
            Language
        }

        public AboutAdapter(AboutLongVersionViewModel viewModel, Context context, int resource) : base(context, resource) {
            ViewModel = viewModel;
            TranslationService = ServiceLocator.Instance.Get<TranslationService>();
        }

        public override int GetItemViewType(int position) {
            // Only row 0 reports the plain text type; every other row reports the text-and-icon
            // type, matching the layout each builder inflates.
            return position == 0 ? (int) AdapterItemType.WithTextView : (int) AdapterItemType.WithTextViewIcon;
        }

        private LayoutInflater inflater;

        public override View GetView(int position, View convertView, ViewGroup parent) {
            // Dropping the recycled view makes every call inflate a fresh row, so a row built with
            // one layout is never filled by the other builder.
            convertView = null;

            // Looked up once on the first call and reused afterwards.
            if (inflater == null) {
                inflater = (LayoutInflater) Context.GetSystemService(Context.LayoutInflaterService);
            }

            if (position == 0) {
                convertView = InflateAppInfo(convertView, position, parent);
            } else {
                convertView = InflateMenu(convertView, position, parent);
            }

            return convertView;
        }

        public override int Count {
            // Fixed at six, one row per AboutItem value; the base adapter is given no strings, so
            // this count alone sets how many rows appear.
            get { return 6; }
        }

        private View InflateAppInfo(View convertView, int position, ViewGroup parent) {
            if (convertView == null) {
                convertView = inflater.Inflate(Resource.Layout.cell_about_profile, parent, false);
            }

            // Stays empty when there is no view model, its text is null or reading it throws, so
            // FromHtml always gets a non-null string.
            var appInfo = "";
            try {
                if (ViewModel != null) {
                    appInfo = ViewModel.Text ?? "";
                }
            } catch (System.Exception exp) {
            }

            var textView = convertView.FindViewById<TextView>(Resource.Id.textView);
            // Android 7 (API 24) and later use the overload taking flags, which keeps CSS colours
            // from the HTML.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N) {
                //for 7 & above
                var htmlContent = Android.Text.Html.FromHtml(appInfo, FromHtmlOptions.OptionUseCssColors);
                textView.SetText(htmlContent, TextView.BufferType.Normal);
            } else {
                var htmlContent = Android.Text.Html.FromHtml(appInfo);
                textView.SetText(htmlContent, TextView.BufferType.Spannable);
            }

            try {
                // Any exception from setting inter-word justification is ignored, so the row is
                // still returned with its text set.
                textView.JustificationMode = JustificationMode.InterWord;
            } catch {
            }

            return convertView;
        }

        private View InflateMenu(View convertView, int position, ViewGroup parent) {
            if (convertView == null) {
                convertView = inflater.Inflate(Resource.Layout.cell_home_with_text_and_icon, parent, false);
            }

            var item = "";
            // Position 0 never reaches this method; a position outside 1 to 5 would leave the
            // label empty.
            if (position == (int) AboutItem.AboutUs) {
                item = TranslationService.t("ABOUT_US");
            } else if (position == (int) AboutItem.TermsOfUse) {
                item = TranslationService.t("TERMS_OF_USE");
            } else if (position == (int) AboutItem.RateRadiologyMeasurements) {
                item = TranslationService.t("RATE_RADIOLOGYMEASUREMENTS");
            } else if (position == (int) AboutItem.SendFeedback) {
                item = TranslationService.t("SEND_FEEDBACKS");
            } else if (position == (int) AboutItem.Language) {
                // For example, if the key translates to "Language" and the current language name
                // is "English", the row reads "Language : English".
                item = TranslationService.t("LANGUAGE") + " : " + TranslationService.GetCurrentLanguageName();
            }

            var tile = convertView.FindViewById<TextView>(Resource.Id.tile);
            tile.Text = item;
            return convertView;
        }
    }
}
