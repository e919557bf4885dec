/*
 * Runs the launch synchronization screen and moves on to HomeActivity once the sync reports its
 * outcome. OnCreate initializes the app and Xamarin.Essentials, subscribes three broadcast
 * receivers through NotifierHelper, sets the layout, and then executes the view model's
 * SynchronizeCommand. An empty-queue or skipped notification opens HomeActivity in a fresh task. A
 * no-database notification shows a retry dialog that reruns the command. Changes to view model
 * properties update the loading text and the skip button on the UI thread.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using RadiologyMeasurements.Droid.Helpers;
using RadiologyMeasurements.Droid.Pages.Synchronization;
using RadiologyMeasurements.Helpers;
using RadiologyMeasurements.Service;
using RadiologyMeasurements.ViewModels;

namespace RadiologyMeasurements.Droid
{
    [Activity(Label = "Radiology Measurements", MainLauncher = true, Icon = "@mipmap/icon")]

    public class SynchronizationActivity : Activity
    {
        public SynchronizationViewModel ViewModel { get; set; }
        private TranslationService TranslationService;

        private BroadcastReceiver EmptyQueueReceiver;
        private BroadcastReceiver NoDBExceptionReceiver;
        private BroadcastReceiver SkippedReceiver;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            App.Initialize();
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            var me = Xamarin.Essentials.Platform.AppContext;
            var currentActivity = Xamarin.Essentials.Platform.CurrentActivity;

            // The receivers are subscribed before SynchronizeCommand runs, so notifications posted
            // during the sync have a receiver to reach.
            EmptyQueueReceiver = NotifierHelper.Sub(NotifierHelper.POST_EMPTY_QUEUE, intent =>
            {
                // This receiver unsubscribes itself first, so a repeated empty-queue broadcast
                // does not start HomeActivity a second time.
                Unregister();
                RunOnUiThread(() =>
                {
                    Intent goHomeIntent = new Intent(this.BaseContext, typeof(HomeActivity));
                    // NewTask with ClearTask starts HomeActivity in a cleared task, so this screen
                    // is not left on the back stack.
                    goHomeIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                    StartActivity(goHomeIntent);
                });
            });

            NoDBExceptionReceiver = NotifierHelper.Sub(NotifierHelper.POST_NO_DB_EXCEPTION, intent =>
              {
                  RunOnUiThread(() =>
                  {
                      ShowCheckNetwork();
                  });
              });

            // Unlike the empty-queue receiver, this one stays subscribed until OnDestroy.
            SkippedReceiver = NotifierHelper.Sub(NotifierHelper.POST_SKIPPED, intent =>
              {
                  RunOnUiThread(() =>
                  {
                      Intent i = new Intent(this.BaseContext, typeof(HomeActivity));
                      i.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                      StartActivity(i);
                  });
              });

            SetContentView(Resource.Layout.synchronization_processing);

            // The handler is attached before the command executes, so property changes raised by
            // the sync are seen.
            ViewModel = new SynchronizationViewModel();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ViewModel.SynchronizeCommand.Execute(null);
            TranslationService = ServiceLocator.Instance.Get<TranslationService>();

            var skipButton = FindViewById<Button>(Resource.Id.skipBtn);
            skipButton.Text = TranslationService.t("SYNC_SKIP");
            skipButton.Click += SkipButton_Click;
        }

        private void SetLoadingText(string msg)
        {
            var txtLoading = FindViewById<TextView>(Resource.Id.txtLoading);

            // A null message leaves the text that is already shown.
            if (txtLoading != null && msg != null)
            {
                txtLoading.Text = msg;
            }
        }

        void SkipButton_Click(object sender, EventArgs e)
        {
            // This only sets a flag on the view model. Navigation after a skip happens in the
            // POST_SKIPPED receiver, not here.
            ViewModel.Skipped = true;
        }

        private void ShowCheckNetwork()
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle("");
            builder.SetMessage("Check your network");
            builder.SetPositiveButton("Retry", (sender, args) =>
            {
                ViewModel.SynchronizeCommand.Execute(null);
            });
            // The dialog cannot be cancelled, so Retry is its only exit. Each no-database
            // notification builds and shows another dialog.
            builder.SetCancelable(false);
            builder.Show();
        }

        private void Unregister()
        {
            NotifierHelper.Unregister(EmptyQueueReceiver);
        }

        /// <summary>
        /// Property changes may be raised away from the UI thread, so each view update is posted
        /// through RunOnUiThread.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.LoadingMessage):
                    RunOnUiThread(() =>
                    {
                        SetLoadingText(ViewModel.LoadingMessage);
                    });
                    break;

                case nameof(ViewModel.ShowSkip):
                    RunOnUiThread(() =>
                    {
                        var skipButton = FindViewById<Button>(Resource.Id.skipBtn);
                        // Invisible hides the button but keeps its space in the layout.
                        skipButton.Visibility = ViewModel.ShowSkip ? ViewStates.Visible : ViewStates.Invisible;
                    });
                    break;

                case nameof(ViewModel.IsBusy):
                    RunOnUiThread(() =>
                    {
                        bool test = ViewModel.IsBusy;
                    });
                    break;
            }
        }

        /// <summary>
        /// All three receivers and the view model's handler are released here; the empty-queue
        /// receiver may already have been released on arrival.
        /// </summary>
        protected override void OnDestroy()
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            NotifierHelper.Unregister(NoDBExceptionReceiver);
            ViewModel = null;
            NotifierHelper.Unregister(SkippedReceiver);
            ViewModel = null;
            NotifierHelper.Unregister(EmptyQueueReceiver);
            ViewModel = null;
            // The logo's bitmap reference is cleared before the base teardown.
            ImageView logoView = (ImageView)this.FindViewById(Resource.Id.imagemLogoSynchronizationProcessing);
            if (logoView != null)
            {
                logoView.SetImageBitmap(null);
                logoView = null;
            }

            base.OnDestroy();
        }
    }
}
