// Stand-in for MediaManager (not served here): MediaManagerExtensions.IsPrepared.
using MediaManager.Player;

namespace MediaManager
{
    public static class MediaManagerExtensions
    {
        public static bool IsPrepared(this IMediaManager mediaManager) =>
            mediaManager.State == MediaPlayerState.Playing || mediaManager.State == MediaPlayerState.Paused || mediaManager.State == MediaPlayerState.Buffering;
    }
}
