using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace PelraDex.Tests
{
    /// <summary>
    /// Runs the built Launcher.exe under Mono in a temporary install folder (Launcher in a subfolder, as installed).
    /// The programs it may start are small managed programs that write where, and with what, they were started.
    /// </summary>
    public class LauncherTests
    {
        /// <summary>
        /// Walks up from the test output folder to the folder holding PelraDex.sln; with no such
        /// folder, dir becomes null and the loop throws.
        /// </summary>
        static string RepoRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "PelraDex.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        static string Run(string program, params string[] arguments)
        {
            var info = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var argument in arguments)
                info.ArgumentList.Add(argument);
            using var process = Process.Start(info);
            // Output and error are joined so a non-zero exit shows both in the failure message.
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, output);
            return output;
        }

        static string LaunchIn(bool programInstalled)
        {
            string root = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));
            string launcherDir = Path.Combine(root, "launcher");
            Directory.CreateDirectory(launcherDir);
            // Takes the first Launcher.exe found under any build configuration and copies its
            // whole folder, so its dependencies come along.
            string built = Path.GetDirectoryName(Directory.GetFiles(Path.Combine(RepoRoot(), "Launcher", "bin"), "Launcher.exe", SearchOption.AllDirectories)[0]);
            foreach (var file in Directory.GetFiles(built))
                File.Copy(file, Path.Combine(launcherDir, Path.GetFileName(file)));

            string source = Path.Combine(root, "marker.cs");
            // The started program records its own path, working directory and space-joined
            // arguments, separated by '|', in started.txt.
            File.WriteAllText(source, "class P { static void Main(string[] a) { System.IO.File.WriteAllText(System.IO.Path.Combine(System.Environment.GetEnvironmentVariable(\"LAUNCHER_TEST_MARK\"), \"started.txt\"), System.Reflection.Assembly.GetExecutingAssembly().Location + \"|\" + System.Environment.CurrentDirectory + \"|\" + string.Join(\" \", a)); } }");
            // Installed: the program sits in the parent of the launcher folder. Otherwise only the
            // installer exists, beside Launcher.exe.
            Run("mcs", "-out:" + (programInstalled ? Path.Combine(root, "PelraDex.exe") : Path.Combine(launcherDir, "GarridorResultsUpdate.exe")), source);

            var info = new ProcessStartInfo("mono", Path.Combine(launcherDir, "Launcher.exe")) { WorkingDirectory = root };
            info.Environment["LAUNCHER_TEST_MARK"] = root;
            using (var launcher = Process.Start(info))
                Assert.True(launcher.WaitForExit(60000));

            string marker = Path.Combine(root, "started.txt");
            // The launcher can exit before the program it started has written the file, so this
            // polls for a non-empty marker for up to 30 s (300 × 100 ms).
            for (int i = 0; i < 300 && !(File.Exists(marker) && new FileInfo(marker).Length > 0); i++)
                Thread.Sleep(100);
            string started = File.ReadAllText(marker);
            Directory.Delete(root, true);
            // Masks the random temp folder so the expected strings are fixed.
            return started.Replace(root, "<root>");
        }

        [Fact]
        public void StartsTheInstalledProgramInTheParentFolder()
        {
            Assert.Equal("<root>/PelraDex.exe|<root>|", LaunchIn(programInstalled: true));
        }

        [Fact]
        public void StartsTheInstallerWhenTheProgramIsMissing()
        {
            // The installer runs from the launcher folder but in the root folder, with the
            // silent-install arguments.
            Assert.Equal("<root>/launcher/GarridorResultsUpdate.exe|<root>|/SP- /silent /noicons", LaunchIn(programInstalled: false));
        }
    }
}
