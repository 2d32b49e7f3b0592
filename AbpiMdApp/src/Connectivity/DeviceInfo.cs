/*
 * Defines two value types whose fields are native pointers (IntPtr), a char flag and an Int32
 * count. C# structs default to sequential layout, so field order defines their memory layout.
 */
using System;
using System.Security.Policy;
namespace AbpiMdApp.Connectivity {
    public struct DeviceData_t {
        public IntPtr friendlyName;
        public IntPtr deviceDescription;
        public IntPtr busReportedDeviceDesc;
        public IntPtr instanceID;
        public IntPtr COMPort;
        public char isABPI;
    }


    public struct COMPortData_t { 
        public IntPtr Devices;
        public Int32 DeviceNum;
    }
}
