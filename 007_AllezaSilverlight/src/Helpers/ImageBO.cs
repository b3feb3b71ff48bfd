using System;
using System.Windows.Media.Imaging;

namespace Alleza.Silverlight.Helpers
{
    /// <summary>
    /// One page of the viewer's thumbnail list; the thumbnail template binds ImageSource.
    /// </summary>
    public class ImageBO
    {
        public Guid Id { get; set; }

        public WriteableBitmap ImageSource { get; set; }
    }
}
