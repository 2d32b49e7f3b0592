/*
 * Wraps a native DCBP calculation in dcbp.dll, which is loaded from the relative path
 * Dependencies\dcbp.dll on each call. getDCBP loads the library and looks up its getDCBP export.
 * It calls the export through a cdecl delegate, passing the deflation and oscillation curves with
 * the pressures and heart rate, and then frees the library. Results come back through the ref DCBP
 * and SPAMP arguments. The -100 and -200 codes assigned here are the sentinels that
 * ALAMFormatConverter checks.
 */
using System;
using System.Runtime.InteropServices;

namespace AbpiMdApp.DCBP
{
    public static class DCBP
    {
        /// <summary>
        /// The delegate must match the native export's signature and cdecl convention exactly. The
        /// two curves are passed as raw pointers, which the caller must keep valid for the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void getDCBPDelegate(IntPtr curve_during_deflation, IntPtr curve_oscilation, int length_curves, uint DBP, uint SBP, uint MAP, uint HR, ref int DCBP, ref int SPAMP);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr LoadLibrary(string libname);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32.dll")]
        static extern IntPtr GetModuleHandle(string lpModuleName);

        /// <summary>
        /// Every failure, including the exception thrown here, ends in IntPtr.Zero, so callers test
        /// the handle rather than catching.
        /// </summary>
        public static IntPtr LoadDCBP()
        {
            try
            {
                IntPtr addr = LoadLibrary(@"Dependencies\dcbp.dll");
                if (IntPtr.Zero == addr)
                {
                    int lastError = Marshal.GetLastWin32Error();
                    throw new Exception(string.Format("Failed to load library (ErrorCode: {0})", lastError));
                }
                return addr;
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }

        }

        public static void FreeDCBP(IntPtr Handle)
        {
            if (IntPtr.Zero != Handle)
            {
                FreeLibrary(Handle);
            }
        }

        public static void getDCBP(IntPtr curve_during_deflation, IntPtr curve_oscilation, int length_curves, UInt32 DBP, UInt32 SBP, UInt32 MAP, UInt32 HR, ref Int32 DCBP, ref Int32 SPAMP)
        {
            IntPtr DCBPLibPtr = IntPtr.Zero;

            try
            {
                DCBPLibPtr = LoadDCBP();
            }
            catch (Exception)
            {
                DCBP = -200;
                SPAMP = -200;

                DCBPLibPtr = IntPtr.Zero;
            }

            if (DCBPLibPtr != IntPtr.Zero)
            {
                try
                {
                    // A missing export gives a zero address, which GetDelegateForFunctionPointer
                    // rejects. That exception, like one from the call itself, sets both outputs to
                    // -100.
                    IntPtr getDCBPAddress = GetProcAddress(DCBPLibPtr, "getDCBP");

                    getDCBPDelegate getDCBP = Marshal.GetDelegateForFunctionPointer(getDCBPAddress, typeof(getDCBPDelegate)) as getDCBPDelegate;

                    getDCBP(curve_during_deflation, curve_oscilation, length_curves, DBP, SBP, MAP, HR, ref DCBP, ref SPAMP);
                }
                catch (Exception)
                {
                    DCBP = -100;
                    SPAMP = -100;
                }
            }

            try
            {
                // This runs after both paths. FreeDCBP ignores a zero handle, so a failed load
                // needs no special case.
                FreeDCBP(DCBPLibPtr);
            }
            catch (Exception)
            {
            }
        }

    }
}
