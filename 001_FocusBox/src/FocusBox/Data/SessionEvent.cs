/*
 * A logged event with its time, its caller's member, file and line, and its title, message and
 * stack trace. Its background colour can change while the event is on screen.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace FocusBox.Data
{
    public class SessionEvent : INotifyPropertyChanged
    {
        private Color backgroundColor = Color.White;

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime EventDateTime { get; set; }
        public string CallerMemberName { get; set; }
        public string CallerFilePath { get; set; }
        public int CallerLineNumber { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }

        public Color BackgroundColor
        {
            get => backgroundColor;
            set
            {
                backgroundColor = value;
                // Only BackgroundColor raises PropertyChanged; the other properties change without
                // notifying a bound view.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackgroundColor)));
            }
        }
    }
}
