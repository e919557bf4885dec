/*
 * Shows one downloaded image full screen in a zoomable photo view. The "Image" extra holds the
 * image's server address, and the server prefix is removed to get the filename, which is then
 * decoded from the images folder. BitmapFactory yields null for a missing or unreadable file,
 * which leaves the view empty.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using RadiologyMeasurements.Droid.Helpers;

namespace RadiologyMeasurements.Droid.Pages.Zoom
{
    [Activity(Label = "ZoomActivity")]
    public class ZoomActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ZoomPage);
            var image = Intent.GetStringExtra("Image");
            var filepath = FileAccessHelper.GetImageFullPath(image.Replace("http://xray-ws.valdetix.example/uploaded/", ""));
            var imageBitmap = Android.Graphics.BitmapFactory.DecodeFile(filepath);
            var imageView = FindViewById<ImageViews.Photo.PhotoView>(Resource.Id.photo_view);
            imageView.SetImageBitmap(null);
            imageView.SetImageBitmap(imageBitmap);
            System.GC.Collect();
        }
    }
}
