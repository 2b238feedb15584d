/*
 * Platform UI services: feedback and rating, overlay and standard window modes, holding off
 * termination, battery optimization and alarm permission, accent colour, the timer service
 * notification and reopening the app.
 */
using System;
using System.Threading.Tasks;

namespace FocusBox.Dependencies
{
    public interface IUIHelper
    {
        bool IsFeedbackAvailable { get; }

        bool IsOverlayAvailable { get; }

        void LaunchFeedback();

        Task<bool> OpenRatePage();

        Task<bool> EnterOverlayMode(double width, double height);

        Task<bool> EnterStandardMode();

        void RequireNoTermination();

        void StopRequireNoTermination();

        void DisableBatteryOptimizations();

        void SetAccentColor(byte r, byte g, byte b);

        string GetFeedbackInstructions();

        /// <summary>
        /// timeLeft defaults to null, so the text can be shown without a remaining time.
        /// </summary>
        void UpdateTimerServiceNotification(string notificationText, TimeSpan? timeLeft = null);

        void ReopenApp();

        bool IsIgnoreBatteryOptimizationsEnabled();

        bool IsAlarmPermissionEnabled();

        void VideoModeResize(bool enabled);

        int GetAPIVersion();

        void EnableAlarmPermission();
    }
}
