/*
 * Substring variants that return a clamped or empty string instead of throwing when the length
 * runs out of range.
 */
namespace ReadBarcoderDecoders.Helper
{
    public static class ExString
    {
        public static string SubstringEx(this string string1,int index, int len)
        {
            // "abc".SubstringEx(1, 5) gives "bc"; a zero length or a start past the end gives "".
            if (index + len <= string1.Length && len >0)
                return string1.Substring(index, len);
            else if (index <= string1.Length && index + len > string1.Length && len > 0)
                return string1.Substring(index);
            else
                return "";
        }
        public static string SubstringEx(this string string1, int index)
        {
            return SubstringEx(string1, index, string1.Length - index);
        }
    }
}
