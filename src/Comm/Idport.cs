using System;

namespace Comm
{
    /// <summary>
    /// This class maps the port name a caller uses to the port number of a reader type.
    /// </summary>
    public class Idport
    {
        /// <summary>
        /// For JD100, "COM1" to "COM16" give 1 to 16 and "USB1" to "USB16" give 1001 to 1016, in
        /// upper or lower case. Any other name gives 0, which the reader refuses to open.
        /// </summary>
        public int ModeByHardface(ShengTypes type, string port)
        {
            if (type == ShengTypes.JD100)
            {
                for (int i = 1; i <= 16; i++)
                {
                    if (String.Equals(port, "COM" + i, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                    if (String.Equals(port, "USB" + i, StringComparison.OrdinalIgnoreCase))
                    {
                        return 1000 + i;
                    }
                }
            }
            return 0;
        }
    }
}
