/*
 * Carries a progress value plus started and finished flags as event data; the constructor sets all
 * three, and they stay writable afterwards.
 */
using System;

namespace Alleza.UWP.PDFViewerSDK
{
    public class ProgressChangedEventArgs : EventArgs
    {
        public double Progress { get; set; }
        public bool IsStarted { get; set; }
        public bool IsFinished { get; set; }

        public ProgressChangedEventArgs(double progress, bool isStarted, bool isFinished)
        {
            Progress = progress;
            this.IsStarted = isStarted;
            this.IsFinished = isFinished;

        }
    }
}
