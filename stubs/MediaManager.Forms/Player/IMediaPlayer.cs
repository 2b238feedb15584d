// Stand-in for MediaManager (not served here): IMediaPlayer, the event the app subscribes to.
using System;

namespace MediaManager.Player
{
    public interface IMediaPlayer
    {
        event EventHandler<MediaPlayerEventArgs> AfterPlaying;
    }
}
