namespace Alleza.Net.Read1DBarcode
{
    /// <summary>
    /// The symbology that CBarcodeType.CheckType finds; ReadBarcode.DecodeBC switches on it.
    /// </summary>
    enum BarcodeType
    {
        ErrorType = 0,
        Code39Type = 1,
        Code11Type = 2,
        Code25IntType = 3,
        Code25IndType = 4,
        MatrixType = 5,
        CodaBarType = 6,
        Code128Type = 7,
        EanupcaType = 8,
        Upce = 9
    }
}
