/*
 * Plays the sound named by a resource.
 */
namespace FocusBox.Dependencies
{
    public interface IPlatformSoundPlayer
    {
        void PlaySound(string resourceName);
    }
}
