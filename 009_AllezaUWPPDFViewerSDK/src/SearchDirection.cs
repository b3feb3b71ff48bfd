/*
 * Defines the search direction, with forward explicitly fixed at 0 and backward at 1.
 */
using Alleza.Windows.PDFViewerWrapper;
using Alleza.XBoard.PDFViewerWrapper;
using Windows.Storage;
using Windows.UI;

namespace Alleza.UWP.PDFViewerSDK
{
    public enum SearchDirection
    {
        SearchForward = 0,
        SearchBackward = 1
    }
}
