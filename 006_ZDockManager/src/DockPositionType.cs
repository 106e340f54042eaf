/*
 * The four edges, in the order Left, Right, Top, Bottom, unlike DirectionType.
 */
namespace ZDockManager
{
    internal enum DockPositionType
    {
        Left,
        Right,
        Top,
        Bottom
    }
}
