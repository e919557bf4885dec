/*
 * Holds app-wide navigation state as static properties: the bottom menu choice, the selected
 * category id and name for each of four screen levels, the selected measure, and the Male, Female
 * and Child flags. They act as a store that any screen can read or write. The values last only as
 * long as the process.
 */
using Android.App;

namespace RadiologyMeasurements.Droid.Helpers
{
    public class MyDroidApplication
    {
        public static string bottomMenuSelected { get; set; }
        public static long firstActivityCategorySelectedId { get; set; }
        public static string firstActivityCategorySelectedName { get; set; }
        public static string secondActivityCategorySelectedName { get; set; }
        public static long secondActivityCategorySelectedId { get; set; }
        public static string thirdActivityCategorySelectedName { get; set; }
        public static long thirdActivityCategorySelectedId { get; set; }
        public static string fourActivityCategorySelectedName { get; set; }
        public static long fourActivityCategorySelectedId { get; set; }
        public static string measureSelectedName { get; set; }
        public static long measureSelectedId { get; set; }
        public static bool Male { get; set; }
        public static bool Female { get; set; }
        public static bool Child { get; set; }        
    }
}
