/*
 * Shows a view model's reference descriptions in a list, one row per line of text. The constructor
 * splits each description into lines and parses a leading number from each, keeping numbered and
 * unnumbered lines alike. Count and GetView then work on these lines rather than on the reference
 * objects given to the base adapter.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Views;
using Android.Widget;
using RadiologyMeasurements.Models;
using RadiologyMeasurements.ViewModels;

namespace RadiologyMeasurements.Droid.Helpers
{
    public class ReferencesAdapter : ArrayAdapter
    {
        private class ItemRef
        {
            public ItemRef(long? index, string detail)
            {
                Index = index;
                Detail = detail;
            }

            public long? Index { get; set; }
            public string Detail { get; set; }
        }

        List<ItemRef> Items { get; set;  }
        private ReferenceViewModel ViewModel { get; set; }
        private Context c;
        private LayoutInflater inflater;
        private int resource;
        private bool hasPicture;
        public ReferencesAdapter(ReferenceViewModel viewModel, Context context, int resource) : base(context, resource, viewModel.References)
        {
            c = context;
            this.resource = resource;
            ViewModel = viewModel;
            var references = ViewModel.References;

            var items = new List<ItemRef>();
            foreach (var reference in references)
            {
                // Blank lines are dropped, and only the platform's newline sequence splits, so a
                // description using another line ending stays one row.
                var t = reference.Description.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var s in t)
                {
                    // Example: "12. Wall thickness" gives Index 12 and Detail "Wall thickness";
                    // "Normal values" has no number and is kept whole with a null Index.
                    var regex = new Regex(@"^([0-9]+)\.\s+(.*)$");
                    Match match = regex.Match(s);
                    if (match.Success && match.Groups.Count == 3)
                    {
                        long index = long.Parse(match.Groups[1].Value);
                        string detail = match.Groups[2].Value;
                        items.Add(new ItemRef(index, detail));
                    }
                    else
                    {
                        items.Add(new ItemRef(null, s));
                    }
                }
            }
            Items = items;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // The recycled view is discarded, so each row gets a freshly inflated cell.
            convertView = null;
            if (this.inflater == null)
            {
                inflater = (LayoutInflater)c.GetSystemService(Context.LayoutInflaterService);
            }
            convertView = InflateReferenceCell(convertView, position, parent);
            return convertView;
        }

        public override int Count => this.Items.Count;

        #region Private Methods
        private View InflateReferenceCell(View convertView, int position, ViewGroup parent)
        {
            var item = Items[position];
            if (convertView == null)
            {
                convertView = inflater.Inflate(Resource.Layout.ReferenceCell, parent, false);
            }
            // The nested initializers set Text on the views the constructor found rather than
            // replacing them; a null Index shows an empty number, and 12 shows "12.".
            ReferenceCellHolder holder = new ReferenceCellHolder(convertView)

            {
                leafNameTxt = { Text = item.Detail },
                refTxt = { Text = item.Index.HasValue ? item.Index + "." : "" }
            };

            return convertView;
        }
        #endregion
        public void Reload()
        {
        }
    }
}
