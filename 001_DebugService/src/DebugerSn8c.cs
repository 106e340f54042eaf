/*
 * A debugger variant whose constructor swaps in the Sn8c assembly server for its base class's
 * server.
 */
using System.Windows.Forms;

namespace DebugService
{
    public class DebugerSn8c:DebugerAsm
    {       
        public string Name
        {
            get
            {
                return "DebugerSn8c";
            }
        }        
        public DebugerSn8c()
        {
            server = new DebugAsmServerSn8c();
        }
    }
}
