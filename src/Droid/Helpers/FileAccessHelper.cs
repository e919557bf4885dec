/*
 * Builds paths for downloaded images, under an "Images" folder inside the app's external Downloads
 * directory, and for temporary files in the app cache. The images folder is created on first use,
 * so callers can write into it directly; GetLocalFilePath repeats that logic for one filename.
 */
using System.IO;
using Android.App;
using Android.OS;
using Android.Provider;

namespace RadiologyMeasurements.Droid.Helpers
{
    public class FileAccessHelper
    {
        public static string GetImagesFolder()
        {
            var rootPath = Application.Context.GetExternalFilesDir(Environment.DirectoryDownloads);
            var dirPath = Path.Combine(rootPath.AbsolutePath, "Images");
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            return dirPath;
        }

        public static string GetImageFullPath(string filename)
        {
            string folder = GetImagesFolder();
            var path = Path.Combine(folder, filename);
            return path;
        }
        public static string GetLocalFilePath(string filename)
        {
            var rootPath = Application.Context.GetExternalFilesDir(Environment.DirectoryDownloads);
            var dirPath = Path.Combine(rootPath.AbsolutePath, "Images");
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            var path = Path.Combine(dirPath, filename);
            return path;
        }

        public static string GetTmpFilePath(string filename)
        {
            var context = Android.App.Application.Context;
            // The path points into the app cache directory, which Android may clear, so it suits
            // only short-lived files.
            var path = Path.Combine(context.CacheDir.AbsolutePath, filename);
            return path;
        }
    }
}
