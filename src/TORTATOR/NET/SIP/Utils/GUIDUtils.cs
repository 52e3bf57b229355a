using System;

namespace TORTATOR.NET.SIP.Utils
{
    internal sealed class GUIDUtils
    {
        private GUIDUtils(){}

        /// <summary>
        /// A fresh unique token for tags, branches and Call-IDs.
        /// </summary>
        public static string CreateNewGUIDTag()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// A random starting CSeq between 1 and 65536, far enough below Int32.MaxValue that
        /// the increments of a session never overflow it.
        /// </summary>
        public static int GenerateCSeqNumber()
        {
            return (Guid.NewGuid().GetHashCode() & 0xFFFF) + 1;
        }
    }
}
