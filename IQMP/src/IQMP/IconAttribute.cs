using System;
using System.IO;

namespace IQMP
{
    /// <summary>
    /// Stand-in for the obfuscator's unpacker of the hidden embedded assembly that ActivityType
    /// loads. It decodes nothing: the assembly is not in the source, so it always fails.
    /// </summary>
    internal class IconAttribute
    {
        internal static byte[] DetachComponent(long key, Stream stream)
        {
            throw new NotSupportedException("The hidden embedded assembly is not decoded.");
        }
    }
}
