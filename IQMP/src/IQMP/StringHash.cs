/*
 * Computes a 32-bit FNV-1a hash over a string's UTF-16 chars; null yields 0, and an empty string
 * yields the offset basis.
 */
#region Using Directives

using System.Security.Cryptography;

#endregion

namespace IQMP
{
    internal sealed class StringHash
    {
        internal static uint ComputeStringHash(string source)
		{
			uint hash = 0U;			
			if (source != null)
			{
				hash = 2166136261u;
				int index = 0;
				while (index < source.Length)
				{
					hash = (source[index] ^ hash) * 16777619u;
					index++;
				}
			}
			return hash;
		}
    }
}
