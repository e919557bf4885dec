/*
 * Turns measure items into list rows by type: titles, HTML text, verbatim text and images decoded
 * from local files. GetView inflates a new row on each call and sizes image rows to the screen
 * width and the bitmap's aspect ratio. It keeps weak references to the image views it fills, so
 * Dispose, called from MesureFragment.OnDestroyView, can release those still alive.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using RadiologyMeasurements.Droid.Helpers;
using RadiologyMeasurements.Models;

namespace RadiologyMeasurements.Droid.Pages.Mesure.Misc
{
    public class MesureAdapter : BaseAdapter<MeasureItem>
    {
        /// <summary>
        /// Grows by one entry per image row rendered, less the dead entries pruned in GetView.
        /// </summary>
        List<WeakReference<ImageView>> ImageViewsWeakRefs { get; set; } = new List<WeakReference<ImageView>>();
        /// <summary>
        /// The same list instance MesureFragment clears and refills, so Count and the indexer
        /// always reflect its current contents.
        /// </summary>
        List<MeasureItem> items;
        Activity context;
        
        public MesureAdapter(Activity context, List<MeasureItem> items) : base()
        {
            this.context = context;
            this.items = items;
        }
        public override long GetItemId(int position)
        {
            // The position doubles as the id, so ids are not tied to items and shift if the list
            // is refilled.
            return position;
        }
        public override MeasureItem this[int position]
        {
            get { return items[position]; }
        }
        public override int Count
        {
            get { return items.Count; }
        }

        public override int GetItemViewType(int position)
        {
            var item = items[position];
            // The integer value of the item's ItemType.
            return (int)item.Type;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];
            View view = convertView;
            // convertView is set aside, so each call below inflates a new row of the layout for
            // the item's type.
            view = null;
            if (item.Type == ItemType.Titre)
            {
                if (view == null)
                    view = context.LayoutInflater.Inflate(Resource.Layout.item_mesure_titre, null);
                view.FindViewById<TextView>(Resource.Id.text).Text = item.Data;
                view.Enabled = false;
                return view;
            }
            else if (item.Type == ItemType.Texte)
            {
                if (view == null)
                    view = context.LayoutInflater.Inflate(Resource.Layout.item_mesure_normal, null);
                // Each boundary between two paragraphs becomes a line break and the remaining
                // paragraph tags are dropped, so paragraphs a and b render as a, a line break,
                // then b; a null Data renders as an empty row.
                var s = (item.Data ?? "").Replace("</p><p>", "<br/>").Replace("<p>", "").Replace("</p>", "");
                var text = view.FindViewById<TextView>(Resource.Id.text);
                // From API level 24, the FromHtml overload that takes flags is used; older
                // versions take the single-argument form.
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.N)
                {
                    Android.Text.ISpanned spanned = Android.Text.Html.FromHtml(s, FromHtmlOptions.OptionUseCssColors);
                    text.SetText(spanned, TextView.BufferType.Normal);
                }
                else
                {
                    Android.Text.ISpanned spanned = Android.Text.Html.FromHtml(s);
                    text.SetText(spanned, TextView.BufferType.Spannable);
                }

                view.Enabled = false;
                return view;
            }
            else if (item.Type == ItemType.Verbatim)
            {
                if (view == null)
                    view = context.LayoutInflater.Inflate(Resource.Layout.item_mesure_verbatim, null);
                view.FindViewById<TextView>(Resource.Id.text).Text = item.Data;
                view.Enabled = false;
                return view;
            }
            else if (item.Type == ItemType.Image)
            {
                if (view == null)
                    view = context.LayoutInflater.Inflate(Resource.Layout.item_mesure_image, null);
                var imageView = view.FindViewById<ImageView>(Resource.Id.imageView);
                // Kept weakly so Dispose can free the bitmaps of image views still alive without
                // keeping them from collection; the references to collected ones are dropped.
                ImageViewsWeakRefs.RemoveAll(x => !x.TryGetTarget(out _));
                ImageViewsWeakRefs.Add(new WeakReference<ImageView>(imageView));
                // A fixed URL prefix is stripped from Data before the local path is resolved, so a
                // full URL and a bare name map to the same file.
                var fullPath = FileAccessHelper.GetImageFullPath(item.Data.Replace("http://images.example/uploaded/", ""));
                // DecodeFile gives null while the file is missing, as before its download
                // completes; the row then keeps its inflated size with no bitmap until
                // MesureFragment refreshes the adapter.
                Bitmap bitmap = BitmapFactory.DecodeFile(fullPath);
                if (bitmap != null) 
                {
                    Display currentDisplay = context.WindowManager.DefaultDisplay;
                    Point size = new Point();
                    currentDisplay.GetSize(size);
                    int width = size.X - 44; // 6 + 16 + 16 + 6 = 44; // paddings left, paddings right, margin left margin right

                    // Height keeps the bitmap's aspect ratio at the row width: on a
                    // 1080-pixel-wide screen the width is 1036, and an 800 by 600 bitmap gives
                    // 1036 * 600 / 800 = 777.
                    int height = (int)((double)width * bitmap.Height / bitmap.Width);
                    // Cleaning
                    imageView.SetImageBitmap(null);
                    // Display new one
                    imageView.SetImageBitmap(bitmap);
                    bitmap = null;
                    GC.Collect();

                    imageView.SetScaleType(ImageView.ScaleType.FitCenter);
                    // The image view is bounded 40 pixels shorter than the row, 737 in the
                    // example, while the row itself gets the full height.
                    imageView.SetMinimumHeight(height - 40);
                    imageView.SetMaxHeight(height - 40);
                    imageView.SetMinimumWidth(width);
                    imageView.SetMaxWidth(width);
                    view.LayoutParameters = new ViewGroup.LayoutParams(width, height);
                }
                return view;
            }
            else
            {
                // Any other type falls back to the title layout and shows the enum name as its
                // text.
                if (view == null)
                    view = context.LayoutInflater.Inflate(Resource.Layout.item_mesure_titre, null);
                view.FindViewById<TextView>(Resource.Id.text).Text = item.Type.ToString();
                view.Enabled = false;
                return view;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only when disposing is true are the image views still alive handed to
            // FreeMemory.TryToDispose; collected ones are skipped.
            if (disposing) 
            {
                foreach (var imageViewWeakRef in ImageViewsWeakRefs)
                {
                    if (imageViewWeakRef != null)
                    {
                        bool success = imageViewWeakRef.TryGetTarget(out ImageView imageView);
                        if (success && imageView != null)
                        {
                            FreeMemory.TryToDispose(imageView);
                        }
                    }
                }
            }

            base.Dispose(disposing);
        }
    }
}
