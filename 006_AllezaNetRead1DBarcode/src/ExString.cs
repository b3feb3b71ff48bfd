/*
 * Substring helpers that clamp instead of throwing when the range runs past the end.
 */
namespace Alleza.Net.Read1DBarcode
{
    static class ExString
    {
	    /// <summary>
	    /// "abcde" with (3, 5) gives "de". A length of zero or less, or a start beyond the end,
	    /// gives "".
	    /// </summary>
	    public static string SubstringEx(this string string1, int index, int len)
	    {
		    if((index + len) <= string1.Length && len > 0)
		    {
			    return string1.Substring(index, len);
		    }
		    else if(index <= string1.Length && (index + len) > string1.Length && len > 0)
		    {
			    return string1.Substring(index);
		    }
		    return "";
	    }

	    public static string SubstringEx(this string string1, int index)
	    {
		    return SubstringEx(string1, index, string1.Length - index);
	    }
    }
}
