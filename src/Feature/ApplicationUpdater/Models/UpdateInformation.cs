/*
 * Normalises the two server update descriptions into one shape. It keeps the application name, a
 * list of UpdateFile entries and a Version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MainService;

namespace Logistik.Feature.ApplicationUpdater.Models
{
    public class UpdateInformation
    {
        public UpdateInformation(GetUpdateInformationResponse update)
        {
            // The revision is always 0 for this response type, so only major, minor and build
            // carry information.
            Application = update.Application;
            Files = update.Files.Select(q => new UpdateFile
            {
                Description = q.Description,
                Filename = q.Filename,
                Size = q.Size
            }).ToList();
            Version = new Version(update.Version.Major, update.Version.Minor, update.Version.Build, 0);
        }

        public UpdateInformation(TUpdateInformation update)
        {
            Application = update.application;
            Files = update.files.Select(q => new UpdateFile
            {
                Description = q.description,
                Filename = q.filename,
                Size = q.size
            }).ToList();
            // This source keeps its own revision number, unlike the other constructor.
            Version = new Version(update.version.major, update.version.minor, update.version.build, update.version.revision);
        }

        public string Application { get; }
        public Version Version { get; }
        /// <summary>
        /// Files is internal. Outside this assembly, only UpdateModel.Files lists the downloaded
        /// names.
        /// </summary>
        internal List<UpdateFile> Files { get; }
    }
}
