/*
 * Shows one level of a category tree for one population (male, female or child) as a searchable
 * list, and opens a subcategory or a measure page when a row is tapped. NewInstance packs the
 * category id and the three population flags into the arguments, and OnCreateView reads them back.
 * OnCreateView then builds a BrowseCategoriesViewModel, which loads the rows, and a
 * ReferenceViewModel, which decides whether the options menu is shown. When the row view model
 * stops being busy, the adapter refreshes and the toolbar title is set on the UI thread. Tapping a
 * locked row starts an in-app purchase, and a purchase that succeeds or is restored is stored in
 * shared preferences as "unlockAllData".
 */
using System;
using System.Collections.Generic;using System.ComponentModel;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using RadiologyMeasurements.Helpers;
using RadiologyMeasurements.Service;
using RadiologyMeasurements.Droid.Helpers;
using RadiologyMeasurements.ViewModels;
using RadiologyMeasurements.Models;
using System.Linq;
using System.Threading.Tasks;
using AndroidX.AppCompat.Widget;
using Android.Content;
using RadiologyMeasurements.Droid.Pages.Synchronization;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace RadiologyMeasurements.Droid.Pages.Home
{
    /// <summary>
    /// Each instance stays tied to one category id and one set of population flags, and moving
    /// deeper always creates a new instance.
    /// </summary>
    public class CategoriesFragment : AndroidX.Fragment.App.Fragment
    {

        /// <summary>
        /// List bound to _adapter; OnDestroyView unhooks its click handler and drops it.
        /// </summary>
        ListView mListView;

        List<string> mItems;

        List<Category> mItems2;

        /// <summary>
        /// Adapter reads its rows from ViewModel; its own UnlockAllData copy is switched on after a
        /// purchase so locked rows redraw as open.
        /// </summary>
        MyAdapter _adapter;

        BrowseCategoriesViewModel ViewModel { get; set; }

        ReferenceViewModel RefViewModel { get; set; }

        TranslationService TranslationService = ServiceLocator.Instance.Get<TranslationService>();

        /// <summary>
        /// Taken from the activity intent, with "Male" when the extra is absent, and passed on as
        /// categoryMenu.
        /// </summary>
        string bottomMenuSelected;

        /// <summary>
        /// Null means the root of the tree; in the arguments bundle the root is stored as -1.
        /// </summary>
        long? CategoryId;

        /// <summary>
        /// The callers shown here set exactly one of Male, Female and Child to true.
        /// </summary>
        bool Male;

        bool Female;

        bool Child;

        /// <summary>
        /// Replaced by the stored preference in OnCreateView, so the initial true only holds until
        /// the view is created.
        /// </summary>
        bool UnlockAllData = true; 

        /// <summary>
        /// Single product id used for the product lookup, the purchase and the restore.
        /// </summary>
        string productId = "com.beldafen.radiologymeasurements.unlockalldata";

        /// <summary>
        /// Builds the fragment with its arguments; for example NewInstance(-1, true, false, false)
        /// makes ReadBundle set CategoryId to null and Male to true, which is the male root.
        /// </summary>
        public static CategoriesFragment NewInstance(int? categoryId, bool isMale, bool isFemale, bool isChild)
        {

            var bundle = new Bundle();
            bundle.PutBoolean("IsMale", isMale);
            bundle.PutBoolean("IsFemale", isFemale);
            bundle.PutBoolean("IsChild", isChild);
            bundle.PutLong("CategoryId", categoryId.Value);
            var fragment = new CategoriesFragment
            {
                Arguments = bundle,
            };
            return fragment;
        }

        /// <summary>
        /// A null bundle leaves every field as it was.
        /// </summary>
        void ReadBundle(Bundle bundle)
        {
            if (bundle != null)
            {
                CategoryId = bundle.GetLong("CategoryId");
                // -1 is the root marker written by callers, so it becomes null here.
                if (CategoryId == -1)
                {
                    CategoryId = null;
                }
                Male = bundle.GetBoolean("IsMale");
                Female = bundle.GetBoolean("IsFemale");
                Child = bundle.GetBoolean("IsChild");
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Keeps the same fragment object across configuration changes, so the fields survive,
            // but OnCreateView still builds new view models each time.
            this.RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Reads the purchase flag before the view model and adapter are built, because both
            // take it as input.
            var prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Context);
            UnlockAllData = prefs.GetBoolean("unlockAllData", false);

            var view = inflater.Inflate(Resource.Layout.homeFragmentLayout, container, false);
            // Must run before BrowseCategoriesViewModel and the ReferenceViewModel below, because
            // both read CategoryId and the flags set here.
            ReadBundle(Arguments);
            var linearLayout = view.FindViewById<LinearLayout>(Resource.Id.linearLayout);
            linearLayout.Click += delegate
            {
            };
            var searchView = view.FindViewById<SearchView>(Resource.Id.searchView);
            // Closing the search keeps the field expanded, moves focus to the container, hides the
            // keyboard and hides the close button again, so the box never collapses to an icon.
            searchView.Close += delegate
            {
                searchView.Iconified = false;
                view.FindViewById<LinearLayout>(Resource.Id.linearLayoutSubFragment).RequestFocus();
                DismissKeyboard();
                HideCloseButton();
            };
            searchView.Click += delegate
            {
                searchView.Iconified = false;
            };
            searchView.Iconified = false;
            // Moves focus off the search field so it does not hold focus when the page opens.
            view.FindViewById<LinearLayout>(Resource.Id.linearLayoutSubFragment).RequestFocus();

            bottomMenuSelected = Activity.Intent.GetStringExtra("bottomMenuSelected") != null ? Activity.Intent.GetStringExtra("bottomMenuSelected") : "Male";

            // Creates ViewModel and starts loading the rows before the adapter below is bound to
            // it.
            BrowseCategoriesViewModel(CategoryId, bottomMenuSelected);

            RefViewModel = new ReferenceViewModel(ProcedureId: CategoryId, Male: this.Male, Female: this.Female, Child: this.Child);
            // A HasRef change makes the menu be rebuilt, so OnCreateOptionsMenu runs again and now
            // inflates the references menu.
            RefViewModel.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
            {
                // The references can arrive after this view was destroyed or the activity left.
                if (e.PropertyName == "HasRef")
                {
                    Activity?.RunOnUiThread(() =>
                    {
                        if (RefViewModel?.HasRef == true)
                        {
                            Activity?.InvalidateOptionsMenu();
                        }
                    });
                }
            };
            // Loading starts only after the handler is attached, so a HasRef change raised while
            // loading is not missed.
            RefViewModel.LoadReferencesCommand.Execute(null);

            mListView = view.FindViewById<ListView>(Resource.Id.listView);
            mItems = new List<string>();
            mItems2 = new List<Category>();
            searchView = view.FindViewById<SearchView>(Resource.Id.searchView);

            _adapter = new global::RadiologyMeasurements.Droid.Helpers.MyAdapter(ViewModel, Activity, 0, UnlockAllData);
            mListView.Adapter = _adapter;
            mListView.TextFilterEnabled = true;
            searchView.QueryTextChange += SearchView_QueryTextChange;
            mListView.ItemClick += MListView_ItemClick;

            // The view is passed in because the fragment's View property is only set after
            // OnCreateView returns.
            HideCloseButton(view);

            return view;
        }

        /// <summary>
        /// Hides the soft keyboard using the search view's window token; any exception, such as a
        /// null View after destruction, is swallowed.
        /// </summary>
        void DismissKeyboard()
        {
            try
            {
                var searchView = View.FindViewById<SearchView>(Resource.Id.searchView);
                var imm = (InputMethodManager)Activity.GetSystemService("input_method");
                imm.HideSoftInputFromWindow(searchView.WindowToken, HideSoftInputFlags.None);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs on every return to this fragment, including coming back from a deeper page through
        /// the back stack.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            HideCloseButton();
            RefreshSearchViewPlaceholder();
        }

        /// <summary>
        /// The hint follows the first flag set, in the order Male, Female, Child; with no flag set
        /// the existing hint is kept.
        /// </summary>
        void RefreshSearchViewPlaceholder()
        {
            if (View == null) return;
            var searchView = View.FindViewById<SearchView>(Resource.Id.searchView);
            if (searchView == null) return;
            string placeholder = "";
            if (Male)
                placeholder = TranslationService.t("SEARCH_MALE");
            else if (Female)
                placeholder = TranslationService.t("SEARCH_FEMALE");
            else if (Child)
                placeholder = TranslationService.t("SEARCH_CHILD");
            else return;
            searchView.QueryHint = placeholder;
        }

        /// <summary>
        /// With no argument it uses View, so it may only be called after OnCreateView has returned;
        /// Invisible hides the close icon but keeps its space.
        /// </summary>
        void HideCloseButton(View view = null)
        {
            view = view ?? View;
            var searchView = view.FindViewById<SearchView>(Resource.Id.searchView);
            var img = (ImageView)searchView.FindViewById(Resource.Id.search_close_btn);
            img.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// Non-blank text runs a search; empty or whitespace-only text reloads the normal rows, so
        /// clearing the box restores the category list.
        /// </summary>
        void SearchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.NewText))
                ViewModel.SearchCommand.Execute(e.NewText);
            else
                ViewModel.LoadItemsCommand.Execute(null);
        }

        /// <summary>
        /// e.Position indexes ViewModel.Items, the same collection the adapter shows, so the two
        /// must stay in the same order.
        /// </summary>
        public void MListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {


            DismissKeyboard();

            var item = ViewModel.Items[e.Position];

            // A row counts as locked only while the data is not unlocked; after a purchase every
            // row opens normally.
            var locked = item.Locked && !UnlockAllData;

            if (locked)
            {
                // The purchase runs without being awaited and its result is discarded; the user
                // sees its outcome through a dialog or a toast.
                _ = MakePurchase();
                return;
            }

            // A non-leaf row opens a new CategoriesFragment with the same population flags, and a
            // null CategoryId becomes -1, which is read back as the root.
            if (!item.Leaf)
            {
                var fragment = NewInstance(item.CategoryId != null ? (int)item.CategoryId : -1, Male, Female, Child);
                ReplaceFragment(fragment);
            }
            else
            {
                // Leaf rows are Measure instances, and this cast depends on that.
                var measure = (Measure)item;
                // -1 stands for no category, for a measure at the root.
                var fragment = Mesure.MesureFragment.NewInstance(measure.Name, measure.MeasureId, measure.Parent ?? -1, Male, Female, Child);
                ReplaceFragment(fragment);
            }

        }

        static int oo;

        /// <summary>
        /// Checks billing support, connects, and asks the store for this one product; if it is
        /// already owned, it is recorded as restored and true is returned; otherwise the purchase
        /// flow runs, and a purchased item is finalized and recorded.
        /// </summary>
        public async Task<bool> MakePurchase()
        {

            var token = "secret" + (oo++);
            string productId = this.productId;

            var productIds = new[] { productId };

            // Returns before any connection when the device has no billing support, so the finally
            // block has nothing to disconnect.
            if (!Plugin.InAppBilling.CrossInAppBilling.IsSupported) return false;
            Plugin.InAppBilling.IInAppBilling billing = null;

            try
            {
                billing = Plugin.InAppBilling.CrossInAppBilling.Current;
                billing.InTestingMode = false;
                var connected = await billing.ConnectAsync(true);
                if (!connected) return false;

                IEnumerable<Plugin.InAppBilling.InAppBillingProduct> items = await billing.GetProductInfoAsync(Plugin.InAppBilling.ItemType.InAppPurchase, productIds);
                // Goes on only when the store returns exactly one product for the single id asked
                // for; any other count falls through to return false.
                if (items?.Count() == 1)
                {

                    IEnumerable<Plugin.InAppBilling.InAppBillingPurchase> purchases = await billing.GetPurchasesAsync(Plugin.InAppBilling.ItemType.InAppPurchase);
                    // Looks for an existing purchase first, so an owner is not asked to pay again.
                    if (purchases?.Any(p => p.ProductId == productId) == true)
                    {
                        var ownedPurchase = purchases.First(p => p.ProductId == productId);

                        HandlePurchaseSuccessful(billing, ownedPurchase?.TransactionIdentifier, ownedPurchase?.PurchaseToken, productId, true);

                        return true;
                    }
                    var purchase = await billing.PurchaseAsync(productId, Plugin.InAppBilling.ItemType.InAppPurchase);

                    if (purchase == null) return false;

                    if (purchase != null && purchase.State == Plugin.InAppBilling.PurchaseState.Purchased)
                    {
                        // Reports the transaction to the store as finalized before the unlock is
                        // stored locally.
                        IEnumerable<(string, bool)> consumedItems = await billing.FinalizePurchaseAsync(purchase.TransactionIdentifier);

                        if (consumedItems.Any(x => x.Item2 == true))
                        { }

                        HandlePurchaseSuccessful(billing, purchase?.TransactionIdentifier, purchase?.PurchaseToken, productId, false);

                    }
                }
            }
            catch (Plugin.InAppBilling.InAppBillingPurchaseException purchaseEx)
            {
                var error = purchaseEx.PurchaseError;

                if (error == Plugin.InAppBilling.PurchaseError.AlreadyOwned)
                {
                    // RestorePurchase is awaited here, so it still uses the live connection, and
                    // the finally block disconnects only after it has finished.
                    return await RestorePurchase(billing);
                }

                var dict = new Dictionary<Plugin.InAppBilling.PurchaseError, string>();
                dict.Add(Plugin.InAppBilling.PurchaseError.BillingUnavailable, "Billing unavailable");
                dict.Add(Plugin.InAppBilling.PurchaseError.DeveloperError, "Unexpected error");
                dict.Add(Plugin.InAppBilling.PurchaseError.ItemUnavailable, "Item not available");
                dict.Add(Plugin.InAppBilling.PurchaseError.GeneralError, "Unexpected error");
                dict.Add(Plugin.InAppBilling.PurchaseError.UserCancelled, "User cancelled");
                dict.Add(Plugin.InAppBilling.PurchaseError.AppStoreUnavailable, "Store not available");
                dict.Add(Plugin.InAppBilling.PurchaseError.PaymentNotAllowed, "Payment not allowed");
                dict.Add(Plugin.InAppBilling.PurchaseError.PaymentInvalid, "Payment invalid");
                dict.Add(Plugin.InAppBilling.PurchaseError.InvalidProduct, "Invalid product");
                dict.Add(Plugin.InAppBilling.PurchaseError.ProductRequestFailed, "Product request failed");
                dict.Add(Plugin.InAppBilling.PurchaseError.RestoreFailed, "Restore failed");
                dict.Add(Plugin.InAppBilling.PurchaseError.ServiceUnavailable, "Service unavailable");
                dict.Add(Plugin.InAppBilling.PurchaseError.AlreadyOwned, "Already owned");
                dict.Add(Plugin.InAppBilling.PurchaseError.NotOwned, "Not owned");

                string tip = dict[error];

                Android.Widget.Toast.MakeText(Activity, purchaseEx.Message + " (" + tip + ")", ToastLength.Short).Show();
            }
            catch (Exception)
            {
                Android.Widget.Toast.MakeText(Activity, "Unexpected error", ToastLength.Short).Show();
            }
            finally
            {
                // Disconnects whenever a billing instance was obtained, including after the
                // returns inside the try and after a caught exception.
                if (billing != null)
                    await billing.DisconnectAsync();
            }

            return false;
        }

        /// <summary>
        /// Looks up the user's purchases and records the first one whose ProductId matches; any
        /// exception or no match gives false.
        /// </summary>
        private async Task<bool> RestorePurchase(Plugin.InAppBilling.IInAppBilling billing)
        {
            try
            {
                IEnumerable<Plugin.InAppBilling.InAppBillingPurchase> purchases = await billing.GetPurchasesAsync(Plugin.InAppBilling.ItemType.InAppPurchase);
                var purchase = purchases?.FirstOrDefault(p => p.ProductId == productId);
                if (purchase != null)
                {
                    HandlePurchaseSuccessful(billing, purchase?.TransactionIdentifier, purchase?.PurchaseToken, productId, true);
                    return true;
                }
            }
            catch (Exception)
            { }

            return false;
        }

        /// <summary>
        /// Stores the unlock flag and the purchase token; the transaction id is written only when
        /// present, and Apply saves the changes in the background.
        /// </summary>
        void HandlePurchaseSuccessful(Plugin.InAppBilling.IInAppBilling billing, string transactionIdentifier, string purchaseToken, string productId, bool restored = false)
        {
            var prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Context);
            var editor = prefs.Edit();
            editor.PutBoolean("unlockAllData", true);
            editor.PutString("rmPurchaseToken", purchaseToken);
            if(transactionIdentifier != null)
            {
                editor.PutString("rmTransactionIdentifier", transactionIdentifier);
            }
            editor.Apply();

            UnlockAllData = true;
            // After the purchase, search results also show rows that were locked before.
            ViewModel.ShowLockedOnSearch = true;

            // Adapter refresh and the dialog run on the UI thread; with restored true the message
            // starts with the translated PURCHASE_RESTORED text and a period.
            Activity.RunOnUiThread(() =>  
            {
                _adapter.UnlockAllData = true;
                _adapter.NotifyDataSetChanged();

                var a = new Android.App.AlertDialog.Builder(Activity);
                a.SetTitle(TranslationService.t("CONGRATULATIONS"));
                a.SetMessage((restored ? TranslationService.t("PURCHASE_RESTORED")+".\n" : "") + TranslationService.t("YOU_CAN_NOW_ACCESS_ALL_DATA"));
                a.SetPositiveButton(TranslationService.t("OK"), (senderAlert, args) =>
                {
                });
                Android.App.Dialog dialog = a.Create();
                dialog.Show();
            });
        }

        /// <summary>
        /// Uses the CategoryId field and the flags, not the categoryId argument, so ReadBundle must
        /// have run first.
        /// </summary>
        public void BrowseCategoriesViewModel(long? categoryId, string categoryMenu)
        {

            ViewModel = new BrowseCategoriesViewModel(CategoryId, this.Male, this.Female, this.Child);
            ViewModel.ShowLockedOnSearch = this.UnlockAllData; //If the user has already made the In-App purchase, then show the locked results for search and Categories
           
            // The handler is attached before loading starts so the IsBusy change that ends the
            // load reaches it.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ViewModel.LoadItemsCommand.Execute(null);
        }

        /// <summary>
        /// Only IsBusy is handled; each change also marks the fragment as having an options menu.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.IsBusy):

                    HasOptionsMenu = true;
                    Activity.RunOnUiThread(() =>
                    {
                        // No view model once the view is destroyed: there is no list to fill.
                        if (ViewModel?.IsBusy == false)
                        {

                            if(ViewModel.Parent?.Card == true) //If the parent category is card, bring its children to the parent level
                            { //only works on 2nd level, not 3rd, since we only bring in the top children, not the children of children
                                // For example, rows [A with children a1 and a2, B] become [A, a1,
                                // a2, B], and a1 and a2 take A's Locked value.
                                var items = ViewModel.Items.ToList();
                                ViewModel.Items.Clear();
                                foreach (var item in items)
                                {
                                    ViewModel.Items.Add(item);
                                    if (item.Children != null && item.Children.Count() > 0) //It is a parent category
                                    {
                                        foreach (var child in item.Children)
                                        {
                                            child.Locked = item.Locked; //give children the parent's Locked value so they all get locked (or unlocked)
                                            ViewModel.Items.Add(child);
                                        }
                                    }
                                }
                            }

                            // _adapter is null after OnDestroyView, so a late callback skips the
                            // refresh.
                            if (_adapter != null)
                                _adapter.NotifyDataSetChanged();

                            // The title is the parent category's name, or at the root the
                            // population name; with no parent and no flag set it stays empty.
                            string title = "";
                            if (ViewModel.Parent != null)
                            {
                                title = ViewModel.Parent.Name;
                            }
                            else if (Male) title = TranslationService.t("MALE");
                            else if (Female) title = TranslationService.t("FEMALE");
                            else if (Child) title = TranslationService.t("CHILD");

                            ((HomeActivity)Activity).SetTitle(title);
                        }
                    });
                    break;
            }
        }

        /// <summary>
        /// The menu is hidden only when the reference view model exists and has no references;
        /// while it is null the menu is inflated.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            if (RefViewModel != null && !RefViewModel.HasRef) return;
            inflater.Inflate(Resource.Menu.menu_fragment, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // At the root there is no category, so the item does nothing and returns false.
            if (!CategoryId.HasValue) return false;

            ReplaceFragment(References.ReferencesFragment.NewInstance(null, (int)CategoryId.Value, Male, Female, Child));
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Pushes the new page onto the back stack with fade animations, so Back returns to this
        /// list.
        /// </summary>
        void ReplaceFragment(AndroidX.Fragment.App.Fragment fragment)
        {
            var fm = this.Activity.SupportFragmentManager;
            var transaction = fm.BeginTransaction();
            transaction.SetCustomAnimations(Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out, Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out);
            transaction.Replace(Resource.Id.sub_fragment, fragment);
            transaction.AddToBackStack(null);
            transaction.Commit();
        }

        public override void OnDestroyView()
        {
            // Cleanup event subscriptions to prevent view leaks on navigation
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
            // Set to null so UI-thread callbacks still queued see no view model and skip their
            // work.
            ViewModel = null;

            // View is still available here because base.OnDestroyView is called last.
            var search = View.FindViewById<SearchView>(Resource.Id.searchView);
            if (search != null)
            {
                search.QueryTextChange -= SearchView_QueryTextChange;
            }

            if (mListView != null)
            {
                mListView.ItemClick -= MListView_ItemClick;
                mListView.Adapter.Dispose();
                mListView.Adapter = null;
                mListView = null;
            }

            // Clean up view references to prevent memory leaks
            var list = View.FindViewById<ListView>(Resource.Id.listView);
            if (list != null)
            {
                list.ItemClick -= MListView_ItemClick;
                list.Adapter?.Dispose();
                list.Adapter = null;
            }
            RefViewModel = null;
            mItems = null;
            mItems2 = null;
            _adapter?.Dispose();
            _adapter = null;
            base.OnDestroyView();
        }
    }
}
