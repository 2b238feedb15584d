// Stand-in for MediaManager (not served here): CrossMediaManager.Current, a player without picture or sound; it keeps
// the playing state (Play -> Playing, Pause -> Paused, Stop -> Stopped) and never reaches the end of the media.
using System;
using System.Threading.Tasks;
using MediaManager.Player;

namespace MediaManager
{
    public static class CrossMediaManager
    {
        public static IMediaManager Current { get; } = new MediaManagerImplementation();

        class MediaManagerImplementation : IMediaManager, IMediaPlayer
        {
            string source;

            public event EventHandler<MediaPlayerEventArgs> AfterPlaying;

            public IMediaPlayer MediaPlayer => this;

            public MediaPlayerState State { get; private set; } = MediaPlayerState.Stopped;

            public Task Play(string uri)
            {
                source = uri;
                return Play();
            }

            public Task Play()
            {
                if (source != null)
                    State = MediaPlayerState.Playing;
                return Task.CompletedTask;
            }

            public Task Pause()
            {
                if (State == MediaPlayerState.Playing || State == MediaPlayerState.Buffering)
                    State = MediaPlayerState.Paused;
                return Task.CompletedTask;
            }

            public Task Stop()
            {
                State = MediaPlayerState.Stopped;
                return Task.CompletedTask;
            }
        }
    }
}
