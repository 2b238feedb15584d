/*
 * Counts taps and asks AppData to reopen the Android app on every second tap.
 */
using System;
using Xamarin.Forms;

namespace FocusBox.Controls.Timer
{
    /// <summary>
    /// Double tap reopens a frozen Android (API 28 and older) app
    /// </summary>
    public class UnfreezeTimerStackLayout : StackLayout
    {
        private int tapCounter;

        public UnfreezeTimerStackLayout()
        {
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += OnUnfreezeViewTapped;
            GestureRecognizers.Add(tapGesture);
        }

        private void OnUnfreezeViewTapped(object sender, EventArgs e)
        {
            // The counter cycles between 1 and 0, so taps 2, 4 and 6 trigger a reopen; there is no
            // time limit between the two taps.
            if ((tapCounter = (tapCounter + 1) % 2) == 0)
            {
                (Application.Current as App)?.AppData.ReopenAndroidApp();
            }
        }
    }
}
