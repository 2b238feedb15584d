/*
 * Sets the title bar background from ARGB bytes, with alpha first.
 */
namespace FocusBox.Dependencies
{
    public interface ITitleBarConfigurator
    {
        void SetBackgroundColor(byte a, byte r, byte g, byte b);
    }
}
