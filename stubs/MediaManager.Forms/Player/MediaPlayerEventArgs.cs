// Stand-in for MediaManager (not served here): MediaPlayerEventArgs.
using System;

namespace MediaManager.Player
{
    public class MediaPlayerEventArgs : EventArgs
    {
    }
}
