namespace ReadBarcoderDecoders.Helper
{
    /// <summary>
    /// The symbology that CBarcodeType.CheckType finds; BarcodeReader.DecodeBC switches on it.
    /// </summary>
    public enum BarcodeTypes
    {
        eBCTYPE_UNKNOWN = 0,
        eBCTYPE_CODE39,
        eBCTYPE_CODABAR,
        eBCTYPE_CODE11,
        eBCTYPE_CODE128,
        eBCTYPE_EAN,
        eBCTYPE_INT25,
        eBCTYPE_IND25,
        eBCTYPE_MATRIX25,
        eBCTYPE_UPCE
    }
}
