/*
 * Flags enum of app features with one bit each, so any set of features fits in one value and
 * combines with bitwise or.
 */
using System;

namespace FocusBox.Logic
{
    [Flags]
    public enum Feature
    {
        None = 0,
        Productivity = 1 << 0,
        Contexts = 1 << 1,
        Steps = 1 << 2,
        Tasks = 1 << 3,
        UnlimitReports = 1 << 4,
        Synchronization = 1 << 5,
        ManualAddChunk = 1 << 6,
        AutoPickUp = 1 << 7,
        PomodoroTimer = 1 << 8,
        PlusFive = 1 << 9,
        LargeIcons = 1 << 10
    }
}
