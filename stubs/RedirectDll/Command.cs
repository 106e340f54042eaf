// Replaces the outside library RedirectDll: one external command of an RtRedirector chain.
namespace RedirectDll
{
    public class Command
    {
        public string Cmd { get; set; }
        public string Arguments { get; set; }
        /// <summary>When set, a non-zero exit code does not stop the chain.</summary>
        public bool IgnoreErr { get; set; }
    }
}
