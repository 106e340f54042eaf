using System;

namespace DebugSymbols
{
    /// <summary>
    /// Log sink of the symbol managers, the counterpart of DebugService.DebugServiceGlobal. The
    /// host hands it its own output; until then messages are dropped.
    /// </summary>
    public static class SMGlobal
    {
        public static Action<string> ErrorOutput = delegate (string msg) { };
    }
}
