/*
 * Finds the detail label and the numbering label of a reference cell once, so ReferencesAdapter
 * can set their text.
 */
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace RadiologyMeasurements.Droid.Helpers
{
    public class ReferenceCellHolder
    {
        public TextView leafNameTxt = null;
        public TextView refTxt = null;

        public ReferenceCellHolder(View v)
        {
            leafNameTxt = v.FindViewById<TextView>(Resource.Id.LabelTxt);
            refTxt = v.FindViewById<TextView>(Resource.Id.RefTxt);
        }
    }
}
