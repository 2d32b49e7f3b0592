using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Launcher
{
    class Program
    {
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        static void Main(string[] args)
        {
            // Hide the console window (only works if you set output type to console in build properties)
            var consoleHandle = GetConsoleWindow();
            // Without a console, GetConsoleWindow returns a zero handle and this call has no
            // effect.
            ShowWindow(consoleHandle, SW_HIDE);

            // Get the path where this launcher is running
            var currentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // If the app is there...
            if (File.Exists(Path.Combine(currentPath, "..", "PelraDex.exe")))
            {
                // Try to run it in the right directory, fail gracefully
                try
                {
                    // The working directory is the parent folder, so the application resolves its
                    // relative files there. The launcher does not wait and exits right after.
                    Process.Start(new ProcessStartInfo()
                    {
                        UseShellExecute = true,
                        FileName = Path.Combine(currentPath, "..", "PelraDex.exe"),
                        WorkingDirectory = Path.Combine(currentPath, "..")
                    });
                }
                catch
                {
                    // Any start failure ends in this message rather than a crash.
                    MessageBox.Show("Error starting the application. If the problem persists, please try a reinstall.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            
            // Otherwise...
            else
            {
                // Try to run the installer. Again, fail gracefully.
                try
                {
                    // No working directory is set, so the installer inherits the launcher's
                    // current directory. The switches are passed to it unchanged.
                    Process.Start(new ProcessStartInfo()
                    {
                        UseShellExecute = true,
                        FileName = Path.Combine(currentPath, @"GarridorResultsUpdate.exe"),
                        Arguments = "/SP- /silent /noicons"
                    });
                }
                catch
                {
                    MessageBox.Show("Error setting up the application. If the problem persists, please try a reinstall.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }           
            }
        }
    }
}
