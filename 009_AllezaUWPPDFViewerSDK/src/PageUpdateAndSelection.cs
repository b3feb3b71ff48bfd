/*
 * Defines internal enums for the states of an active-page update and for an all-pages or
 * current-page scope.
 */
using Alleza.Windows.PDFViewerWrapper;

namespace Alleza.UWP.PDFViewerSDK
{
    enum ActivePageUpdateSM
    {
        Idle,
        Updating,
        Restart,
        Finished
    }

    enum PageSelection
    {
        AllPages,
        CurrentPage
    }
}
