// Stand-in for MediaManager (not served here): MediaPlayerState.
namespace MediaManager.Player
{
    public enum MediaPlayerState
    {
        Stopped,
        Loading,
        Buffering,
        Playing,
        Paused,
        Failed
    }
}
