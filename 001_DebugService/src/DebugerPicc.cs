/*
 * Drives a PICC target over USB for source-level debugging. It maps the processor's PC to C file
 * lines through tables its server builds at start, and turns reset, run, step and run-to-line
 * requests into device commands. Each action first pauses the background RAM reader, then sends
 * commands and waits for the target to stop in a modal polling dialog, which rereads the PC
 * afterwards. UpdateValue then reports the new position and restarts the reader. Step over tells
 * call instructions apart by mask matching on MachCodes, and step out runs to the function's last
 * address. OnStartDebug must run before any other action, since it creates ramReader and fills the
 * tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;

namespace DebugService
{
    public class DebugerPicc:IDebuger
    {
        public Form MainWindow { get; set; }
        /// <summary>
        /// Last PC read from the target; the step and run-to logic look it up in the server's
        /// address tables.
        /// </summary>
        public uint CurrentPC { get; set; }
        public uint ResetAddr { get; set; }
        /// <summary>
        /// GetPC packs PCAddrL little-endian into bytes 0-3 of CmdReadPC's data and PCAddrH into
        /// bytes 4-7.
        /// </summary>
        public uint PCAddrL { get; set; }
        public uint PCAddrH { get; set; }
        public string ProjectPath { get; set; }

        /// <summary>
        /// Upper bound of the address space: step over wraps the address after a call to 0 here,
        /// and GetPC replaces larger reads with MaxRomSize-1.
        /// </summary>
        public int MaxRomSize { get; set; }

        /// <summary>
        /// Call-instruction patterns used by step over; OnStartDebug throws when this or RetInsts
        /// is null.
        /// </summary>
        public List<InstItem> CallInsts { get; set; }
        public List<InstItem> RetInsts { get; set; }

        /// <summary>
        /// Machine code per ROM address, handed to the server at start; step over indexes it by the
        /// current PC.
        /// </summary>
        public uint[] MachCodes { get; set; }
        public UsbCommand CmdReset { get; set; }
        public UsbCommand CmdStep { get; set; }
        public UsbCommand CmdRun { get; set; }
        public UsbCommand CmdReadPC { get; set; }
        public UsbCommand CmdWritePC { get; set; }
        public UsbCommand CmdRunToAddr { get; set; }        
        public UsbCommand CmdQueryState { get; set; }
        public UsbCommand CmdPause { get; set; }
        public UsbCommand CmdAckOK { get; set; }
        public UsbCommand CmdAckNG { get; set; }
        public UsbCommand CmdSetBreakpoint { get; set; }
        public UsbCommand CmdOnMachineStoped { get; set; }
        public List<UsbCommand> ReadDataCommandList { get; set; }
        public List<UsbCommand> WriteDataCommandList { get; set; }
        /// <summary>
        /// Holds the address, line, file and function tables; the constructor gives it a
        /// back-reference to this debugger.
        /// </summary>
        internal DebugerPiccServer server;
        /// <summary>
        /// Background RAM reader; paused through stopReadNext and stopReadData before device
        /// commands and restarted by UpdateValue.
        /// </summary>
        public DataReader ramReader;
        public event EventHandler<EventArgs> OnUpdateValue;
        public event EventHandler<DebugUpdateValueEventArgs> OnUpdatePC;
        public event EventHandler<ProcessorStateEventArgs> OnProcessorState;
        public string Name
        {
            get
            {
                return "DebugerPicc";
            }
        }
        /// <summary>
        /// Creates the server and links it back to this debugger before any other member can use
        /// it.
        /// </summary>
        public DebugerPicc()
        {
            server = new DebugerPiccServer();
            server.Debuger = this;
        }
        /// <summary>
        /// Builds the debug file from ProjectPath, then reads code lines and variables from
        /// ProjectPath with its extension changed to .d. Then creates the RAM reader and wires its
        /// event and commands. The null checks on CallInsts and RetInsts come only after all of
        /// that, so a throw leaves the reader already created.
        /// </summary>
        public virtual void OnStartDebug()
        {
            server.GenerateDebugFile(ProjectPath);
            server.GenerateCodeLineList(Path.ChangeExtension(ProjectPath, ".d"));
            server.GenerateVariableList(Path.ChangeExtension(ProjectPath,".d"));
            server.MachCodes=this.MachCodes;
            ramReader = new DataReader();
            ramReader.OnUpdateValue += RamReader_OnUpdateValue;
            ramReader.CmdAckNG = CmdAckNG;
            ramReader.CmdAckOK = CmdAckOK;
            ramReader.ReadDataCommandList = ReadDataCommandList;
            ramReader.Name = "PiccDebuger";
            if(CallInsts==null)
            {
                throw new Exception("CallInsts is null");
            }
            if(RetInsts==null)
            {
                throw new Exception("RetInsts is null");
            }
        }

        /// <summary>
        /// Re-raises the reader's update with this debugger as the sender.
        /// </summary>
        protected internal virtual void RamReader_OnUpdateValue(object sender, EventArgs e)
        {
            if (OnUpdateValue != null)
                OnUpdateValue(this, e);
        }

        /// <summary>
        /// Stops the reader and unhooks it; does nothing when OnStartDebug never created one.
        /// </summary>
        public virtual void OnExitDebug()
        {
            if (ramReader != null)
            {
                ramReader.RamReaderExit();
                ramReader.OnUpdateValue -= RamReader_OnUpdateValue;
            }
        }
        /// <summary>
        /// Pauses the reader, resets the target and waits for it to stop. It then runs to the first
        /// line of main, and RunToMainEntry throws if there is no main.
        /// </summary>
        public virtual void OnReset()
        {
            DebugServiceGlobal.DebugOutput(string.Format("Reset:PC AT:[{0:X4}]",CurrentPC));
            // Setting stopReadNext asks the reader to stop after its current pass; the Wait gives
            // up after 200 ms if stopReadData is not set, and the command is sent anyway.
            this.ramReader.stopReadNext = true;
            this.ramReader.stopReadData.Wait(200);
            DebugServiceGlobal.DebugOutput("stopReadData");
            CmdReset.SendForAck();
            WaitStop();
            RunToMainEntry();
        }

        /// <summary>
        /// Free-runs the target and blocks in the polling dialog until it stops or the user pauses
        /// it, then reports the new position.
        /// </summary>
        public virtual void OnRun()
        {
            DebugServiceGlobal.DebugOutput(string.Format("FreeRun:PC AT:[{0:X4}]", CurrentPC));
            this.ramReader.stopReadNext = true;
            this.ramReader.stopReadData.Wait(200);
            DebugServiceGlobal.DebugOutput("stopReadData");
            CmdRun.SendForAck();
            WaitStop();           
            UpdateValue(true);
        }
        /// <summary>
        /// Single-steps while the PC stays on the current source line. The loop allows one more
        /// step than the line has addresses, so a line with 3 addresses allows at most 4 steps. It
        /// ends early when an OnProcessorState handler sets Stop or the PC reaches an address with
        /// another line number; only line numbers are compared, not files.
        /// </summary>
        public virtual void OnStepIn()
        {
            DebugServiceGlobal.DebugOutput(string.Format("StepIn:PC AT:[{0:X4}]", CurrentPC));
            this.ramReader.stopReadNext = true;
            this.ramReader.stopReadData.Wait(200);
            DebugServiceGlobal.DebugOutput("stopReadData");
            // An unknown PC or line only logs a warning; UpdateValue still runs and tries to move
            // to a known address.
            if (server.RomAddrDictionary.ContainsKey(CurrentPC))
            {
                RomAddrItem item = server.RomAddrDictionary[CurrentPC];
                if(server.CfileDictionary.ContainsKey(item.FilePath) && 
                    server.CfileDictionary[item.FilePath].LinesDictionary.ContainsKey(item.LineNum))
                {
                    List<uint> romAddres = server.CfileDictionary[item.FilePath].LinesDictionary[item.LineNum].RomAddrList;
                    for (int i = 0; i < romAddres.Count + 1; i++)
                    {
                        CmdStep.SendForAck();
                        // Each step rereads the PC so the table lookup below sees the new address.
                        CurrentPC = GetPC();
                        // Handlers get CmdStep and a fresh ProcessorState, and may set Stop on it
                        // to end stepping.
                        ProcessorStateEventArgs args = new ProcessorStateEventArgs();
                        args.Command = CmdStep;
                        args.State = new ProcessorState();
                        if (this.OnProcessorState != null)
                        {
                            this.OnProcessorState(this, args);
                        }
                        if (args.State.Stop)
                        {
                            break;
                        }
                        if (this.server.RomAddrDictionary.ContainsKey(CurrentPC))
                        {
                            if (server.RomAddrDictionary[CurrentPC].LineNum != item.LineNum)
                            {
                                break;
                            }
                        }
                        else
                        {
                            // An address outside the table only warns, and the loop keeps
                            // stepping.
                            DebugServiceGlobal.WarningOutput(string.Format("File {0},Line:{1} NOT IN TABLE", item.FilePath, item.LineNum));
                        }
                    }
                }
                else
                {
                    DebugServiceGlobal.WarningOutput(string.Format("PC VALUE:[{0:X4}] NOT FOUND IN TABLE,File {1},Line:{2}", CurrentPC, item.FilePath, item.LineNum));
                }
            }
            else
            {
                DebugServiceGlobal.WarningOutput(string.Format("PC VALUE:[{0:X4}] NOT FOUND IN TABLE", CurrentPC));
            }
            UpdateValue(true);
        }

        /// <summary>
        /// Walks the current line like step in, but runs a call instruction to completion instead
        /// of entering it. The loop runs at most once per address of the line, and ends early on
        /// Stop or on reaching another line number.
        /// </summary>
        public virtual void OnStepOver()
        {
            DebugServiceGlobal.DebugOutput(string.Format("StepOver:PC AT:[{0:X4}]", CurrentPC));
            this.ramReader.stopReadNext = true;
            this.ramReader.stopReadData.Wait(200);
            DebugServiceGlobal.DebugOutput("stopReadData");                                   
            if (server.RomAddrDictionary.ContainsKey(CurrentPC))
            {
                RomAddrItem item = server.RomAddrDictionary[CurrentPC];
                if (server.CfileDictionary.ContainsKey(item.FilePath) &&
                    server.CfileDictionary[item.FilePath].LinesDictionary.ContainsKey(item.LineNum))
                {
                    List<uint> romAddres = server.CfileDictionary[item.FilePath].LinesDictionary[item.LineNum].RomAddrList;
                    for (int i = 0; i < romAddres.Count ; i++)
                    {
                        // Indexes MachCodes by the PC, which can start mid-line, so the PC must
                        // lie within MachCodes.
                        uint curMachCode=server.MachCodes[CurrentPC];
                        bool haveCallInst=false;
                        InstItem callInstItem = null;
                        //检测是否为 call 指令
                        for (int k = 0; k < CallInsts.Count; k++)
                        {
                            // Matches when the masked bits equal the pattern: mask 0xF800 and
                            // value 0x2000 match code 0x2345, since 0x2345 & 0xF800 is 0x2000. The
                            // first matching entry wins.
                            if((curMachCode&CallInsts[k].MaskValue)==CallInsts[k].Value)
                            {
                                callInstItem=CallInsts[k];
                                haveCallInst = true;
                                DebugServiceGlobal.DebugOutput(string.Format("Find call inst,CurInst[{0:X4}] CallInstValue:[{1:X4}] CallInstMaskValue:[{2:X4}]",
                                    curMachCode,callInstItem.Value,callInstItem.MaskValue));
                                break;
                            }
                        }
                        if(haveCallInst)
                        {
                            //是call 指令，执行到下一句
                            uint nextPC = CurrentPC + 1;
                            // The target is the address after the current PC, wrapped to 0 at
                            // MaxRomSize. With MaxRomSize 0x1000, PC 0x0FFF gives 0.
                            if (nextPC >= this.MaxRomSize)
                            {
                                nextPC = 0;
                            }
                            DebugServiceGlobal.DebugOutput(string.Format("At Call Inst,Will run to addr:[{0:X4}]", nextPC));
                            // The address goes low byte first: 0x0123 puts 0x23 in Dat[0] and 0x01
                            // in Dat[1], and only 16 bits are sent.
                            this.CmdRunToAddr.Dat[0] = (byte)(nextPC & 0xff);
                            this.CmdRunToAddr.Dat[1] = (byte)((nextPC >> 8) & 0xff);
                            CmdRunToAddr.SendForAck();
                            // WaitStop rereads the PC, so this branch needs no GetPC of its own.
                            WaitStop();
                        }
                        else
                        {
                            //不是 call 指令，直接Step
                            CmdStep.SendForAck();
                            CurrentPC = GetPC();
                            ProcessorStateEventArgs args = new ProcessorStateEventArgs();
                            args.Command = CmdStep;
                            args.State = new ProcessorState();
                            if (this.OnProcessorState != null)
                            {
                                this.OnProcessorState(this, args);
                            }
                            if (args.State.Stop)
                            {
                                break;
                            }
                        }
                        // Both branches end here; reaching an address of another line ends the
                        // walk.
                        if (this.server.RomAddrDictionary.ContainsKey(CurrentPC))
                        {
                            if (server.RomAddrDictionary[CurrentPC].LineNum != item.LineNum)
                            {
                                break;
                            }
                        }
                        else
                        {
                            DebugServiceGlobal.WarningOutput(string.Format("File {0},Line:{1} NOT IN TABLE", item.FilePath, item.LineNum));
                        }
                    }
                }
                else
                {
                    DebugServiceGlobal.WarningOutput(string.Format("PC VALUE:[{0:X4}] NOT FOUND IN TABLE,File {1},Line:{2}", CurrentPC, item.FilePath, item.LineNum));
                }
            }
            else
            {
                DebugServiceGlobal.WarningOutput(string.Format("PC VALUE:[{0:X4}] NOT FOUND IN TABLE", CurrentPC));
            }
            UpdateValue(true);
        }
        /// <summary>
        /// Runs to the last address listed for the current function, then single-steps once more.
        /// Nothing is sent when the PC or the function is not in the tables or the function has no
        /// addresses. UpdateValue still runs in every case.
        /// </summary>
        public virtual void OnStepOut()
        {
            DebugServiceGlobal.DebugOutput(string.Format("StepOut:PC AT:[{0:X4}]", CurrentPC));
            this.ramReader.stopReadNext = true;
            this.ramReader.stopReadData.Wait(200);
            DebugServiceGlobal.DebugOutput("stopReadData");            
            if (server.RomAddrDictionary.ContainsKey(CurrentPC))
            {
                RomAddrItem item = server.RomAddrDictionary[CurrentPC];
                if(server.FunctionsDictionary.ContainsKey(item.FunctionName))
                {
                    DebugServiceGlobal.DebugOutput(string.Format("StepOut:In Function:{0}",item.FunctionName));
                    FunctionItem funcItem=server.FunctionsDictionary[item.FunctionName];
                    DebugServiceGlobal.DebugOutput(funcItem.ToString());
                    if(funcItem.RomAddrList.Count>0)
                    {
                        // Takes the list's last entry as the exit point, so the order of
                        // RomAddrList decides where the run stops.
                        uint exitAddr = funcItem.RomAddrList[funcItem.RomAddrList.Count - 1];
                        DebugServiceGlobal.DebugOutput(string.Format("StepOut:Exit Addr:[{0:X4}]", exitAddr));
                        this.CmdRunToAddr.Dat[0] = (byte)(exitAddr & 0xff);
                        this.CmdRunToAddr.Dat[1] = (byte)((exitAddr >> 8) & 0xff);
                        CmdRunToAddr.SendForAck();
                        WaitStop();
                        // The step executes the function's return; the PC is read again after it.
                        CmdStep.SendForAck();    
                        CurrentPC = GetPC();
                    }
                }
                else
                {
                    DebugServiceGlobal.WarningOutput(string.Format("FUNC:[{0}] NOT FOUND IN TABLE",item.FunctionName));
                }
            }
            else
            {
                DebugServiceGlobal.WarningOutput(string.Format("PC VALUE:[{0:X4}] NOT FOUND IN TABLE", CurrentPC));
            }            
            UpdateValue(true);
        }
        /// <summary>
        /// Single-steps until the PC maps to a source line or a handler sets Stop. errCount reaches
        /// 11 after the eleventh step, which shows a message box and gives up.
        /// </summary>
        protected internal virtual void RunToNextKnowPosition()
        {
            DebugServiceGlobal.WarningOutput(string.Format("Run To Next Know Position,Current PC AT:{0:X4}",CurrentPC));
            int errCount = 0;
            while (!server.RomAddrDictionary.ContainsKey(CurrentPC))
            {
                CmdStep.SendForAck();
                CurrentPC = GetPC();                
                ProcessorStateEventArgs args = new ProcessorStateEventArgs();
                args.Command = CmdStep;
                args.State = new ProcessorState();
                if(this.OnProcessorState!=null)
                {
                    this.OnProcessorState(this, args);
                }
                if(args.State.Stop)
                {
                    break;
                }
                errCount++;
                if(errCount>10)
                {
                    MessageBox.Show("仿真器运行异常，请检查程序或仿真器设备", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                }
            }
        }
        /// <summary>
        /// Runs to the first address of the given line, unless the PC is already on one of its
        /// addresses; then nothing is sent and UpdateValue is not called here. A line with no
        /// addresses does nothing. An unknown file or line logs a warning and throws.
        /// </summary>
        public virtual void OnRunToLine(string filePath,int lineNum)
        {
            DebugServiceGlobal.DebugOutput(string.Format("RunToLine:PC AT:[{0:X4}] Destination Line:File[{1}] Line:[{2}]",
                CurrentPC, filePath, lineNum));
            this.ramReader.stopReadNext = true;
            this.ramReader.stopReadData.Wait(200);
            DebugServiceGlobal.DebugOutput("stopReadData");
            if (server.CfileDictionary.ContainsKey(filePath) &&
                    server.CfileDictionary[filePath].LinesDictionary.ContainsKey(lineNum))
            {                
                LineItem item = server.CfileDictionary[filePath].LinesDictionary[lineNum];
                if (item.RomAddrList.Count > 0)
                {
                    if (!item.RomAddrList.Contains(CurrentPC))
                    {
                        //不在目标位置,执行到目标行
                        uint nextAddr = item.RomAddrList[0];
                        DebugServiceGlobal.DebugOutput(string.Format("Target Addr:{0:X4}", nextAddr));
                        this.CmdRunToAddr.Dat[0] = (byte)(nextAddr & 0xff);
                        this.CmdRunToAddr.Dat[1] = (byte)((nextAddr >> 8) & 0xff);
                        CmdRunToAddr.SendForAck();
                        WaitStop();
                        UpdateValue(true);
                    }
                }
            }
            else
            {
                DebugServiceGlobal.WarningOutput(string.Format("PC VALUE:[{0:X4}] NOT FOUND IN TABLE,File {1},Line:{2}", CurrentPC, filePath, lineNum));
                throw new Exception(string.Format("Can not run to File:{0} Line:{1}",filePath,lineNum));
            }
        }
        /// <summary>
        /// Pauses the reader and sends the breakpoint command; UpdateValue is not called here, so
        /// stopReadNext stays set.
        /// </summary>
        public virtual void OnSetBreakpoint()
        {
            DebugServiceGlobal.DebugOutput("SetBreakpoint:");
            this.ramReader.stopReadNext = true;
            this.ramReader.stopReadData.Wait(200);
            DebugServiceGlobal.DebugOutput("stopReadData");
            CmdSetBreakpoint.SendForAck();
        }
        /// <summary>
        /// Runs to main's first listed line through OnRunToLine. It throws when no function is
        /// named main, and does nothing when main has no lines.
        /// </summary>
        protected internal virtual void RunToMainEntry()
        {
            if(server.FunctionsDictionary.ContainsKey("main"))
            {
                FunctionItem func= server.FunctionsDictionary["main"];
                if (func.LineNumList.Count > 0)
                {
                    DebugServiceGlobal.DebugOutput(string.Format("MainEntry:Target:File:{0} Line:{1}",
                        func.FilePath, func.LineNumList[0]));
                    OnRunToLine(func.FilePath, func.LineNumList[0]);
                }
            }
            else
            {
                throw new Exception("Main Entry not found");
            }
        }
        /// <summary>
        /// Blocks in a modal dialog that polls the target until it reports a stop or the user
        /// pauses it. The dialog receives the handlers subscribed at this moment, so handlers added
        /// during the wait are not called by it. The PC is read again after the dialog closes.
        /// </summary>
        protected internal virtual void WaitStop()
        {
            FormQueryMachineState queryFrom = new FormQueryMachineState();
            queryFrom.CmdAckNG=CmdAckNG;
            queryFrom.CmdAckOK=CmdAckOK;
            queryFrom.CmdPause=CmdPause;
            queryFrom.CmdQueryState=CmdQueryState;
            
            queryFrom.OnProcessorState += OnProcessorState;
            queryFrom.ShowDialog();
            queryFrom.OnProcessorState -= OnProcessorState;
            queryFrom.Dispose();
            CurrentPC=GetPC();
        }
        /// <summary>
        /// Steps to a known address if the PC has none, then raises OnUpdatePC with file, PC and
        /// line when updatePC is true. Finally it resumes the reader. A PC still unknown after that
        /// only logs a warning.
        /// </summary>
        protected internal virtual void UpdateValue(bool updatePC)
        {
            if (!server.RomAddrDictionary.ContainsKey(CurrentPC))
            {
                RunToNextKnowPosition();
            }
            if (updatePC)
            {
                if (server.RomAddrDictionary.ContainsKey(CurrentPC))
                {
                    RomAddrItem item = server.RomAddrDictionary[CurrentPC];
                    if (OnUpdatePC != null)
                        OnUpdatePC(this, new DebugUpdateValueEventArgs(item.FilePath, CurrentPC,item.LineNum));
                }
                else
                {
                    DebugServiceGlobal.WarningOutput(string.Format("PC VALUE:[{0:X4}] NOT FOUND IN TABLE", CurrentPC));
                }
            }
            // Clears the stop request before the reader is woken through startReadData.
            ramReader.stopReadNext = false;
            // Cleared before the reader wakes, so a command sent right after waits for this pass.
            ramReader.stopReadData.Reset();
            ramReader.startReadData.Set();
        }
        /// <summary>
        /// Public wrapper over the protected internal UpdateValue, for callers outside the
        /// assembly.
        /// </summary>
        public void UpdateValues(bool updatePC)
        {
            UpdateValue(updatePC);
        }
        /// <summary>
        /// Pauses the reader, sends both PC register addresses, and builds the PC from reply bytes
        /// 5 (low) and 6 (high): 0x34 and 0x12 give 0x1234. The reply is acknowledged with
        /// CmdAckOK. A value above MaxRomSize is logged and replaced; with MaxRomSize 0x1000, a
        /// read of 0x1005 returns 0x0FFF.
        /// </summary>
        protected internal virtual uint GetPC()
        {
            uint pcValue=0;
            DebugServiceGlobal.DebugOutput(string.Format("GetPC:OLD PC AT:[{0:X4}] PC_ADDR_H:[{1:X4}] PC_ADDR_L:[{2:X4}]",CurrentPC,PCAddrH,PCAddrL));
            this.ramReader.stopReadNext = true;
            this.ramReader.stopReadData.Wait(200);
            DebugServiceGlobal.DebugOutput("stopReadData");
            
            CmdReadPC.Dat[0] = (byte)(PCAddrL & 0xff);
            CmdReadPC.Dat[1] = (byte)((PCAddrL >> 8) & 0xff);
            CmdReadPC.Dat[2] = (byte)((PCAddrL >> 16) & 0xff);
            CmdReadPC.Dat[3] = (byte)((PCAddrL >> 24) & 0xff);
            CmdReadPC.Dat[4] = (byte)(PCAddrH & 0xff);
            CmdReadPC.Dat[5] = (byte)((PCAddrH >> 8) & 0xff);
            CmdReadPC.Dat[6] = (byte)((PCAddrH >> 16) & 0xff);
            CmdReadPC.Dat[7] = (byte)((PCAddrH >> 24) & 0xff);        
            CmdReadPC.SendForData();
            pcValue = (uint)(CmdReadPC.ReadBuf[6] << 8 | CmdReadPC.ReadBuf[5]);
            DebugServiceGlobal.DebugOutput(string.Format("NEW PC at:[{0:X4}]",pcValue));
            CmdAckOK.Send(false);
            if (pcValue>this.MaxRomSize)
            {
                DebugServiceGlobal.ErrorOutput(string.Format("Error:Invalid PC:[{0:X4}],PC Value Overflow", pcValue));
                pcValue = (uint)(MaxRomSize-1);
            }
            return pcValue;
        }
        /// <summary>
        /// Returns the source line for an address, or -1 when the address is not in the table.
        /// </summary>
        public virtual int GetPCLineNum(uint pcValue)
        {
            if(server.RomAddrDictionary.ContainsKey(pcValue))
            {
                return server.RomAddrDictionary[pcValue].LineNum;
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// Returns the source file for an address, or null when the address is unknown.
        /// </summary>
        public virtual string GetPCFile(uint pcValue)
        {
            if (server.RomAddrDictionary.ContainsKey(pcValue))
            {
                return server.RomAddrDictionary[pcValue].FilePath;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Maps each breakpoint to the first address of its line. Breakpoints whose file or line is
        /// missing from the tables are skipped, so the result can be shorter than the input.
        /// </summary>
        public virtual List<uint> GetBreakpointAddrs(List<Breakpoint> breakpoints)
        {
            List<uint> addrs=new List<uint>();
            for (int i = 0; i < breakpoints.Count; i++)
            {
                if(server.CfileDictionary.ContainsKey(breakpoints[i].FilePath))
                {
                    FileItem fileItem=server.CfileDictionary[breakpoints[i].FilePath];
                    if(fileItem.LinesDictionary.ContainsKey(breakpoints[i].LineNum))
                    {
                        LineItem lineItem=fileItem.LinesDictionary[breakpoints[i].LineNum];
                        addrs.Add(lineItem.RomAddrList[0]);
                    }
                }
            }
            return addrs;
        }
        /// <summary>
        /// Returns the first address of main's first line. It returns 0 when main, that line or its
        /// addresses are missing, or when the PC is already on that line. Unlike RunToMainEntry it
        /// never throws and sends nothing.
        /// </summary>
        protected internal virtual uint GetMainEntryAddr()
        {
            uint pcValue = 0;
            if (server.FunctionsDictionary.ContainsKey("main"))
            {
                FunctionItem func = server.FunctionsDictionary["main"];
                if (func.LineNumList.Count > 0)
                {
                    DebugServiceGlobal.DebugOutput(string.Format("MainEntry:Target:File:{0} Line:{1}",
                        func.FilePath, func.LineNumList[0]));
                    string filePath=func.FilePath;
                    int lineNum=func.LineNumList[0];
                    if (server.CfileDictionary.ContainsKey(filePath) &&
                            server.CfileDictionary[filePath].LinesDictionary.ContainsKey(lineNum))
                    {
                        LineItem item = server.CfileDictionary[filePath].LinesDictionary[lineNum];
                        if (item.RomAddrList.Count > 0)
                        {
                            if (!item.RomAddrList.Contains(CurrentPC))
                            {
                                pcValue = item.RomAddrList[0];                                
                            }
                        }                        
                    }                    
                }
            }
            return pcValue;
        }
    }
}
