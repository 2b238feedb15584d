/*
 * Named period lengths, from three hours up to Total.
 */
namespace FocusBox.Data
{
    public enum PeriodType
    {
        Day,
        ThreeHours,
        Week,
        Month,
        Year,
        Total
    }
}
