/*
 * Lists the references for a measure or category, given the sex and child flags. NewInstance
 * stores the ids in the arguments, with -1 standing for no measure, and OnCreateView sets the
 * activity title and reads them back. Each OnStart builds a ReferenceViewModel and starts its
 * load. When the view model stops being busy, the list gets an adapter over it or, after the first
 * load, a refresh.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Util;
using RadiologyMeasurements.Droid.Helpers;
using System.ComponentModel;
using Android.Widget;
using RadiologyMeasurements.ViewModels;
using RadiologyMeasurements.Droid.Pages.Synchronization;

namespace RadiologyMeasurements.Droid.Pages.References
{
    public class ReferencesFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Null when the stored argument is -1; the view model receives both ids as nullable
        /// values.
        /// </summary>
        long? CategoryId;
        bool Male;
        bool Female;
        bool Child;
        long? MeasureId;

        ReferenceViewModel ViewModel { get; set; }
        ReferencesAdapter _adapter;
		/// <summary>
		/// Looked up through View on every access, so it is usable only while the view exists.
		/// </summary>
		ListView ReferencesListView { get { return View.FindViewById<ListView>(Resource.Id.refernces_list_items); } }
        
        public static ReferencesFragment NewInstance(long? measureId, int? categoryId, bool isMale, bool isFemale, bool isChild)
        {
            var bundle = new Bundle();
            bundle.PutBoolean("IsMale", isMale);
            bundle.PutBoolean("IsFemale", isFemale);
            bundle.PutBoolean("IsChild", isChild);
            // categoryId must have a value here; a null measureId is written as -1, which
            // ReadBundle turns back into null.
            bundle.PutLong("CategoryId", categoryId.Value);
            bundle.PutLong("MeasureId", measureId ?? -1);
            var fragment = new ReferencesFragment { Arguments = bundle };
            return fragment;
        }

        void ReadBundle(Bundle bundle)
        {
            if (bundle != null)
            {
                CategoryId = bundle.GetLong("CategoryId");
                if (CategoryId == -1)
                    CategoryId = null;
                Male = bundle.GetBoolean("IsMale");
                Female = bundle.GetBoolean("IsFemale");
                Child = bundle.GetBoolean("IsChild");
                MeasureId = bundle.GetLong("MeasureId");
                if (MeasureId == -1)
                    MeasureId = null;
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // After inflating, the host is cast to HomeActivity to set the title, so this fragment
            // must be hosted by that activity.
            var view = inflater.Inflate(Resource.Layout.fragment_references, container, false);
            ((HomeActivity)Activity).SetTitle("References");

            ReadBundle(Arguments);

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Each start loads a new view model; the earlier one and its adapter are let go.
            if (ViewModel != null)
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            // With the adapter cleared, the next finished load creates one over the new view model
            // rather than refreshing an adapter bound to the old one.
            _adapter = null;
            ViewModel = new ReferenceViewModel(CategoryId, MeasureId, Male, Female, Child);
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
			ViewModel.LoadReferencesCommand.Execute(null);
		}

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
			Log.Debug("propertyName", e.PropertyName);
            switch (e.PropertyName)
            {
                case "IsBusy":
                    // The options menu is turned on with the first busy change and stays on.
                    HasOptionsMenu = true;
                    Activity.RunOnUiThread(() =>
                    {
                        // ViewModel is read when the action runs on the UI thread, not when the
                        // event was raised.
                        if (!ViewModel.IsBusy)
                        {
                            // The adapter is created on the view model's first finished load and
                            // only refreshed afterwards, since it reads from the view model.
                            if (_adapter != null)
                            {
                                _adapter.NotifyDataSetChanged();
                            }
                            else
                            {
                                _adapter = new ReferencesAdapter(ViewModel, Activity, 0);
                                ReferencesListView.Adapter = _adapter;
                            }
                        }
                    });
                    break;
            }
        }

        public override void OnDestroyView()
        {
            // The list is gone: a load that ends later has nothing to fill.
            if (ViewModel != null)
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            base.OnDestroyView();
        }
    }
}
