/*
 * Adapts the Picc debugger to the IDE by running two debuggers side by side. One is a source-level
 * actuator and the other is a disassembly debugger. Reset, run, each step and run-to-line go to
 * the disassembly debugger when Program.IsDisassemblyDebuger is set, and to the actuator
 * otherwise. When debugging starts, the base startup runs first. The disassembly debugger then
 * gets the actuator's RAM reader, project and chip details, and command codes, and is started with
 * its events wired to this class's handlers. ExitDebug removes those handlers, and breakpoint
 * addresses are gathered from both debuggers into one list.
 */
using System;
using System.Collections.Generic;
using DebugService;

namespace IDE
{
    public class DebugerPicc : AbstractDebuger
    {
        /// <summary>
        /// Points to the same object as DebugerActuator, typed as DebugService.DebugerPicc so
        /// Picc-only members such as ramReader can be reached without a cast.
        /// </summary>
        protected DebugService.DebugerPicc piccDebuger;

        public DebugerPicc()
        {
            DisassemblyDebuger = new DebugService.DebugerDisassembly();

            // One DebugerPicc instance is stored in both fields.
            DebugerActuator = piccDebuger = new DebugService.DebugerPicc();
            Symbols = new DebugSymbols.SymbolManagerPicc();
        }

        protected override void OnDebugStarting()
        {
            base.OnDebugStarting();

            // Both debuggers read target RAM through the one reader owned by the actuator.
            DisassemblyDebuger.ramReader = piccDebuger.ramReader;
            DisassemblyDebuger.ProjectPath = DebugProject.ProjectPath;
            DisassemblyDebuger.MachCodes = this.MachCodes;
            DisassemblyDebuger.MaxRomSize = DebugProject.CurChip.UserRomSize;
            DisassemblyDebuger.PCAddrL = DebugProject.CurChip.CurDebugerInfo.PCL;
            DisassemblyDebuger.PCAddrH = DebugProject.CurChip.CurDebugerInfo.PCH;

            // The disassembly debugger gets the same command codes as the actuator's Commands set.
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

            // The list the actuator uses for data reads is handed over as well.
            DisassemblyDebuger.ReadDataCommandList = DebugerActuator.ReadDataCommandList; 

            DisassemblyDebuger.CallInsts = DebugProject.CurChip.CallInsts;
            DisassemblyDebuger.RetInsts = DebugProject.CurChip.ReturnInsts;
            // Started only after every setting above has been copied in.
            DisassemblyDebuger.OnStartDebug();

            // All three handlers are attached after the start call, and ExitDebug detaches them.
            DisassemblyDebuger.OnUpdatePC += new EventHandler<DebugService.DebugUpdateValueEventArgs>(Debuger_OnUpdatePC);
            DisassemblyDebuger.OnUpdateValue += new EventHandler<EventArgs>(Debuger_OnUpdateValue);
            DisassemblyDebuger.OnProcessorState += new EventHandler<ProcessorStateEventArgs>(DebugProject.CurChip.DebugerActuator_OnProcessorState);
        }

        public override void ExitDebug()
        {
            // OnExitDebug is sent only while a session is active, but the handlers below are
            // removed in either case.
            if(Debugging)
            {
                DisassemblyDebuger.OnExitDebug();
            }
            // A new delegate with the same target and method compares equal, so these remove the
            // handlers added at start.
            DisassemblyDebuger.OnUpdatePC -= new EventHandler<DebugService.DebugUpdateValueEventArgs>(Debuger_OnUpdatePC);
            DisassemblyDebuger.OnUpdateValue -= new EventHandler<EventArgs>(Debuger_OnUpdateValue);
            DisassemblyDebuger.OnProcessorState -= new EventHandler<ProcessorStateEventArgs>(DebugProject.CurChip.DebugerActuator_OnProcessorState);
            // Base cleanup runs only after the disassembly debugger has been detached.
            base.ExitDebug();
        }

        public override void Reset()
        {
            if (Program.IsDisassemblyDebuger)
            {
                DisassemblyDebuger.OnReset();
            }
            else
            {
                DebugerActuator.OnReset();
            }

            // Breakpoints are downloaded again after every reset, whichever debugger handled the
            // reset.
            MainForm.DoDownloadBreakpoints();
            // Values are always refreshed through the actuator, even in disassembly mode.
            DebugerActuator.UpdateValues(false); 
        }

        public override void Run()
        {
            if(Program.IsDisassemblyDebuger)
            {
                DisassemblyDebuger.OnRun();
            }
            else
            {
                DebugerActuator.OnRun();
            }
        }

        public override void StepIn()
        {
            if(Program.IsDisassemblyDebuger)
            {
                DisassemblyDebuger.OnStepIn();
            }
            else
            {
                DebugerActuator.OnStepIn();
            }
        }

        public override void StepOver()
        {
            if(Program.IsDisassemblyDebuger)
            {
                DisassemblyDebuger.OnStepOver();
            }
            else
            {
                DebugerActuator.OnStepOver();
            }
        }

        public override void StepOut()
        {
            if(Program.IsDisassemblyDebuger)
            {
                DisassemblyDebuger.OnStepOut();
            }
            else
            {
                DebugerActuator.OnStepOut();
            }
        }

        public override void RunToLine(string filePath, int line)
        {
            if(Program.IsDisassemblyDebuger)
            {
                DisassemblyDebuger.OnRunToLine(filePath, line);
            }
            else
            {
                DebugerActuator.OnRunToLine(filePath, line);
            }
        }

        /// <summary>
        /// Source breakpoints resolve through the actuator and disassembly breakpoints through the
        /// disassembly debugger. The disassembly addresses are appended to the list the actuator
        /// returned, so [0x10, 0x20] plus [0x30] gives [0x10, 0x20, 0x30]. Duplicates are kept.
        /// </summary>
        public override List<uint> GetBreakpointAddrs(List<Breakpoint> srcList, List<Breakpoint> disList)
        {
            List<uint> addrs = DebugerActuator.GetBreakpointAddrs(srcList);
            List<uint> disAddrs = DisassemblyDebuger.GetBreakpointAddrs(disList);

            addrs.AddRange(disAddrs);
            return addrs;
        }
    }
}
