/*
 * Holds the shared log sinks the debugger writes through, plus a helper that formats bytes as hex.
 */
namespace DebugService
{
    public static class DebugServiceGlobal
    {                
        public static LogDelegate Log;
        public static LogDelegate InfoOutput;
        public static LogDelegate ErrorOutput;
        public static LogDelegate WarningOutput;
        public static LogDelegate DebugOutput;
        public static LogDelegate MiscMessageOutput;

        /// <summary>
        /// Appends the first len bytes as two-digit hex, each followed by a space: "rx" with 0x0A,
        /// 0xFF gives "rx:0A FF ".
        /// </summary>
        public static string GetDatString(string msg,byte[] dat,int len)
        {
            string text = msg + ":";
            for (int i = 0; i < len; i++)
            {
                text += string.Format("{0:X2} ", dat[i]);
            }
            return text;
        }
    }

}
