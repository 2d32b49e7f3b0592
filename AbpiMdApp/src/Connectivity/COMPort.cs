/*
 * Lists the machine's serial ports through a native library and copies each entry into a managed
 * COMPort record. The native call fills a COMPortData_t with a device count and a pointer to a
 * block of DeviceData_t structs. The block is walked by byte offset, and freeComPorts is then
 * called on the same struct.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace AbpiMdApp.Connectivity
{
    public class COMPort
    {
        public string portName;
        public string portFriendly;
        public string instanceID;
        public string busReportedDeviceDesc;
        public string deviceDescription;
        public bool isABPI;
    }
    public class ComList
    {
        [DllImport(@"dependencies\ComList.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int getComPorts(ref COMPortData_t data);
        [DllImport(@"dependencies\ComList.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int freeComPorts(ref COMPortData_t data);

        private COMPortData_t deviceData;
        /// <summary>
        /// Returns null when the native call returns nonzero; otherwise it returns one COMPort per
        /// reported device, possibly an empty array.
        /// </summary>
        public COMPort[] getComPorts()
        {
            COMPort[] port = null; 
            deviceData = new COMPortData_t();
            if (getComPorts(ref deviceData) == 0)
            {
                port = new COMPort[deviceData.DeviceNum];
                // Entry i starts i * size bytes past Devices; with a 40-byte struct, entry 2 would
                // be read at offset 80.
                int size = Marshal.SizeOf(typeof(DeviceData_t));
                for (int i=0; i < deviceData.DeviceNum; i++)
                {
                    DeviceData_t dev;
                    dev = (DeviceData_t)Marshal.PtrToStructure(
                        new IntPtr(deviceData.Devices.ToInt64() + (i * size)),
                        typeof(DeviceData_t));
                    port[i] = new COMPort();
                    // PtrToStringAnsi copies each native string into a managed string, so the
                    // values are already copied when freeComPorts runs below.
                    port[i].portName = Marshal.PtrToStringAnsi(dev.COMPort);
                    port[i].instanceID = Marshal.PtrToStringAnsi(dev.instanceID);
                    port[i].portFriendly = Marshal.PtrToStringAnsi(dev.friendlyName);
                    port[i].busReportedDeviceDesc = Marshal.PtrToStringAnsi(dev.busReportedDeviceDesc);
                    port[i].deviceDescription = Marshal.PtrToStringAnsi(dev.deviceDescription);
                    if (dev.isABPI != 0)
                        port[i].isABPI = true;
                    else
                        port[i].isABPI = false;
                }
            }
            // Runs whether or not getComPorts succeeded, using the same struct it filled.
            freeComPorts(ref deviceData);
            return port;
        }
    }
}
