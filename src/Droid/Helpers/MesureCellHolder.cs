/*
 * Finds the two label views and the disclosure view of a measurement cell once, so a list adapter
 * can set their text; FindViewById returns null for an id the layout lacks.
 */
using Android.Views;
using Android.Widget;

namespace RadiologyMeasurements.Droid.Helpers
{
    public class MesureCellHolder
    {
        public TextView leafNameTxt = null;
        public TextView leafNameTxt2 = null;
        public TextView disclosureTxt = null;
        public MesureCellHolder(View v)
        {
            leafNameTxt = v.FindViewById<TextView>(Resource.Id.LabelTxt);
            leafNameTxt2 = v.FindViewById<TextView>(Resource.Id.Label2Txt);
            disclosureTxt = v.FindViewById<TextView>(Resource.Id.Disclosure);
        }
    }
}
