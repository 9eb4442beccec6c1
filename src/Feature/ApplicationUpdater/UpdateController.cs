/*
 * Checks a remote update service for a newer build of this client, then downloads and installs it.
 * CheckForUpdate compares the server's version with the installed package version and wraps a
 * newer one in an UpdateModel. Update downloads every listed file before installing anything. Each
 * file is fetched in fixed-size base64 chunks into the public Downloads folder, and its MD5 is
 * recorded. Finally, any downloaded APK is handed to ShellHelper. The service name sent with every
 * request depends on the configured RS30 barcode reader version.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Logistik.Common.Helpers;
using Logistik.Controllers;
using Logistik.Feature.ApplicationUpdater.Models;
using MainService;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Environment = Android.OS.Environment;

namespace Logistik.Feature.ApplicationUpdater
{
    [Activity(Label = "UpdateController")]
    public class UpdateController : Activity
    {
        /// <summary>
        /// Bytes per chunk (64 KiB). Both the download loop and GetChunks divide the file size by
        /// this value.
        /// </summary>
        private const int CHUNKSIZE = 65536;

        /// <summary>
        /// Compares only Major, Minor and Build, so a newer Revision or an equal version is not an
        /// update. Anything after the first '-' in VersionName is dropped, so "2.3.1-beta" parses
        /// as 2.3.1, and a server version of 2.4.0 then returns true at the Minor check.
        /// </summary>
        private static bool ContainsUpdate(GetUpdateInformationResponse update)
        {
            if (update is null)
                throw new ArgumentNullException(nameof(update));

            var pi = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0);
            var version = pi.VersionName.Split('-');

            var current = new Version(version[0]);

            var newversion = update.Version;

            if (newversion.Major > current.Major) return true;
            if (newversion.Major < current.Major) return false;

            if (newversion.Minor > current.Minor) return true;
            if (newversion.Minor < current.Minor) return false;

            if (newversion.Build > current.Build) return true;
            if (newversion.Build < current.Build) return false;

            return false;
        }

        /// <summary>
        /// Returns null both when there is no newer version and when any step fails; a failure is
        /// only logged, so callers cannot tell the two cases apart.
        /// </summary>
        public static async Task<UpdateModel> CheckForUpdate()
        {
            try
            {
                var updateService = ServiceLocator.GetService<UpdateService>();
                var updateSoftwareName = GetSoftwareName();
                var update = await updateService.GetUpdateInfo(updateSoftwareName);

                if (ContainsUpdate(update))
                {
                    return new UpdateModel(update);
                }
            }
            catch (Exception e)
            {
                Log.Error("Checking for update error", e.Message);
            }

            return null;
        }

        /// <summary>
        /// Download exceptions propagate before installation starts, so true is returned only after
        /// every file downloaded and the install step ran.
        /// </summary>
        public static async Task<bool> Update(UpdateModel data, Context c)
        {
            await GetUpdate(data);
            InstallUpdate(data, c);
            return true;
        }

        private static async Task GetUpdate(UpdateModel data)
        {
            try
            {
                if (data is null)
                    throw new ArgumentNullException(nameof(data), "No update model");
                if (data.UpdateInfo is null)
                    throw new ArgumentNullException(nameof(data), "Improper update data, updateinfo is null");

                if (data.UpdateInfo.Files.Count == 0)
                {
                    Log.Info("Update status", "Uppdatering fanns, men innehöll inga filer");
                    return;
                }

                // Files are handled in order. A name is added to data.Files only after its
                // download completes, so InstallUpdate sees only finished files.
                foreach (var f in data.UpdateInfo.Files)
                {
                    var localfilename = f.Filename;

                    if (File.Exists(localfilename))
                        File.Delete(localfilename);

                    await DownloadFile(f, localfilename);
                    Thread.Sleep(500);
                    data.Files.Add(localfilename);
                }
            }
            catch (Exception e)
            {
                Log.Error("GetUpdate", e.Message);
                throw;
            }
        }

        private static async Task DownloadFile(UpdateFile f, string localfilename)
        {
            var dirPath = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads).AbsolutePath;

            var fullPath = Path.Combine(dirPath, localfilename);
            if (File.Exists(fullPath))
                File.Delete(fullPath);

            var fstr = new FileStream(fullPath, FileMode.CreateNew);

            try
            {
                var chunks = GetChunks(f);
                var software = GetSoftwareName();
                var updateService = ServiceLocator.GetService<UpdateService>();

                try
                {
                    // Requests chunks 0, 1, 2... while the chunk's start offset is below Size. For
                    // Size 150000 this fetches chunks 0, 1 and 2, since 196608 is not below
                    // 150000.
                    for (var chunkno = 0; chunkno*CHUNKSIZE < f.Size; chunkno++)
                    {
                        try
                        {
                            var fil = await updateService.GetUpdateFile(software, f.Filename, chunkno);
                            var bintext = System.Convert.FromBase64String(fil.BS64Data);
                            fstr.Write(bintext, 0, bintext.Length);
                        }
                        catch (Exception e)
                        {
                            Log.Error("GetUpdateFile::Chunk", e.Message);
                            // A failed chunk aborts the whole download. The outer finally blocks
                            // still close the partly written file.
                            throw new Exception("Misslyckades att hämta del av fil:" + e.Message);
                        }
                    }
                }
                finally
                {
                    Log.Info("DownloadingFiles", "Download finished");
                }
            }
            finally
            {
                fstr.Flush();
                await fstr.DisposeAsync();
            }

            // The hash is taken from the file as written to disk. It is stored as lowercase hex
            // without dashes.
            using (var md5 = MD5.Create())
            {
                await using var stream = File.OpenRead(fullPath);
                ApplicationController.LastMd5 = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "")
                    .ToLowerInvariant();
            }
        }

        /// <summary>
        /// Picks the software name the update service uses for both the version lookup and the
        /// chunk requests. Any reader version other than OldRS30 falls back to "androidclient".
        /// </summary>
        private static string GetSoftwareName()
        {
            var sname = "androidclient";
            var version = Globals.Instance.RS30BarcodeReaderVersion;
            switch (version)
            {
                case Defs.RS30BarcodeReader.OldRS30: sname = "legacy1"; break;
                case Defs.RS30BarcodeReader.NewRS30: sname = "androidclient"; break;
                default: sname = "androidclient"; break;

            }

            return sname;
        }

        /// <summary>
        /// Ceiling division of Size by CHUNKSIZE: 150000 gives 2 full chunks plus 1 for the
        /// remainder, so 3. This matches the number of download loop iterations.
        /// </summary>
        private static int GetChunks(UpdateFile f)
        {
            var chunkno = (int) (f.Size/CHUNKSIZE);
            if (f.Size%CHUNKSIZE > 0) chunkno++;
            return chunkno;
        }

        private static void InstallUpdate(UpdateModel data, Context c)
        {
            var dirPath = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads).AbsolutePath;

            Log.Info("Update", "Updating application");

            // Only files present in the Downloads folder with a name ending in "APK"
            // (case-insensitive) are run. Other downloaded files are left in place.
            foreach (var file in data.Files)
                if (File.Exists(Path.Combine(dirPath, file)))
                {
                    if (file.ToUpper().EndsWith("APK"))
                    {
                        Thread.Sleep(2000);
                        var sh = new ShellHelper();
                        sh.ExecuteDownloadedFile(file, c);
                    }
                }
        }
    }
}
