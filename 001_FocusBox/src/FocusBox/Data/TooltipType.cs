/*
 * Kinds of tooltip. With no explicit values, each member's number is its position: OnRestingPeriod
 * is 0 and AddBoxes is 8.
 */
namespace FocusBox.Data
{
    /// <summary>
    /// The values are persisted (DeviceParameters.IgnoreTooltip): keep them stable.
    /// </summary>
    public enum TooltipType
    {
        OnRestingPeriod,
        AddBoxesWarning,
        PaidFeatureUnavailable,
        LongStep,
        PurchaseUnavailable,
        FocusInterruptedBeforeDistractionPeriod,
        FocusInterruptedAfterDistractionPeriod,
        OnPackingTimeout,
        AddBoxes,
        DisableBatteryOptimization,
        OnMissedFewPacking,
        TasksTrial,
        ManualAddChunkTrial,
        /// <summary>
        /// Add new members after this one so the earlier numbers do not shift.
        /// </summary>
        SynchronizationTrial
    }
}
