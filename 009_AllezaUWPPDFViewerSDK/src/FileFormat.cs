/*
 * Lists five image formats as an enum whose values start at zero in declaration order.
 */
using System.Net.Http;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Core;

namespace Alleza.UWP.PDFViewerSDK
{
    public enum FileFormat
    {
        Jpeg, Png, Bmp, Tiff, Gif
    }
}
