namespace IDE
{
    /// <summary>
    /// Project options set from the settings pages.
    /// </summary>
    public class ProjectProperties
    {
        public bool IsCleanRam { get; set; }
    }
}
