/*
 * Opens the named port through Win32 CreateFile with no access rights, logs the file type
 * GetFileType reports for the handle, and closes it; a failed open is logged with the last Win32
 * error.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Windows;

namespace AbpiMdApp.Connectivity
{
    public class ComPortTest
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        public static extern IntPtr CreateFile(
            string lpFileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            IntPtr SecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        [DllImport("kernel32.dll")]
        static extern FileType GetFileType(IntPtr hFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hObject);

        enum FileType : uint
        {
            UNKNOWN = 0x0000,
            DISK = 0x0001,
            CHAR = 0x0002,
            PIPE = 0x0003,
            REMOTE = 0x8000
        }

        public static void TestPort(string serialPort)
        {
            // Disposition 3 is OPEN_EXISTING and 0x80 is FILE_ATTRIBUTE_NORMAL, so no file is
            // created.
            var h = CreateFile(serialPort, 0, 0, IntPtr.Zero, 3, 0x00000080, IntPtr.Zero);
            if (h == (IntPtr)(-1))
            {
                // The parameterless Win32Exception picks up the last Win32 error, which
                // SetLastError = true preserves.
                App.Log.Warn("Could not open " + serialPort + ": " + new Win32Exception().Message);
                return;
            }
            var porttype = GetFileType(h);
            App.Log.Info("File " + serialPort + " reports its type as: " + porttype.ToString());
            CloseHandle(h);
        }
    }
}
