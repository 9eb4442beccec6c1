/*
 * Builds paths inside a fixed folder at the root of shared external storage, creating the folder
 * first when needed.
 */
using System.IO;
using Android.OS;
using Environment = Android.OS.Environment;

namespace Logistik.Common.Helpers
{
    public class SystemDirectoryHelper
    {
        /// <summary>
        /// Uses the same path logic as GetExternalStoragePath, with the image name appended to the
        /// folder.
        /// </summary>
        public static string GetExternalStorageImagePath(string imageName)
        {
            var externalPath = Environment.ExternalStorageDirectory.AbsolutePath;
            var path = System.IO.Path.Combine(externalPath, "se.belnolio.logistik");

            // File.Exists never reports a directory, so CreateDirectory runs on every call and
            // does nothing once the folder exists.
            if (!File.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            return System.IO.Path.Combine(path, imageName);
        }

        public static string GetExternalStoragePath()
        {
            var externalPath = Environment.ExternalStorageDirectory.AbsolutePath;
            var path = System.IO.Path.Combine(externalPath, "se.belnolio.logistik");

            if (!File.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            return path;
        }
    }
}
