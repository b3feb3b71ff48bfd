using System;

namespace Alleza.Silverlight.Helpers
{
    /// <summary>
    /// Event data carrying one value, such as the zoom percent of ImageScrollChanged.
    /// </summary>
    public class CustomEventArgs<T> : EventArgs
    {
        public CustomEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
