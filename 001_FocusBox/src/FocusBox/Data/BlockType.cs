/*
 * Three block states: none, loading or syncing.
 */
namespace FocusBox.Data
{
    public enum BlockType
    {
        None,
        Loading,
        Syncing
    }
}
