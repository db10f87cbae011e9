using System.Collections.Generic;
using System.Linq;

namespace Tool
{
    public static class ToStringHelper
    {
        public enum DispType
        {
            Hex
        }

        /// <summary>
        /// Writes bytes as two-digit upper-case hex, separated by separator.
        /// </summary>
        public static string ToString(IEnumerable<byte> bytes, DispType type, string separator)
        {
            return string.Join(separator, bytes.Select(b => b.ToString("X2")));
        }
    }
}
