/*
 * Sets the status bar colour of the activity stored by Init, which must run first, using an opaque
 * colour built from the red, green and blue bytes.
 */
using FocusBox.Dependencies;
using Android.Graphics;

namespace FocusBox.Droid.Dependencies
{
    public class TitleBarConfigurator: ITitleBarConfigurator
    {
        static MainActivity _mainActivity;

        public static void Init(MainActivity mainActivity)
        {
            _mainActivity = mainActivity;
        }

        public void SetBackgroundColor(byte a, byte r, byte g, byte b)
        {
            _mainActivity.Window.SetStatusBarColor(new Color(r, g, b));
        }
    }
}
