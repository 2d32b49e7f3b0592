// Stand-in for AutoUpdater.NET (not served): reads the app-cast XML (<item><version/><url/></item>)
// at the given address, compares its version with the program's and, when it is newer, offers the
// download in a message box and opens its url.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public static class AutoUpdater
    {
        // Kept for the caller; the message box below is in English only.
        public static CultureInfo CurrentCulture { get; set; }

        // "No" in the message box means remind later: the next start asks again. There is no skip choice.
        public static bool ShowRemindLaterButton { get; set; }

        public static bool ShowSkipButton { get; set; }

        /// <summary>
        /// Runs in the background; an unreachable or unreadable app-cast is ignored, as the check is
        /// repeated at every start.
        /// </summary>
        public static void Start(string appCast, Assembly myAssembly = null)
        {
            Version installed = (myAssembly ?? Assembly.GetEntryAssembly()).GetName().Version;
            Task.Run(() =>
            {
                try
                {
                    XElement item = XDocument.Load(appCast).Root;
                    Version available = new Version(item.Element("version").Value.Trim());
                    string url = item.Element("url").Value.Trim();
                    if (available <= installed)
                        return;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (MessageBox.Show($"Version {available} is available (installed: {installed}). Download it now?", "Update", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                        {
                            Process.Start(new ProcessStartInfo(url));
                        }
                    }));
                }
                catch (Exception)
                {
                }
            });
        }
    }
}
