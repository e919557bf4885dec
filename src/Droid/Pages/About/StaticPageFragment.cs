/*
 * Shows one static text page in a web view, with the page key and screen title passed through the
 * fragment arguments. When the view is created it loads the text through a view model and listens
 * for its Text change, wrapping the text in an HTML body with fixed margins, colour and font size.
 * The listener is removed when the view is destroyed.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using RadiologyMeasurements.ViewModels;
using AndroidX.Fragment.App;
using RadiologyMeasurements.Droid.Pages.Synchronization;

namespace RadiologyMeasurements.Droid.Pages.About {
    public class StaticPageFragment : AndroidX.Fragment.App.Fragment {
        private AboutLongVersionViewModel ViewModel;
        private WebView webView;

        private string Page;
        private string Title;


        /// <summary>
        /// The page key picks which text the view model loads; the title is shown as given, not
        /// translated.
        /// </summary>
        public static StaticPageFragment NewInstance(string title, string page) {
            var frag = new StaticPageFragment {Arguments = new Bundle()};
            frag.Arguments.PutString("Page", page);
            frag.Arguments.PutString("Title", title);
            return frag;
        }

        void ReadBundle(Bundle bundle) {
            if (bundle != null) {
                Page = bundle.GetString("Page");
                Title = bundle.GetString("Title");
            }
        }

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            var view = inflater.Inflate(Resource.Layout.fragment_static_page, container, false);
            // Arguments must be read before the title and page key are used below.
            ReadBundle(Arguments);
            var activity = (HomeActivity) Activity;
            activity.SetTitle(Title);
            webView = view.FindViewById<WebView>(Resource.Id.about_dialog_webview);
            // get the viewModel that contains our data
            ViewModel = new AboutLongVersionViewModel(Page);
            // Subscribing before LoadTextCommand runs means a Text change raised during loading
            // still reaches the handler.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ViewModel.LoadTextCommand.Execute(null);
            return view;
        }

        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "Text":
                    // Only Text changes are handled, and the web view is updated on the UI thread
                    // whichever thread raised the event.
                    Activity.RunOnUiThread(() => {
                        var html = "\n" +
                                   "<head>\n" +
                                   "<style type=\"text/css\">\n" +
                                   "p {\n" +
                                   "margin:0px;\n" +
                                   "}\n" +
                                   "</style>\n" +
                                   "  </head>                      \n" +
                                   "<body style='margin-left:25px;margin-right:25px;margin-top:30px;color:#333333;font-size:15px'>" +
                                   ViewModel.Text + "</body>";
                        // With no base URL, the page is loaded from this string alone, declared as
                        // UTF-8 HTML.
                        webView.LoadDataWithBaseURL(null, html, "text/html; charset=UTF-8", "UTF-8", null);
                    });
                    break;
            }
        }

        public override void OnDestroyView() {
            // The page is gone: a Text change that arrives later has nothing to update.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            base.OnDestroyView();
        }
    }
}
