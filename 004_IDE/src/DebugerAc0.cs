/*
 * Sets up a debugger that pairs the DebugerAsm actuator with the SymbolManagerAsm symbol manager.
 */
namespace IDE
{
    public class DebugerAc0 : AbstractDebuger
    {
        public DebugerAc0()
        {
            this.DebugerActuator = new DebugService.DebugerAsm();
            this.Symbols = new DebugSymbols.SymbolManagerAsm();
        }
    }
}
