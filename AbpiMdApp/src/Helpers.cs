using System;
using System.Net;
using System.Reflection;

namespace AbpiMdApp
{
    public static class Helpers
    {
        /// <summary>
        /// Returns the external IP address of this client 
        /// </summary>
        /// <returns>External IP address</returns>
        public static string GetWebIPAddress()
        {
            // Any failure, such as no network, a timeout or a refused request, returns "Unknown"
            // instead of throwing. A successful reply is returned exactly as received, without
            // trimming.
            try
            {
                WebClient client = new WebClient();

                return client.DownloadString(Properties.Settings.Default.ip_address_server);
            }
            catch { return "Unknown"; }
        }

        /// <summary>
        /// App version 
        /// </summary>
        /// <returns>Current version as formatted string</returns>
        public static string GetCurrentVersionString()
        {
            Version myVersion = Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("{0}.{1}.{2}", myVersion.Major, myVersion.Minor, myVersion.Build);
        }
    }
}
