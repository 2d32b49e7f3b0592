using log4net;
using System.Windows;

[assembly: log4net.Config.XmlConfigurator(Watch = false)]

namespace AbpiMdApp
{
    /// <summary>
    /// The program's start: App.xaml opens MainWindow; log4net reads its set-up from the program's app.config.
    /// </summary>
    public partial class App : Application
    {
        public static ILog Log { get; set; } = LogManager.GetLogger(typeof(App));
    }
}
