/*
 * Shows one measure as a list of title, text, verbatim-text and image rows, with an options menu
 * that opens its references. NewInstance packs the measure, category, sex and child flags into the
 * fragment arguments, and OnCreateView reads them back, sets the title and subscribes to
 * image-completed broadcasts. Each OnStart builds a MeasureViewModel and a ReferenceViewModel and
 * starts their loads. When the measure view model stops being busy, the list is filled; when it
 * reports new items, images absent from disk are queued for download. A finished download
 * refreshes the adapter, and OnDestroyView releases the handler, the receiver and the adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Content.Res;
using RadiologyMeasurements.Droid.Pages.Zoom;
using Android.Graphics;
using System.ComponentModel;
using AndroidX.Fragment.App;
using Java.Lang;
using ListView = Android.Widget.ListView;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;
using RadiologyMeasurements.Droid.Pages.References;
using RadiologyMeasurements.Models;
using RadiologyMeasurements.Droid.Pages.Mesure.Misc;
using RadiologyMeasurements.Droid.Helpers;
using System.IO;
using RadiologyMeasurements.ViewModels;
using RadiologyMeasurements.Droid.Pages.Synchronization;

namespace RadiologyMeasurements.Droid.Pages.Mesure
{
    public class MesureFragment : AndroidX.Fragment.App.Fragment
    {
		/// <summary>
		/// Defaults used only when the fragment has no arguments; ReadBundle overwrites every one
		/// of them otherwise, so Male starts true but a bundle with IsMale false turns it off.
		/// </summary>
		string Title = "";
        bool Male = true;
        bool Female;
        bool Child;

        /// <summary>
        /// The list the adapter shows, cleared and refilled in place on each finished load; click
        /// positions index this list, not the view model's collection.
        /// </summary>
        List<MeasureItem> tableItems = new List<MeasureItem>();
        public MeasureViewModel ViewModel { get; set; }
        ReferenceViewModel RefViewModel { get; set; }

        public long MeasureId { get; set; }
        public long CategoryId { get; set; }

        /// <summary>
        /// Kept so OnDestroyView can unregister the same receiver that OnCreateView registered.
        /// </summary>
        Android.Content.BroadcastReceiver ImageCompletedReceiver;

        public static MesureFragment NewInstance(string title, long measureId, long categoryId, bool isMale, bool isFemale, bool isChild)
        {
            // These keys are the ones ReadBundle reads; a key renamed in only one place would read
            // back as 0, false or null.
            var bundle = new Bundle();
            bundle.PutBoolean("IsMale", isMale);
            bundle.PutBoolean("IsFemale", isFemale);
            bundle.PutBoolean("IsChild", isChild);
            bundle.PutLong("CategoryId", categoryId);
            bundle.PutLong("MeasureId", measureId);
            bundle.PutString("Title", title);
            var fragment = new MesureFragment { Arguments = bundle };
            return fragment;
        }

        void ReadBundle(Bundle bundle)
        {
            if (bundle != null)
            {
                MeasureId = bundle.GetLong("MeasureId");
                CategoryId = bundle.GetLong("CategoryId");
                Male = bundle.GetBoolean("IsMale");
                Female = bundle.GetBoolean("IsFemale");
                Child = bundle.GetBoolean("IsChild");
                Title = bundle.GetString("Title");
            }
        }

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_mesure, container, false);

            HasOptionsMenu = true;

            // Arguments are read before SetTitle and before OnStart, which builds both view models
            // from MeasureId, CategoryId and the flags.
            ReadBundle(Arguments);
            SetTitle(Title);

            // Runs for every completed image download, whichever screen started it; only a
            // filename equal to the Data of one of this measure's image rows triggers a refresh.
            ImageCompletedReceiver = NotifierHelper.Sub(NotifierHelper.POST_IMAGE_COMPLETED,
                                                        intent =>
                                                        {
                                                            var filename = intent.GetStringExtra("filename");
                                                            // The receiver stays registered between
                                                            // OnDestroyView nulling the view model and the view
                                                            // going away, and the activity or view can be gone
                                                            // when the UI-thread action runs, so each step
                                                            // checks before going on.
                                                            if (ViewModel == null)
                                                                return;
                                                            
                                                            var item = ViewModel.MeasureItems.
                                                            FirstOrDefault(x => x.Type == ItemType.Image && x.Data == filename);
                                                            if (item != null)
                                                            {
                                                                if (Activity == null)
                                                                    return;
                                                                
                                                                Activity.RunOnUiThread(() =>
                                                                {
                                                                    if (View == null)
                                                                        return;
                                                                    
                                                                    var listView = View.FindViewById<ListView>(Resource.Id.mesure_list_items);
                                                                    if (listView != null)
                                                                    {
                                                                        // A notification is enough: GetView decodes the
                                                                        // bitmap from disk on every call, so the redrawn row
                                                                        // picks up the file just written.
                                                                        if (listView.Adapter != null)
                                                                        {
                                                                            ((listView.Adapter as MesureAdapter)).NotifyDataSetChanged();
                                                                        }
                                                                    }
                                                                });
                                                            }
                                                        });

            return view;
        }

        public override void OnStart()
        {
			base.OnStart();

			// A new view model is built on every start, so returning from the zoom screen reloads
			// the items; the one of the earlier start is let go.
			if (ViewModel != null)
				ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
			ViewModel = new MeasureViewModel(MeasureId, Male, Female, Child);
			ViewModel.PropertyChanged += ViewModel_PropertyChanged;
			ViewModel.LoadItemsCommand.Execute(MeasureId);

            // This view model is only used to learn whether references exist; its lambda handler
            // stays attached to this instance, which is replaced on the next start and dropped in
            // OnDestroyView.
            RefViewModel = new ReferenceViewModel(CategoryId, MeasureId, Male, Female, Child);
            RefViewModel.PropertyChanged += (sender, e) =>
            {
                // The references can arrive after the fragment lost its activity or its view.
                if (e.PropertyName == "HasRef")
                {
                    Activity?.RunOnUiThread(() =>
                    {
                        if (RefViewModel?.HasRef == true)
                        {
                            // Invalidating makes the activity call OnCreateOptionsMenu again,
                            // which inflates the menu whose items open ReferencesFragment.
                            Activity?.InvalidateOptionsMenu();
                        }
                    });
                }
            };
            RefViewModel.LoadReferencesCommand.Execute(null);
		}

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Raised on whatever thread the view model uses, so any list work is posted to the UI
            // thread.
            switch (e.PropertyName)
            {
                case "IsBusy":
                        Activity.RunOnUiThread(() =>
                        {
                            // No view model once the view is destroyed: there is no list to fill.
                            if (ViewModel?.IsBusy == false)
                            {
                                var listView = View.FindViewById<ListView>(Resource.Id.mesure_list_items);
                                if (tableItems != null)
                                {
                                    // Refilling this list and setting a new adapter after each
                                    // load keeps click positions in step with the rows shown.
                                    tableItems.Clear();
                                    foreach (var item in ViewModel.MeasureItems)
                                        tableItems.Add(item);
                                    
                                    listView.Adapter = new MesureAdapter(Activity, tableItems);
                                    //Set onclick
                                    try
                                    {
                                        // Removing before adding leaves exactly one handler
                                        // attached, even though this runs after every load.
                                        listView.ItemClick -= ListView_ItemClick;
                                        listView.ItemClick += ListView_ItemClick;
                                    }
                                    catch
                                    {}
                                }
                            }
                        });
                    break;
                case "MeasureItems":
                    // When the view model reports a new set of items, the image rows among them
                    // are checked against the disk.
                    DownloadImagesInBackgroundIfNecessary();
                    break;
            }
        }

        void DownloadImagesInBackgroundIfNecessary()
        {
            // The file checks and the download queuing run on a BackgroundWorker thread, off the
            // UI thread.
            var worker = new BackgroundWorker();
            // The items are read here, as the view model can be gone by the time the worker runs.
            var measureItems = ViewModel.MeasureItems;
            worker.DoWork += async (sender, e) =>
            {
                //Check is all images exist?
                var missingImages = measureItems.Where(x => x.Type == ItemType.Image && !ImageExistsOnFS(x)).ToList();
                // With every image already on disk, nothing is queued and downloads already
                // running are left alone.
                if (missingImages.Count == 0)
                    return;

                var downloadManager = RadiologyMeasurements.Droid.Helpers.DownloadManager.Instance;

                // Each missing image is described by its Data, the same value ImageExistsOnFS
                // resolves to a path, and its MD5.
                var list = missingImages.Select(x => new Models.Image(x.Data, x.MD5)).
                        ToList<IImage>();
                
                // Pending downloads are cancelled before the current measure's missing images are
                // queued.
                DownloadManagerHelper.CancelAll();
                DownloadManagerHelper.DownloadAllImages(list, true);
            };
            worker.RunWorkerAsync();
        }

        bool ImageExistsOnFS(MeasureItem item)
        {
            // Resolves the item's Data to a local path through FileAccessHelper; any file at that
            // path counts as present, and the MD5 is not checked here.
            var fullPath = FileAccessHelper.GetImageFullPath(item.Data);
            var imageExists = File.Exists(fullPath);
            return imageExists;
        }

        /// <summary>
        /// e.Position indexes tableItems, the list the adapter shows.
        /// </summary>
        void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var item = tableItems[e.Position];
            // Only image rows respond to a click; the zoom screen receives the image's Data under
            // the Image key.
            if (item.Type != ItemType.Image)
                return;

            var intent = new Intent(Activity, typeof(ZoomActivity));

            intent.PutExtra("Image", item.Data);

            StartActivity(intent);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);

            inflater.Inflate(Resource.Menu.measure_fragment_menu, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Every menu item leads to the references of this measure with the same flags; the
            // category is narrowed to int for NewInstance, which stores it back as a long.
            ReplaceFragment(ReferencesFragment.NewInstance(MeasureId, (int)CategoryId,
                                                Male, Female, Child));
            return base.OnOptionsItemSelected(item);
        }

        void ReplaceFragment(AndroidX.Fragment.App.Fragment fragment)
        {
            // Needs the fragment to be attached. AddToBackStack lets Back return here, where
            // OnCreateView and OnStart run again and reload the measure.
            FragmentManager fragmentManager = Activity.SupportFragmentManager;
            FragmentTransaction fragmentTransaction = fragmentManager.BeginTransaction();
            fragmentTransaction.Replace(Resource.Id.content_frame, fragment);
            fragmentTransaction.AddToBackStack(null);
            fragmentTransaction.Commit();
        }
		
        void SetTitle (string title)
        {
			// The activity's own title is cleared and the text goes into the textViewTitle view of
			// the activity's layout; that view must exist, or setting Text throws.
			Activity.Title = "";
            TextView titleView = Activity.FindViewById<TextView > (Resource.Id.textViewTitle);
            titleView.Text = title;
        }

        /// <summary>
        /// The adapter is disposed before the view goes so it can release the image views it
        /// created; the view model's handler and the broadcast receiver are released, and
        /// OnCreateView and OnStart take them again when the fragment comes back.
        /// </summary>
        public override void OnDestroyView()
        {
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
            NotifierHelper.Unregister(ImageCompletedReceiver);
            var listView = View.FindViewById<ListView>(Resource.Id.mesure_list_items);
            if (listView != null) 
            {
                if (listView.Adapter != null) 
                {
                    listView.Adapter.Dispose();
                    listView.Adapter = null;
                }
                listView.ItemClick -= ListView_ItemClick;
            }

            base.OnDestroyView();
            
            // Dropped after base.OnDestroyView, and OnStart creates both again; while ViewModel is
            // null, the image-completed receiver returns early.
            ViewModel = null;
            RefViewModel = null;

            GC.Collect();
        }
    }
}
