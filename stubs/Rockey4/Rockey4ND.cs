// Stand-in for the Rockey4 USB dongle API (the vendor's native library, not served; a licence device):
// it finds no dongle, so every call answers the API's "no matching dongle found" error.
namespace Rockey4
{
    public static class Rockey4ND
    {
        /// <summary>
        /// ERR_NO_ROCKEY of the API's error codes.
        /// </summary>
        public const uint ErrNoRockey = 0x80300003;

        /// <summary>
        /// The API's single entry point: function is the command code, the other arguments carry
        /// the command's values in and out.
        /// </summary>
        public static uint Rockey(ushort function, ref ushort handle, ref uint lp1, ref uint lp2, ref ushort p1, ref ushort p2, ref ushort p3, ref ushort p4, byte[] buffer)
        {
            return ErrNoRockey;
        }
    }
}
