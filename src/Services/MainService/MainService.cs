/*
 * Plain request and response classes for the update service, with public get/set properties and no
 * behaviour. A client can read the server version, then ask GetUpdateInformation for an
 * application's current version and its file list with sizes, then request each listed file by
 * application, Filename and a Sequence number. The file's content comes back as the string
 * BS64Data, and every response reports State and ErrorMessage.
 */
namespace MainService
{
    /// <summary>
    /// Request and response types of the MainService web service (JSON, names as on the wire).
    /// </summary>
    public class ServerVersion
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public int Revision { get; set; }
    }

    public class GetServerVersionResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        /// <summary>
        /// The fourth part is named Release here but Revision in ServerVersion, so copying between
        /// the two types needs an explicit assignment for that part.
        /// </summary>
        public int Release { get; set; }
    }

    public class GetUpdateInformationRequest
    {
        public string Application { get; set; }
    }

    public class GetUpdateInformationResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public string Application { get; set; }
        public ServerVersion Version { get; set; }
        public GetUpdateInformationResponseFile[] Files { get; set; }
    }

    public class GetUpdateInformationResponseFile
    {
        public string Filename { get; set; }
        public long Size { get; set; }
        public string Description { get; set; }
    }

    public class GetUpdateFileRequest
    {
        public string Application { get; set; }
        public string Filename { get; set; }
        public int Sequence { get; set; }
    }

    public class GetUpdateFileResponse
    {
        public int State { get; set; }
        public string ErrorMessage { get; set; }
        public string BS64Data { get; set; }
    }
}
