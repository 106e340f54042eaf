namespace DebugService
{
    public static class DebugServiceGlobal
    {                
        public static LogDelete Log;
        public static LogDelete InfoOutput;
        public static LogDelete ErrorOutput;
        public static LogDelete WarningOutput;
        public static LogDelete DebugOutput;
        public static LogDelete MiscMessageOutput;

        /// <summary>
        /// For msg "Tx", dat {0x01, 0xAB} and len 2 this gives "Tx:01 AB ". len must not exceed
        /// dat.Length.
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
