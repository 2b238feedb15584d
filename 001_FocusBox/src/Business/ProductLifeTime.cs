/*
 * Product lifetimes: None, or a week, month or year period.
 */
namespace FocusBox.Store
{
    public enum ProductLifeTime
    {
        None,
        Week,
        Month,
        Year
    }
}
