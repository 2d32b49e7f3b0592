using Rockey4;

namespace AbpiMdApp
{
    /// <summary>
    /// Licence check: a module is licensed when the Rockey4 USB dongle holds it as a valid module.
    /// </summary>
    public static class Locks
    {
        /// <summary>
        /// The value is the dongle module that licenses the feature.
        /// </summary>
        public enum LockType
        {
            DCBP_USB = 0,
            PWV_USB = 1
        }

        public static bool CheckCredentials(LockType lockType, object credentials)
        {
            ushort handle = 0, p1 = 0, p2 = 0, p3 = 0, p4 = 0;
            uint lp1 = 0, lp2 = 0;
            byte[] buffer = new byte[1024];
            uint result = Rockey4ND.Rockey((ushort)Rockey.Constants.Ry4Cmd.RY_FIND, ref handle, ref lp1, ref lp2, ref p1, ref p2, ref p3, ref p4, buffer);
            if (result == (uint)Rockey.Constants.Ry4ErrCode.ERR_SUCCESS)
                result = Rockey4ND.Rockey((ushort)Rockey.Constants.Ry4Cmd.RY_OPEN, ref handle, ref lp1, ref lp2, ref p1, ref p2, ref p3, ref p4, buffer);
            if (result != (uint)Rockey.Constants.Ry4ErrCode.ERR_SUCCESS)
            {
                App.Log.Info("No licence dongle: " + (Rockey.Constants.Ry4ErrCode)result);
                return false;
            }
            // RY_CHECK_MODULE answers in p2 whether module p1 is valid.
            p1 = (ushort)lockType;
            result = Rockey4ND.Rockey((ushort)Rockey.Constants.Ry4Cmd.RY_CHECK_MODULE, ref handle, ref lp1, ref lp2, ref p1, ref p2, ref p3, ref p4, buffer);
            bool licensed = result == (uint)Rockey.Constants.Ry4ErrCode.ERR_SUCCESS && p2 == 1;
            Rockey4ND.Rockey((ushort)Rockey.Constants.Ry4Cmd.RY_CLOSE, ref handle, ref lp1, ref lp2, ref p1, ref p2, ref p3, ref p4, buffer);
            return licensed;
        }
    }
}
