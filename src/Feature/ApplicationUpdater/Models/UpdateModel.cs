/*
 * Pairs the update description from the server with the list of local file names that have
 * finished downloading. That list starts empty and is filled by UpdateController.GetUpdate, then
 * read by InstallUpdate.
 */
using MainService;
using System.Collections.Generic;

namespace Logistik.Feature.ApplicationUpdater.Models
{
    public class UpdateModel
    {
        public UpdateModel(TUpdateInformation update)
        {

            UpdateInfo = new UpdateInformation(update);
            Files = new List<string>();
        }

        public UpdateModel(GetUpdateInformationResponse update)
        {

            UpdateInfo = new UpdateInformation(update);
            Files = new List<string>();
        }

        public UpdateInformation UpdateInfo { get; }
        public List<string> Files { get; }
    }
}
