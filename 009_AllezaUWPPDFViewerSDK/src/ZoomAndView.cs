/*
 * Defines zoom choices (two fit modes, then fixed percentages) and a single-page or facing view
 * layout.
 */
using Alleza.Windows.PDFViewerWrapper;
using Windows.Foundation;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace Alleza.UWP.PDFViewerSDK
{
    public enum Zoom
    {
        FitPage,
        FitWidth,
        /// <summary>
        /// Percentage members run in ascending order from value 2, so a larger value means a larger
        /// zoom.
        /// </summary>
        Percent25,
        Percent30,
        Percent40,
        Percent50,
        Percent62dot5,
        Percent75,
        Percent87dot5,
        Percent100,
        Percent125,
        Percent150,
        Percent175,
        Percent200,
        Percent250,
        Percent300,
        Percent350,
        Percent400
    };

    public enum View
    {
        SinglePage,
        Facing
    };
}
