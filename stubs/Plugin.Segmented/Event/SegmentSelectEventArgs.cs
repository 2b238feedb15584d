// Stand-in for Plugin.Segmented (not served here): SegmentSelectEventArgs.
using System;

namespace Plugin.Segmented.Event
{
    public class SegmentSelectEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }
}
