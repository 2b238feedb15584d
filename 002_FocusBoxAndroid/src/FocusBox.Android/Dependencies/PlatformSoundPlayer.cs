/*
 * Plays a named sound from the app's audio assets folder through one reused MediaPlayer. The
 * Prepared handler set in the constructor starts playback once preparation finishes. Failures are
 * logged through the App rather than thrown to the caller.
 */
using FocusBox.Dependencies;
using Android.Content.Res;
using Android.Media;
using System;
using Android.App;
using Xamarin.Forms;

namespace FocusBox.Droid.Dependencies
{
    public class PlatformSoundPlayer : IPlatformSoundPlayer
    {
        private readonly MediaPlayer mediaPlayer;

        public PlatformSoundPlayer()
        {
            mediaPlayer = new MediaPlayer();
            mediaPlayer.Prepared += (s, e) =>
            {
                mediaPlayer.Start();
            };
        }

        public void PlaySound(string resourceName)
        {
            AssetFileDescriptor assetsFd = null;
            try
            {
                if (resourceName == null || mediaPlayer == null)
                {
                    return;
                }

                assetsFd = Android.App.Application.Context.Assets.OpenFd("audio/" + resourceName);

                // Reset returns the player to its idle state, so a new data source can be set even
                // after an earlier sound.
                mediaPlayer.Reset();

                var length = Math.Max(assetsFd.Length, assetsFd.DeclaredLength);
                
                if (length <= 0)
                {
                    throw new Exception("Can't play sound. Length is empty");
                }

                // If the actual and declared lengths differ, the sound is logged and not played;
                // only equal lengths reach SetDataSource.
                if(assetsFd.Length != assetsFd.DeclaredLength)
                {
                    var ex = new Exception($"Investigation. PlaySound. {resourceName}.mp3_Length_Mismatch_{assetsFd.Length}_{assetsFd.DeclaredLength}");
                    (global::Xamarin.Forms.Application.Current as App)?.LogError(ex);
                    return;
                }

                mediaPlayer.SetDataSource(assetsFd.FileDescriptor, assetsFd.StartOffset, length);
                mediaPlayer.Prepare();
            }
            catch (Exception ex)
            {
                (global::Xamarin.Forms.Application.Current as App)?.LogError(ex);
            }
            finally
            {
                // Runs on every path, including the early returns, so the asset descriptor is
                // closed whenever it was opened.
                assetsFd?.Close();
            }
        }
    }
}
