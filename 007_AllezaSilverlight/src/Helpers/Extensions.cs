using System;

namespace Alleza.Silverlight.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// Runs the action on the object unless it is null, such as an event with no handler.
        /// </summary>
        public static void IfNotNull<T>(this T obj, Action<T> action) where T : class
        {
            if (obj != null)
                action(obj);
        }
    }
}
