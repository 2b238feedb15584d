// Stand-in for MediaManager (not served here): IMediaManager, the members the app and VideoView call.
using System.Threading.Tasks;
using MediaManager.Player;

namespace MediaManager
{
    public interface IMediaManager
    {
        IMediaPlayer MediaPlayer { get; }
        MediaPlayerState State { get; }
        Task Play(string uri);
        Task Play();
        Task Pause();
        Task Stop();
    }
}
