using System.Net;

namespace Tool
{
    public static class WebHelper
    {
        /// <summary>
        /// Returns the text at url, or "" when it can't be had.
        /// </summary>
        public static string DownloadString(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    return client.DownloadString(url);
                }
            }
            catch
            {
                return "";
            }
        }
    }
}
