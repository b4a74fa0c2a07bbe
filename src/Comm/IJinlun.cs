using System.Runtime.InteropServices;

namespace Comm
{
    /// <summary>
    /// The calls of the JD100 reader's native library. Each returns 1 on success.
    /// </summary>
    public class IJinlun
    {
        [DllImport("termb.dll")]
        public static extern int InitComm(int port);

        [DllImport("termb.dll")]
        public static extern int Authenticate();

        /// <summary>
        /// Fills msg with the card's 192-byte record and sets len to its length.
        /// </summary>
        [DllImport("termb.dll")]
        public static extern int ReadBaseMsg([In, Out] byte[] msg, ref int len);

        [DllImport("termb.dll")]
        public static extern int CloseComm();
    }
}
