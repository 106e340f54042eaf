namespace ZDockManager
{
    /// <summary>
    /// How a DockSite stacks its windows: Vertical (left/right sites) one above the other with the
    /// header on the left, Horizontal (top/bottom sites) side by side with the header on top.
    /// </summary>
    public enum DockDirectionType
    {
        Vertical,
        Horizontal
    }
}
