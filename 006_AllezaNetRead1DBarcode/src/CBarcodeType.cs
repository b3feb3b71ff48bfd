/*
 * Classifies a scanned row of bars and spaces, given as a string of '1' and '0' characters, by
 * testing fixed start and end patterns and returning the matching BarcodeType value cast to int.
 * The tests run in a fixed order and the first that holds wins, so a row fitting several patterns
 * takes the earliest type, and ErrorType comes back when none fits.
 */
using System;

namespace Alleza.Net.Read1DBarcode
{
    class CBarcodeType
    {
        public int CheckType(string strBCData)
        {
            if(strBCData.StartsWith("110101") && strBCData.EndsWith("110101")) //Matrix25
                return (int)BarcodeType.MatrixType;
            else if (strBCData.StartsWith("100101101101") && strBCData.EndsWith("100101101101"))
                return (int)BarcodeType.Code39Type;
            else if (strBCData.StartsWith("1010") && strBCData.EndsWith("1101"))
                return (int)BarcodeType.Code25IntType;
            else if (strBCData.StartsWith("101") && strBCData.SubstringEx(strBCData.Length / 2 - 2, 5) == "01010" && strBCData.EndsWith("101"))
                return (int)BarcodeType.EanupcaType;
            else if (strBCData.StartsWith("101") && strBCData.EndsWith("010101"))
                return (int)BarcodeType.Upce;
            else if ((strBCData.StartsWith("1011001001") || strBCData.StartsWith("1010010011") || strBCData.StartsWith("1001001011") || strBCData.StartsWith("1010011001")) && (strBCData.EndsWith("1011001001") || strBCData.EndsWith("1010010011") || strBCData.EndsWith("1001001011") || strBCData.EndsWith("1010011001")))
                return (int)BarcodeType.CodaBarType;
            else if (strBCData.StartsWith("1011001") && strBCData.EndsWith("1011001"))
                return (int)BarcodeType.Code11Type;
            else if ((strBCData.StartsWith("11010000100") || strBCData.StartsWith("11010010000") || strBCData.StartsWith("11010011100")) && (strBCData.EndsWith("1100011101011"))) //仅扫描了编码A
                return (int)BarcodeType.Code128Type;
            else if (strBCData.StartsWith("11011010") && strBCData.EndsWith("1101011"))
                return (int)BarcodeType.Code25IndType;
            else
                return (int)BarcodeType.ErrorType;

        }
    }
}
