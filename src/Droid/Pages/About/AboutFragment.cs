/*
 * Shows the About screen: a list of app info plus menu rows, backed by a view model loaded for the
 * "about" page. Taps on the list open static pages, the store listing, an email chooser or a
 * language picker, all keyed by position through an enum that must match the adapter's row order.
 * Picking a language updates the app and user settings, reloads the text, rebuilds the adapter and
 * retitles the bottom navigation. An in-app purchase routine connects to billing, consumes a
 * purchase whose token was saved in preferences and always disconnects afterwards.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Preferences;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomNavigation;
using RadiologyMeasurements.ViewModels;
using AndroidX.AppCompat.View;
using AndroidX.Fragment.App;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using Plugin.InAppBilling;
using RadiologyMeasurements.Droid.Pages.Synchronization;
using RadiologyMeasurements.Helpers;
using RadiologyMeasurements.Service;
using RadiologyMeasurements.Settings;
using AndroidX.AppCompat.App;
using System.Linq;

namespace RadiologyMeasurements.Droid.Pages.About {
    [Activity(Label = "AboutActivity", Theme = "@style/MyCustomTheme")]
    public class AboutFragment : AndroidX.Fragment.App.Fragment {
        private List<string> mItems;
        private ListView mListView;
        private AboutLongVersionViewModel ViewModel;

        //control of internationalization
        private TranslationService TranslationService = ServiceLocator.Instance.Get<TranslationService>();

        /// <summary>
        /// The arguments bundle starts empty and ReadBundle takes nothing from it.
        /// </summary>
        public static AboutFragment NewInstance() {
            var frag = new AboutFragment { Arguments = new Bundle() };
            return frag;
        }

        /// <summary>
        /// Same values and order as the adapter's AboutItem, so a tapped position maps to the row
        /// the adapter drew there.
        /// </summary>
        private enum AboutItem {
            AppInfo,
            AboutUs,
            TermsOfUse,
            RateRadiologyMeasurements,
            SendFeedback,
            Language
        };

        void ReadBundle(Bundle bundle) {
        }

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            // The cast throws if the hosting activity is not a HomeActivity.
            var activity = (HomeActivity)Activity;
            activity.SetTitle(TranslationService.t("ABOUT"));
            var view = inflater.Inflate(Resource.Layout.fragment_about, container, false);
            ReadBundle(Arguments);
            // get ListView that will be use for main menu
            mListView = view.FindViewById<ListView>(Resource.Id.listview_about);
            // get the viewModel that contains our data
            ViewModel = new AboutLongVersionViewModel("about");
            // Loading starts before the adapter is created; row 0 reads ViewModel.Text each time
            // it is drawn.
            ViewModel.LoadTextCommand.Execute(null);
            // set the adapter that will feed our view
            var adapter = new AboutAdapter(ViewModel, Activity, 0);
            mListView.Adapter = adapter;
            // Position 0, the app info row, has no branch, so tapping it does nothing.
            mListView.ItemClick += (sender, e) => {
                if (e.Position == (int) AboutItem.AboutUs) {
                    ReplaceFragment(StaticPageFragment.NewInstance("About us", "about-us"));
                } else if (e.Position == (int) AboutItem.TermsOfUse) {
                    ReplaceFragment(StaticPageFragment.NewInstance("Terms of use", "cgu"));
                } else if (e.Position == (int) AboutItem.RateRadiologyMeasurements) {
                    RateOnPlayStore();
                } else if (e.Position == (int)AboutItem.SendFeedback) {
                    SendFeedback();
                } else if (e.Position == (int) AboutItem.Language) {
                    var currentLanguage = TranslationService.GetCurrentLanguageCode();
                    var languages = RadiologyMeasurements.Service.TranslationService.Languages;
                    var languageCodes = languages.Keys.ToList();
                    var languageDescriptions = languageCodes.Select(langCode => languages[langCode]).ToArray();
                    // IndexOf returns -1 when the current code is not among the keys, and Math.Max
                    // turns that into 0 so the first language is preselected; with the current
                    // code third in the list, selection starts at 2.
                    int selection = Math.Max(0, languageCodes.IndexOf(currentLanguage));

                    var alert = new AndroidX.AppCompat.App.AlertDialog.Builder (Context);
                    alert.SetSingleChoiceItems(languageDescriptions, selection, (s, ee) =>
                    {
                        // The single-choice callback only records the tapped index in the captured
                        // variable; nothing changes until the positive button reads it.
                        selection = ee.Which;
                    });
                    alert.SetTitle (TranslationService.t("CHOOSE_LANGUAGE"));
                    alert.SetPositiveButton (TranslationService.t("CHOOSE"), (senderAlert, args) => {
                        // Descriptions were built from languageCodes in the same order, so the
                        // chosen index maps back to the matching code.
                        var selectedLanguage = languageCodes[selection];
                        App.Lang = selectedLanguage;
                        UserSettings.Language = selectedLanguage;
                        ViewModel.LoadTextCommand.Execute(null);
                        // A new adapter is set so every row is rebuilt and reads its label from
                        // the newly selected language.
                        var adapter2 = new AboutAdapter(ViewModel, Activity, 0);
                        mListView.Adapter = adapter2;
                        // Title and bottom navigation labels sit outside the list, so they are
                        // retranslated separately.
                        RefreshMenuItemsTranslation();
                    });
                    alert.SetNegativeButton (TranslationService.t("CANCEL"), (senderAlert, args) => {
                        // Do nothing
                    });
                    alert.Show (); 
                } 
            };
            return view;

        }

        protected void RefreshMenuItemsTranslation()
        {
            try
            {
                ((HomeActivity)Activity).SetTitle(TranslationService.t("ABOUT"));

                // Searches from the window's root view; when no navigation bar is found, only the
                // title has been updated.
                BottomNavigationView menu = View.RootView.FindViewById<BottomNavigationView> (Resource.Id.bottomNavigation);
                if (menu == null) {
                    return;
                }
                // A lookup that returns null makes the following SetTitle throw; the catch below
                // ends the refresh and the remaining titles stay as they were.
                var itemMale = menu.FindViewById<BottomNavigationItemView>(Resource.Id.menu_male);
                var itemFemale = menu.FindViewById<BottomNavigationItemView>(Resource.Id.menu_female);
                var itemChild = menu.FindViewById<BottomNavigationItemView>(Resource.Id.menu_child);
                var itemAbout = menu.FindViewById<BottomNavigationItemView>(Resource.Id.menu_about);
                itemMale.SetTitle(TranslationService.t("HOMME"));
                itemFemale.SetTitle(TranslationService.t("FEMME"));
                itemChild.SetTitle(TranslationService.t("ENFANT"));
                itemAbout.SetTitle(TranslationService.t("ABOUT"));
            }
            catch (Exception exp)
            {
                // No menu found
            }
        }

        private void SendFeedback() {
            Intent emailIntent = new Intent(Intent.ActionSend);
            // The message/rfc822 type limits the chooser to apps that handle email.
            emailIntent.SetType("message/rfc822");
            emailIntent.PutExtra(Intent.ExtraEmail, new String[] { "feedback@beldafen.com" });
            emailIntent.PutExtra(Intent.ExtraSubject, TranslationService.t("FEEDBACK_SUBJECT"));
            emailIntent.PutExtra(Intent.ExtraText, "");
            try {
                // When no app can handle the intent, the catch shows a translated toast instead.
                Activity.StartActivity(Intent.CreateChooser(emailIntent, TranslationService.t("SEND_EMAIL___")));
            } catch (Android.Content.ActivityNotFoundException ex) {
                // no activities installed for the Intent
                var messageText = TranslationService.t("NO_EMAIL_CLIENT_INSTALLED");
                Toast.MakeText(Activity,  messageText , ToastLength.Short).Show();
            }
        }

        private async void RateOnPlayStore() {
            // The store listing is addressed by this app's package name.
            var uri = Android.Net.Uri.Parse("market://details?id=" + this.Context.PackageName);
            var goToMarket = new Intent(Intent.ActionView, uri);
            // NoHistory keeps the store screen out of the activity history, and NewDocument with
            // MultipleTask opens it as a separate task.
            goToMarket.AddFlags(ActivityFlags.NoHistory | ActivityFlags.NewDocument | ActivityFlags.MultipleTask);
            try {
                StartActivity(goToMarket);
            } catch (Android.Content.ActivityNotFoundException ex) {
                // Without an app for the market scheme, the same listing is opened through the web
                // store address in a browser.
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + Context.PackageName)));
            }
        }


        //In App Purchases

        private async void ConsumeInAppPurchase()
        {
            // Identifier of the product whose stored purchase is consumed below.
            var productId = "com.beldafen.radiologymeasurements.unlockalldata";

            // Returns at once when in-app billing is unavailable, so the connect and disconnect
            // steps never run.
            var billingSupoorted = CrossInAppBilling.IsSupported;
            if(! billingSupoorted) {
                return;
            }

            IInAppBilling billing = null;

            try
            {
                // The billing plugin reads the current activity from CrossCurrentActivity, so it
                // is set before connecting.
                CrossCurrentActivity.Current.Activity = Activity;
                billing = CrossInAppBilling.Current;
                var connected = await billing.ConnectAsync(true);
                if (connected)
                {
                    // Consuming needs the token stored under rmPurchaseToken in default shared
                    // preferences; when no token is stored, nothing is consumed.
                    var prefsEditor = PreferenceManager.GetDefaultSharedPreferences(Context);
                    var purchaseToken = prefsEditor.GetString("rmPurchaseToken", null);

                    if (purchaseToken != null)
                        billing.ConsumePurchaseAsync(productId, purchaseToken);
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // Billing errors show their message and error code in a short toast.
                Toast.MakeText(Activity, $"{purchaseEx.Message} ({purchaseEx.PurchaseError})", ToastLength.Short).Show();
            }
            catch (Exception ex)
            { //Something else has gone wrong, log it 
                Toast.MakeText(Activity, $"{ex.Message}", ToastLength.Short).Show();
            }
            finally
            {
                // billing is set only once the plugin instance was obtained, so disconnecting
                // happens whether connecting succeeded, failed or threw.
                if(billing != null) {
                    await billing.DisconnectAsync();
                }
            }
        }

        private void ReplaceFragment(AndroidX.Fragment.App.Fragment fragment)
        {
            AndroidX.Fragment.App.FragmentManager fragmentManager = this.Activity.SupportFragmentManager;
            var fragmentTransaction = fragmentManager.BeginTransaction();
            fragmentTransaction.Replace(Resource.Id.content_frame, fragment);
            // Adding to the back stack lets Back return from the static page to this list.
            fragmentTransaction.AddToBackStack(null);
            fragmentTransaction.Commit();

        }
    }
}
