/*
 * Lists sound types and maps each one to a file name: the lower-cased enum name plus .caf on iOS
 * and macOS, and .mp3 on other platforms.
 */
using System;
using Xamarin.Forms;

namespace FocusBox.Data
{
    public static class Sounds
    {
        public static SoundType[] All => (SoundType[])Enum.GetValues(typeof(SoundType));

        public static string GetSoundFileName(this SoundType soundType)
        {
            string extension = Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.macOS 
                ? ".caf" 
                : ".mp3";
            return soundType.ToString().ToLowerInvariant() + extension;
        }
    }
}
