/*
 * Classifies a bit string by its leading and trailing guard patterns and returns a BarcodeTypes
 * value as an int. The tests run in a fixed order and the first match wins, so a string that fits
 * two tests gets the earlier type. EAN also needs "01010" starting at Length/2-2; for 95 bits that
 * is indices 45-49. UPC-E has the same "101" start and is tested only after the EAN test fails.
 */
using System;

namespace ReadBarcoderDecoders.Helper
{
    public class CBarcodeType
    {
        /********** BARCODE CHECK METHOD *************************************************/
        /* these check methods determine what barcode type allready 	          */
        /*  encoden pattern is.								  */
        /* if it returns 0, the pattern is undefined or seems to be corrupted.  */
        public int CheckType(string strBCData)
        {
            //Matrix25 Check
            if (strBCData.StartsWith("110101") &&
                strBCData.EndsWith("110101"))
                return (int)BarcodeTypes.eBCTYPE_MATRIX25;
            //Code 39 Check
            if (strBCData.StartsWith("100101101101") &&
                strBCData.EndsWith("100101101101"))
                return (int)BarcodeTypes.eBCTYPE_CODE39;
            //INT25 check
            if (strBCData.StartsWith("1010") &&
                strBCData.EndsWith("1101"))
                return (int)BarcodeTypes.eBCTYPE_INT25;
            //Ean Check
            if (strBCData.StartsWith("101") &&
                strBCData.SubstringEx(strBCData.Length / 2 - 2, 5) == "01010" &&
                strBCData.EndsWith("101"))
                return (int)BarcodeTypes.eBCTYPE_EAN;
            // Upce Check
            if (strBCData.StartsWith("101") &&
                strBCData.EndsWith("010101"))
                return (int)BarcodeTypes.eBCTYPE_UPCE;
            // Check Codabar Barcode
            if ((strBCData.StartsWith("1011001001") || strBCData.StartsWith("1010010011") || strBCData.StartsWith("1001001011") || strBCData.StartsWith("1010011001")) &&
                (strBCData.EndsWith("1011001001") || strBCData.EndsWith("1010010011") || strBCData.EndsWith("1001001011") || strBCData.EndsWith("1010011001")))
                return (int)BarcodeTypes.eBCTYPE_CODABAR;
            //code 11 check
            if (strBCData.StartsWith("1011001") &&
                strBCData.EndsWith("1011001"))
                return (int)BarcodeTypes.eBCTYPE_CODE11;
            // Check Code 128 Barcode
            if ((strBCData.StartsWith("11010000100") || strBCData.StartsWith("11010010000") || strBCData.StartsWith("11010011100")) &&
                strBCData.EndsWith("1100011101011"))
                return (int)BarcodeTypes.eBCTYPE_CODE128;
            // IND25 Check
            if (strBCData.StartsWith("11011010") &&
                strBCData.EndsWith("1101011"))
                return (int)BarcodeTypes.eBCTYPE_IND25;

            // Reached when no test matched; DecodeBC then leaves the result empty.
            return (int)BarcodeTypes.eBCTYPE_UNKNOWN;
        }
    }
}
