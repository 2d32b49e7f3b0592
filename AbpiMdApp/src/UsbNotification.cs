using System;
using System.Runtime.InteropServices;

namespace AbpiMdApp
{
    /// <summary>
    /// Registers a window for Windows' device-change messages about USB devices.
    /// </summary>
    public static class UsbNotification
    {
        public const int WmDevicechange = 0x0219;
        public const int DbtDevicearrival = 0x8000;
        public const int DbtDeviceremovecomplete = 0x8004;
        private const int DbtDevtypDeviceinterface = 5;
        private const int DeviceNotifyWindowHandle = 0;
        private static readonly Guid GuidDevinterfaceUsbDevice = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        [StructLayout(LayoutKind.Sequential)]
        private struct DevBroadcastDeviceinterface
        {
            public int Size;
            public int DeviceType;
            public int Reserved;
            public Guid ClassGuid;
            public short Name;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);

        /// <summary>
        /// The window then receives WmDevicechange with DbtDevicearrival or DbtDeviceremovecomplete
        /// whenever a USB device is plugged in or removed.
        /// </summary>
        public static void RegisterUsbDeviceNotification(IntPtr windowHandle)
        {
            DevBroadcastDeviceinterface filter = new DevBroadcastDeviceinterface
            {
                DeviceType = DbtDevtypDeviceinterface,
                ClassGuid = GuidDevinterfaceUsbDevice
            };
            filter.Size = Marshal.SizeOf(filter);
            IntPtr buffer = Marshal.AllocHGlobal(filter.Size);
            Marshal.StructureToPtr(filter, buffer, false);
            RegisterDeviceNotification(windowHandle, buffer, DeviceNotifyWindowHandle);
            // Windows keeps its own copy of the filter.
            Marshal.FreeHGlobal(buffer);
        }
    }
}
