/*
 * Hosts the home screen: a toolbar, a container for content fragments and a bottom navigation bar.
 * Its four items fill the container with the male, female or child root of CategoriesFragment, or
 * with the about page. On first creation it shows the male root, unless a fragment with the worker
 * tag already exists after recreation. Switching tabs clears every page pushed by the fragments.
 * The navigation labels are translated again when the activity starts and whenever any fragment
 * attaches. Fragments set the toolbar text through SetTitle.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using RadiologyMeasurements.Droid.Helpers;
using RadiologyMeasurements.Models;
using RadiologyMeasurements.Models.Enumerations;
using Android.Widget;
using AndroidX.AppCompat.App;
using Google.Android.Material.BottomNavigation;
using AndroidX.Fragment.App;
using RadiologyMeasurements.Helpers;
using RadiologyMeasurements.Service;
using RadiologyMeasurements.Droid.Pages.About;
using RadiologyMeasurements.Droid.Pages.Home;
using Plugin.CurrentActivity;
using AndroidX.AppCompat.Widget;
using Fragment = AndroidX.Fragment.App.Fragment;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace RadiologyMeasurements.Droid.Pages.Synchronization
{
    [Activity(Label = "HomeActivity", Theme = "@style/MyCustomTheme")]
    public class HomeActivity : AppCompatActivity
    {
        /// <summary>
        /// Tag for the top-level fragment; OnCreate looks it up to decide whether a first fragment
        /// is still needed.
        /// </summary>
        public static string TAG_WORKER_FRAGMENT = "WorkerFragment";

        /// <summary>
        /// Last top-level fragment put in the container; dropped in OnDestroy.
        /// </summary>
        Fragment mWorkerFragment;

        TranslationService TranslationService = ServiceLocator.Instance.Get<TranslationService>();

        IMenu myMenu;

        BottomNavigationView bottomNavigation;

        protected override void OnStart()
        {
            base.OnStart();

            RefreshMenuItemsTranslation();
        }

        /// <summary>
        /// Sets the four labels from translation keys; it returns early when the layout has no
        /// navigation view, and ignores any error.
        /// </summary>
        protected void RefreshMenuItemsTranslation()
        {
            try
            {
                var bottomNavigationView = FindViewById<BottomNavigationView>(Resource.Id.bottomNavigation);
                if (bottomNavigationView == null) return;
                var itemMale = bottomNavigationView.FindViewById<BottomNavigationItemView>(Resource.Id.menu_male);
                var itemFemale = bottomNavigationView.FindViewById<BottomNavigationItemView>(Resource.Id.menu_female);
                var itemChild = bottomNavigationView.FindViewById<BottomNavigationItemView>(Resource.Id.menu_child);
                var itemAbout = bottomNavigationView.FindViewById<BottomNavigationItemView>(Resource.Id.menu_about);
                itemMale.SetTitle(TranslationService.t("HOMME"));
                itemFemale.SetTitle(TranslationService.t("FEMME"));
                itemChild.SetTitle(TranslationService.t("ENFANT"));
                itemAbout.SetTitle(TranslationService.t("ABOUT"));
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// Runs for every fragment attach, including pages pushed by CategoriesFragment, so the
        /// labels follow the current language.
        /// </summary>
        public override void OnAttachFragment(Fragment fragment)
        {
            base.OnAttachFragment(fragment);
            RefreshMenuItemsTranslation();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            App.Initialize();
            // Registers this activity as the current one for code that looks it up through
            // CrossCurrentActivity.
            CrossCurrentActivity.Current.Activity = this;
            SetContentView(Resource.Layout.activity_home);
            var toolbar = (Toolbar)FindViewById(Resource.Id.toolbarr);
            SetSupportActionBar(toolbar);

            var actionBar = SupportActionBar;
            actionBar.SetDisplayUseLogoEnabled(false);

            try
            {
                var frags = SupportFragmentManager;
                // After recreation the fragment manager brings back the tagged fragment, so a new
                // one is created only when none is found.
                mWorkerFragment = frags.FindFragmentByTag(TAG_WORKER_FRAGMENT);
                if (mWorkerFragment == null)
                {
                    // -1 asks for the root category; the flags select the male population.
                    var fragment = RadiologyMeasurements.Droid.Pages.Home.CategoriesFragment.NewInstance(-1, true, false, false);
                    ReplaceFragment(fragment);
                }
            }
            catch (System.Exception ex)
            {
                Android.Widget.Toast.MakeText(this, ex.Message ?? "", ToastLength.Long).Show();
            }

            try
            {
                var bottomNavigationView = FindViewById<BottomNavigationView>(Resource.Id.bottomNavigation);
                bottomNavigation = bottomNavigationView;
                bottomNavigationView.LabelVisibilityMode = LabelVisibilityMode.LabelVisibilityLabeled;

                // Each selection builds a new root fragment, so the tab's previous position in the
                // tree is not kept.
                bottomNavigationView.NavigationItemSelected += delegate (object s, BottomNavigationView.NavigationItemSelectedEventArgs e)
                {
                    Fragment fragment = null;
                    switch (e.Item.ItemId)
                    {
                        case Resource.Id.menu_male: fragment = RadiologyMeasurements.Droid.Pages.Home.CategoriesFragment.NewInstance(-1, true, false, false); break;
                        case Resource.Id.menu_female: fragment = RadiologyMeasurements.Droid.Pages.Home.CategoriesFragment.NewInstance(-1, false, true, false); break;
                        case Resource.Id.menu_child: fragment = RadiologyMeasurements.Droid.Pages.Home.CategoriesFragment.NewInstance(-1, false, false, true); break;
                        case Resource.Id.menu_about: fragment = AboutFragment.NewInstance(); break;
                    }
                    ReplaceFragment(fragment);
                };
            }
            catch (System.Exception ex)
            {
                Android.Widget.Toast.MakeText(this, ex.Message ?? "", ToastLength.Long).Show();
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Pops the whole back stack, since a null name with Inclusive removes every entry, then
        /// adds the tagged fragment without a back stack entry, so Back from a tab root does not
        /// return to an earlier tab.
        /// </summary>
        void ReplaceFragment(AndroidX.Fragment.App.Fragment fragment)
        {
            mWorkerFragment = fragment;
            var fm = this.SupportFragmentManager;
            fm.PopBackStack(null, (int)PopBackStackFlags.Inclusive);
            var transaction = this.SupportFragmentManager.BeginTransaction();
            transaction.Replace(Resource.Id.sub_fragment, fragment, TAG_WORKER_FRAGMENT);
            transaction.Commit();
        }

        void Fm_BackStackChanged(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Clears the activity title so only the custom text view in the toolbar shows the text.
        /// </summary>
        public void SetTitle(string title)
        {
            Title = "";
            var textTitle = FindViewById<TextView>(Resource.Id.textViewTitle);
            textTitle.Text = title;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            mWorkerFragment = null;
        }
    }
}
