namespace avrdudess
{
    /// <summary>
    /// config_v2.json on the update server.
    /// </summary>
    public class RemoteConfig
    {
        public GrblUploader grbl_uploader;

        public class GrblUploader
        {
            public int latestVersionCode;
            public bool enable;
            public string link;
        }
    }
}
