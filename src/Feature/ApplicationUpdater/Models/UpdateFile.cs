/*
 * Describes one update file: its name, its byte size and a description.
 */
namespace Logistik.Feature.ApplicationUpdater.Models
{
    public class UpdateFile
    {
        public string Filename { get; set; }
        public long Size { get; set; }
        public string Description { get; set; }
    }
}
