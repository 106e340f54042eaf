/*
 * The four edges; DockSite sets Left or Top as a docked window's header position.
 */
namespace ZDockManager
{
    public enum DirectionType
    {
        Top,
        Bottom,
        Left,
        Right
    }
}
