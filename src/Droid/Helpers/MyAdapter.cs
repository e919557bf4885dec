/*
 * Runs the category browser's list rows as an ArrayAdapter over the view model's Items, choosing
 * one of three layouts for each row. GetView gets the LayoutInflater on first use. It sends leaf
 * items to the measure cell. Other items go to a section cell when the view model's Parent is a
 * card, and to an image cell otherwise. Each cell method wraps the inflated view in a holder that
 * finds its child views, then fills in the item's text and, when the item is locked and
 * UnlockAllData is false, a FontAwesome glyph. Image cells keep weak references to their
 * ImageViews so Dispose can release them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using RadiologyMeasurements.Models;
using RadiologyMeasurements.ViewModels;

namespace RadiologyMeasurements.Droid.Helpers
{
    public class BottomNavigation
    {
    }

    public class MyAdapter : ArrayAdapter
    {
        /// <summary>
        /// Obtained from the system service on the first GetView call and cleared in Dispose.
        /// </summary>
        LayoutInflater inflater;
        Context c;
        /// <summary>
        /// The same list that the constructor passes to the base adapter. Count reads this list,
        /// while the cell methods index ViewModel.Items, so both stay in step only while the view
        /// model keeps that list instance.
        /// </summary>
        List<Category> categories;
        int resource;
        public bool UnlockAllData { get; set; } = false;
        Typeface FontAwesome { get; set; } = null;
        BrowseCategoriesViewModel ViewModel { get; set; }
        /// <summary>
        /// Weak references let the list record image views without keeping them alive. One entry is
        /// appended for each image cell rendered, and the list is read only in Dispose.
        /// </summary>
        List<WeakReference<View>> ImageViewsWeakRefs { get; set; } = new List<WeakReference<View>>();

        public MyAdapter(BrowseCategoriesViewModel viewModel, Context context, int resource, bool unlockAllData) : base(context, resource, viewModel.Items)
        {
            c = context;
            this.resource = resource;
            UnlockAllData = unlockAllData;
            ViewModel = viewModel;
            categories = ViewModel.Items;
            // The typeface is loaded from assets once per adapter and shared by every cell that
            // shows a glyph.
            FontAwesome = Typeface.CreateFromAsset(Context.Assets, "FontAwesome.ttf");
        }

        /// <summary>
        /// Returns 1 for leaf items and 2 for all others.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            Category item = ViewModel.Items[position];

            if (item.Leaf) return 1;

            return 2;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // The recycled view is discarded, so every call inflates a new layout and the null
            // checks in the cell methods always pass.
            convertView = null;

            if (inflater == null)
            {
                inflater = (LayoutInflater)c.GetSystemService(Context.LayoutInflaterService);
            }

            Category item = ViewModel.Items[position];

            if (item.Leaf)
                convertView = InflateMesureCell(convertView, position, parent);
            else if (!item.Leaf)
            {
                Category parentCategory = ViewModel.Parent;

                // A null Parent, or a Card value that is false, gives the image cell.
                if (parentCategory?.Card == true)
                    convertView = InflateSectionCell(convertView, position, parent);
                else
                    convertView = InflateCategoryWithImageCell(convertView, position, parent);
            }

            return convertView;
        }

        public override int Count
        {
            get
            {
                return categories.Count();
            }
        }

        View InflateCategoryWithImageCell(View convertView, int position, ViewGroup parent)
        {
            var item = ViewModel.Items[position];
            if (convertView == null)
            {
                convertView = inflater.Inflate(Resource.Layout.cell_category_with_image, parent, false);
            }

            //Category TextView
            var cellItem = new CategoryWithImageHolder(convertView)
            {
                NameTxt = { Text = item.Name }
            };

            // For example, Locked true with UnlockAllData true gives false, so the glyph view
            // stays invisible. Locked true with UnlockAllData false shows it.
            var imageWasLocked = item.Locked && !UnlockAllData;
            cellItem.LockTxt.Visibility = imageWasLocked ? ViewStates.Visible : ViewStates.Invisible;
            if (imageWasLocked == true)
            {
                cellItem.LockTxt.Typeface = FontAwesome;
                cellItem.LockTxt.Text = "\uF023";
            }

            //Category ImageView
            if (!string.IsNullOrEmpty(item.Image))
            {
                string fullpath = FileAccessHelper.GetImageFullPath(item.Image);
                FFImageLoading.ImageService.Instance.LoadFile(fullpath).Into(cellItem.Img);
                // The ImageView is recorded only when an image load was started for it.
                ImageViewsWeakRefs.Add(new WeakReference<View>(cellItem.Img));
            }
            else
            {
                // Gone, unlike Invisible, also frees the image's space in the row.
                cellItem.Img.Visibility = ViewStates.Gone;
            }
            return convertView;
        }
        View InflateSectionCell(View convertView, int position, ViewGroup parent)
        {
            var item = ViewModel.Items[position];
            if (convertView == null)
            {
                convertView = inflater.Inflate(Resource.Layout.cell_section, parent, false);
            }
            //Category TextView
            var cellItem = new SectionCellHolder(convertView)
            {
                cardNameTxt = { Text = item.Name }
            };

            return convertView;
        }
        View InflateMesureCell(View convertView, int position, ViewGroup parent)
        {
            var item = ViewModel.Items[position];
            if (convertView == null)
            {
                convertView = inflater.Inflate(Resource.Layout.cell_mesure, parent, false);
            }

            // The text comes from categories[position] rather than item, which is the same entry
            // only while both names refer to one list.
            var cellItem = new MesureCellHolder(convertView)
            {
                leafNameTxt = { Text = categories[position].Name },
                leafNameTxt2 = { Text = categories[position].Description }
            };

            // The typeface is set in both branches because the locked text and the unlocked text
            // are both FontAwesome glyphs.
            cellItem.disclosureTxt.Typeface = FontAwesome;

            var imageWasLocked = item.Locked && !UnlockAllData;
            if (imageWasLocked == true)
            {
                cellItem.disclosureTxt.Text = "\uF023";
                // Only the locked glyph is resized to 24 sp. The other glyph keeps the size from
                // the layout.
                cellItem.disclosureTxt.SetTextSize(Android.Util.ComplexUnitType.Sp, 24);
            }
            else
            {
                cellItem.disclosureTxt.Text = "\uF054";
            }

            return convertView;
        }

        /// <summary>
        /// When disposing is false, only the base dispose runs. When it is true, the font, view
        /// model and inflater references are cleared and the recorded image views are offered for
        /// disposal before the base call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                base.Dispose(disposing);
                return;
            }
            FontAwesome = null;
            ViewModel = null;
            foreach (WeakReference<View> view in ImageViewsWeakRefs)
            {
                // Views that have already been collected are skipped. Live targets that are not
                // ImageViews are ignored.
                if (view.TryGetTarget(out var target))
                    if (target is ImageView imgView)
                        FreeMemory.TryToDispose(imgView);
            }
            inflater = null;
            base.Dispose(disposing);
        }
    }

    public class CategoryWithImageHolder
    {
        public TextView NameTxt;
        public TextView LockTxt;
        public ImageView Img;

        /// <summary>
        /// Each bind creates a new holder, so these lookups run again for every row that is
        /// rendered.
        /// </summary>
        public CategoryWithImageHolder(View v)
        {
            NameTxt = v.FindViewById<TextView>(Resource.Id.categoryTextView);
            Img = v.FindViewById<ImageView>(Resource.Id.categoryImage);
            LockTxt = v.FindViewById<TextView>(Resource.Id.lockTxt2);
        }
    }

    public class SectionCellHolder
    {
        public TextView cardNameTxt;

        public SectionCellHolder(View v)
        {
            cardNameTxt = v.FindViewById<TextView>(Resource.Id.leafNameTxt1);
        }
    }
}
