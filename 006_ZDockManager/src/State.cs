/*
 * An internal two-value state whose default, value zero, is Normal.
 */
namespace ZDockManager
{
    internal enum State
    {
        Normal,
        Down
    }
}
