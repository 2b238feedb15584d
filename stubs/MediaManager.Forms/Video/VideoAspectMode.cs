// Stand-in for MediaManager (not served here): VideoAspectMode.
namespace MediaManager.Video
{
    public enum VideoAspectMode
    {
        None,
        AspectFit,
        AspectFill
    }
}
