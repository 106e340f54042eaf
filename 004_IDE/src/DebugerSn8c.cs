/*
 * Adapts the generic debugger to SN8C targets. The constructor creates the service-level debugger,
 * the symbol manager and a disassembly debugger. When a session starts, the disassembly debugger
 * is loaded with the RAM reader, project path, machine codes, the chip's PC addresses and
 * instruction lists, and the shared command objects from Commands. It is then started, and its
 * events are forwarded to this debugger and to the chip. Reset, run and step calls are all
 * forwarded to the disassembly debugger, and ExitDebug undoes the event wiring.
 */
using System.Collections.Generic;
using DebugService;
using DebugSymbols;

namespace IDE
{
    public class DebugerSn8c : AbstractDebuger
    {
        /// <summary>
        /// Typed reference to the same object stored in DebugerActuator.
        /// </summary>
        protected DebugService.DebugerSn8c sn8cDebuger;
        public DebugerSn8c()
        {
            // The same instance is kept both as DebugerActuator and in the typed field so its
            // ramReader can be read through the typed field when debugging starts.
            DebugerActuator = sn8cDebuger = new DebugService.DebugerSn8c();
            Symbols = new SymbolManagerSn8c();
            DisassemblyDebuger = new DebugerDisassemblySn8c();
        }

        protected override void OnDebugStarting()
        {
            // The base start runs first; the assignments below read DebugProject and MachCodes
            // after it.
            base.OnDebugStarting();

            // Every setting is assigned before OnStartDebug, so the disassembly debugger starts
            // with all of them in place.
            DisassemblyDebuger.ramReader = sn8cDebuger.ramReader;
            DisassemblyDebuger.ProjectPath = this.DebugProject.ProjectPath;
            DisassemblyDebuger.MachCodes = this.MachCodes;
            DisassemblyDebuger.MaxRomSize = DebugProject.CurChip.UserRomSize;
            DisassemblyDebuger.PCAddrL = DebugProject.CurChip.CurDebugerInfo.PCL;
            DisassemblyDebuger.PCAddrH = DebugProject.CurChip.CurDebugerInfo.PCH;
            // These are the shared static command objects, not copies.
            DisassemblyDebuger.CmdReset = Commands.CmdReset;
            DisassemblyDebuger.CmdRun = Commands.CmdRun;
            DisassemblyDebuger.CmdStep = Commands.CmdStep;
            DisassemblyDebuger.CmdAckNG = Commands.CmdAckNG;
            DisassemblyDebuger.CmdAckOK = Commands.CmdAckOK;
            DisassemblyDebuger.CmdPause = Commands.CmdPause;
            DisassemblyDebuger.CmdRunToAddr = Commands.CmdRunToAddr;
            DisassemblyDebuger.CmdReadPC = Commands.CmdReadPC;
            DisassemblyDebuger.CmdWritePC = Commands.CmdWritePC;
            DisassemblyDebuger.CmdQueryState = Commands.CmdQueryState;
            DisassemblyDebuger.ReadDataCommandList = this.DebugerActuator.ReadDataCommandList;
            DisassemblyDebuger.CallInsts = DebugProject.CurChip.CallInsts;
            DisassemblyDebuger.RetInsts = DebugProject.CurChip.ReturnInsts;

            DisassemblyDebuger.OnStartDebug();

            // The handlers are attached after OnStartDebug, so any event raised during that call
            // does not reach them.
            DisassemblyDebuger.OnUpdatePC += this.Debuger_OnUpdatePC;
            DisassemblyDebuger.OnUpdateValue += this.Debuger_OnUpdateValue;
            DisassemblyDebuger.OnProcessorState += DebugProject.CurChip.DebugerActuator_OnProcessorState;
        }

        /// <summary>
        /// OnExitDebug runs only while a session is active, but the handlers added at start are
        /// detached either way before the base exit.
        /// </summary>
        public override void ExitDebug()
        {
            if (this.Debugging)
            {
                DisassemblyDebuger.OnExitDebug();
            }

            DisassemblyDebuger.OnUpdatePC -= this.Debuger_OnUpdatePC;
            DisassemblyDebuger.OnUpdateValue -= this.Debuger_OnUpdateValue;
            DisassemblyDebuger.OnProcessorState -= DebugProject.CurChip.DebugerActuator_OnProcessorState;
            base.ExitDebug();
        }

        public override void Reset()
        {
            // This and the other control methods forward directly to the disassembly debugger and
            // do not call the base implementation.
            DisassemblyDebuger.OnReset();
        }

        public override void Run()
        {
            DisassemblyDebuger.OnRun();
        }

        public override void StepIn()
        {
            DisassemblyDebuger.OnStepIn();
        }

        public override void StepOver()
        {
            DisassemblyDebuger.OnStepOver();
        }

        public override void StepOut()
        {
            DisassemblyDebuger.OnStepOut();
        }

        public override void RunToLine(string filePath, int line)
        {
            DisassemblyDebuger.OnRunToLine(filePath, line);
        }

        public override List<uint> GetBreakpointAddrs(List<Breakpoint> srcList,List<Breakpoint> disList)
        {
            // Source breakpoint addresses come first and disassembly addresses are appended after
            // them, with no duplicate removal. For example, source {0x10, 0x20} plus disassembly
            // {0x20} gives {0x10, 0x20, 0x20}.
            List<uint> addrs = this.DebugerActuator.GetBreakpointAddrs(srcList);
            List<uint> disAddrs = DisassemblyDebuger.GetBreakpointAddrs(disList);

            addrs.AddRange(disAddrs);

            return addrs;
        }
    }
}
