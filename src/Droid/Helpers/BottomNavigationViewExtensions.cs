/*
 * Switches a bottom navigation bar's shifting behaviour by writing a private field of its menu
 * view through Java reflection. It then sets automatic label visibility on each item, reapplies
 * each item's checked state and refreshes the menu. Any exception, such as a missing field, is
 * swallowed, so the bar is left partly or wholly unchanged.
 */
using System;
using Android.Runtime;
using Android.Views;
using Google.Android.Material.BottomNavigation;

namespace RadiologyMeasurements.Droid.Helpers
{
    public static class BottomNavigationViewExtensions
    {
        /// <summary>
        /// Sets the shifting mode of a BottomNavigationView.
        /// </summary>
        /// <param name="bottomNavigationView">The native Android BottomNavigationView from Xamarin Forms</param>
        /// <param name="enableShiftMode">Indicates if the shift mode should be enabled or disabled.</param>
        public static void SetShiftMode(this BottomNavigationView bottomNavigationView, bool enableShiftMode, bool enableItemShiftMode)
        {
            try
            {
                var menuView = bottomNavigationView.GetChildAt(0) as BottomNavigationMenuView;

                // The menu view is expected as the bar's first child; any other layout ends the
                // call without changes.
                if (menuView == null)
                {
                    return;
                }

                var shiftMode = menuView.Class.GetDeclaredField("mShiftingMode");
                shiftMode.Accessible = true;
                shiftMode.SetBoolean(menuView, enableShiftMode);
                shiftMode.Accessible = false;
                shiftMode.Dispose();

                for (int i = 0; i < menuView.ChildCount; i++)
                {
                    var itemView = menuView.GetChildAt(i) as BottomNavigationItemView;

                    if (itemView != null)
                    {
                        itemView.SetLabelVisibilityMode(LabelVisibilityMode.LabelVisibilityAuto);
                        // Reapplying the checked state makes each item redraw its selection under
                        // the new mode.
                        itemView.SetChecked(itemView.ItemData.IsChecked);
                    }
                }

                menuView.UpdateMenuView();
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
