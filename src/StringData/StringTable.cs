/*
 * Decodes UTF-8 byte ranges of a shared array into strings, storing each in a shared cache by
 * index.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace StringData
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    class StringTable
    {
        internal static byte[] data;
        internal static string[] cache;
        /// <summary>
        /// Both arrays must be assigned first; an out-of-range offset, length or index throws.
        /// </summary>
        static string Decode(int index, int offset, int length) { string value = Encoding.UTF8.GetString(data, offset, length); cache[index] = value; return value; }
    }
}
