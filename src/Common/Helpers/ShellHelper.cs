/*
 * Opens a downloaded file from the public Downloads folder with whatever app handles it. It also
 * contains a PackageInstaller routine that streams an APK file into an install session and commits
 * it. Finally, it builds folder paths under a fixed subfolder name and creates the folder when
 * needed.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using AndroidX.Core.Content;
using Java.IO;

namespace Logistik.Common.Helpers
{
    public class ShellHelper
    {
        #region ONLINE

        /// <summary>
        /// Metoden öppnar upp en fil med det program som finns att tillgå för det, den som aktiveras är filtypsbunden!!
        /// </summary>
        public void ExecuteDownloadedFile(string docname, Context c)
        {
            int sdkVersion = (int)Build.VERSION.SdkInt;

            // The caller gives only the file name; the folder is always the public Downloads
            // directory.
            string docpath = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, docname);

            // Below API level 24 a plain file URI with the APK MIME type is used; newer levels use
            // a content URI from FileProvider instead.
            if (sdkVersion < 24)
            {
                Intent intent = new Intent(Intent.ActionView);
                intent.SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(docpath)), "application/vnd.android.package-archive");
                intent.SetFlags(ActivityFlags.NewTask);
                c.StartActivity(intent);
            }
            else
            {
                Java.IO.File file = new Java.IO.File(docpath);
                // The authority is the package name plus ".provider", which must match a provider
                // declared by the app or the call throws.
                Android.Net.Uri downloadedUri1 = FileProvider.GetUriForFile(c, c.ApplicationContext.PackageName + ".provider", file);
                Intent install2 = new Intent(Intent.ActionView);
                // Grants the receiving app read access to the content URI; this branch sets no
                // MIME type.
                install2.AddFlags(ActivityFlags.GrantReadUriPermission);
                install2.PutExtra(Intent.ExtraNotUnknownSource, true);
                install2.AddFlags(ActivityFlags.ClearTop);
                install2.SetData(downloadedUri1);
                c.StartActivity(install2);
            }
        }

        /// <summary>
        /// Jag behöver Context för att det är Applcation context som behöver hämtas, denna kan vara i majoriteten av de klasser som finns i både APP o Shared så Context passar lite bättre.
        /// I context finns det tillgång till klassens information rent generellt.
        /// https://android.jlelse.eu/how-to-handle-session-customer-installs-and-request-permission-from-user-in-260-lines-of-code-ad6fcd0ca83d
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="context"></param>
        private void InstallAPKAndroidX(string filePath, Context context)
        {
            PackageInstaller packageInstaller = context.PackageManager.PackageInstaller;
            PackageInstaller.SessionParams sessionParams = new PackageInstaller.SessionParams(PackageInstallMode.FullInstall);

            // The session is created and opened, filled from the file, then committed; the result
            // is sent to an activity of the calling context's class with the action constant
            // below.
            int sessionId = packageInstaller.CreateSession(sessionParams);
            PackageInstaller.Session session = packageInstaller.OpenSession(sessionId);
            addApkToInstallSession(filePath, session);
            Intent intent = new Intent(context, context.Class);
            intent.SetAction(PACKAGE_INSTALLED_ACTION);
            PendingIntent sender = PendingIntent.GetActivity(context, 0, intent, 0);
            IntentSender intentSender = sender.IntentSender;
            session.Commit(intentSender);
        }

        /// <summary>
        /// https://android.jlelse.eu/how-to-handle-session-customer-installs-and-request-permission-from-user-in-260-lines-of-code-ad6fcd0ca83d
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="session"></param>
        private static void addApkToInstallSession(string filePath, PackageInstaller.Session session)
        {
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // Writes the whole file into a session entry named "package"; -1 tells the
                // installer that the length is unknown.
                using (System.IO.Stream packageInSession = session.OpenWrite("package", 0, -1))
                {
                    fs.CopyTo(packageInSession);
                    packageInSession.Close();
                }
                fs.Close();
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        #endregion

        #region PRIVATE

        //https://android.jlelse.eu/how-to-handle-session-customer-installs-and-request-permission-from-user-in-260-lines-of-code-ad6fcd0ca83d
        private const string PACKAGE_INSTALLED_ACTION = "com.example.android.apis.content.SESSION_API_PACKAGE_INSTALLED";

        #endregion

        #region Sökväg till se.belnolio.logistik-image

        public static string GetExternalStorageImagePath(string imageName, Context c)
        {
            // Unlike GetExternalStoragePath, this uses the app's own external files directory
            // rather than the shared storage root.
            var directory = c.GetExternalFilesDir(null).AbsolutePath;
            var path = System.IO.Path.Combine(directory, "se.belnolio.logistik");

            // File.Exists is false for a directory, so CreateDirectory runs on every call; it does
            // nothing when the folder already exists.
            if (!System.IO.File.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            return System.IO.Path.Combine(path, imageName);
        }
        #endregion

        #region Sökväg till se.belnolio.logistik

        public static string GetExternalStoragePath()
        {
            // Uses the root of shared external storage, not the app-specific directory used above.
            var externalPath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            var path = System.IO.Path.Combine(externalPath, "se.belnolio.logistik");

            if (!System.IO.File.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            return path;
        }
        #endregion
    }
}
