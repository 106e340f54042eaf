/*
 * Drives an MCU over USB commands at the level of disassembled instructions, translating between
 * instruction addresses and listing line numbers. AddrMap maps an address to its line, and LineMap
 * maps a line to every (address, machine code) pair on it. OnStartDebug fills both maps: one
 * instruction per line in the base class, or from a .lst listing in DebugerDisassemblySn8c. Each
 * control action pauses ramReader, sends a command, usually blocks in a modal state-polling
 * dialog, and reads the PC back. It then calls UpdateValue, which reports the PC's line and lets
 * ramReader resume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DebugService
{
    /// <summary>
    /// The Cmd* commands, MachCodes, CallInsts, RetInsts, MaxRomSize and ramReader have public
    /// setters and are not assigned in this class, so they must be set before OnStartDebug and the
    /// control methods are used.
    /// </summary>
    public class DebugerDisassembly : IDebuger
    {

        /// <summary>
        /// ram数据获取类
        /// </summary>
        public DataReader ramReader;

        /// <summary>
        /// 窗口
        /// </summary>
        public System.Windows.Forms.Form MainWindow { get; set; }

        /// <summary>
        /// 工程路径
        /// </summary>
        public string ProjectPath { get; set; }

        /// <summary>
        /// 最大ROM大小
        /// </summary>
        public int MaxRomSize { get; set; }

        /// <summary>
        /// MCU的程序复位地址
        /// </summary>
        public uint ResetAddr { get; set; }

        /// <summary>
        /// 调用指令
        /// </summary>
        public List<InstItem> CallInsts { get; set; }

        /// <summary>
        /// 返回指令
        /// </summary>
        public List<InstItem> RetInsts { get; set; }


        /// <summary>
        /// 每行对应代码
        /// </summary>
        public uint[] MachCodes { get; set; }

        /// <summary>
        /// 当前PC的低位地址
        /// </summary>
        public uint PCAddrL { get; set; }

        /// <summary>
        /// 当前PC的高位地址
        /// </summary>
        public uint PCAddrH { get; set; }


        /// <summary>
        /// 复位
        /// </summary>
        public UsbCommand CmdReset { get; set; }

        /// <summary>
        /// 步入
        /// </summary>
        public UsbCommand CmdStep { get; set; }

        /// <summary>
        /// 运行
        /// </summary>
        public UsbCommand CmdRun { get; set; }

        /// <summary>
        /// 读取PC值
        /// </summary>
        public UsbCommand CmdReadPC { get; set; }

        /// <summary>
        /// 写入PC值
        /// </summary>
        public UsbCommand CmdWritePC { get; set; }

        /// <summary>
        /// 运行到
        /// </summary>
        public UsbCommand CmdRunToAddr { get; set; }

        /// <summary>
        /// 暂停命令
        /// </summary>
        public UsbCommand CmdPause { get; set; }

        /// <summary>
        /// 响应OK命令
        /// </summary>
        public UsbCommand CmdAckOK { get; set; }

        /// <summary>
        /// 响应NG命令
        /// </summary>
        public UsbCommand CmdAckNG { get; set; }

        /// <summary>
        /// 查询状态
        /// </summary>
        public UsbCommand CmdQueryState { get; set; }

        /// <summary>
        /// 设置软断点
        /// </summary>
        public UsbCommand CmdSetBreakpoint { get; set; }


        /// <summary>
        /// 单片机停止固定消息：接收到了断点信息。
        /// </summary>
        public UsbCommand CmdOnMachineStoped { get; set; }

        /// <summary>
        /// 读取的ROM的RAM的列表
        /// </summary>
        public List<UsbCommand> ReadDataCommandList { get; set; }

        /// <summary>
        /// 写入的ROM的RAM的列表
        /// </summary>
        public List<UsbCommand> WriteDataCommandList { get; set; }


        /// <summary>
        /// Relayed from ramReader by RamReader_OnUpdateValue, with this debugger as the sender.
        /// </summary>
        public event EventHandler<EventArgs> OnUpdateValue;

        /// <summary>
        /// Raised by UpdateValue with the file, PC and line of the current address.
        /// </summary>
        public event EventHandler<DebugUpdateValueEventArgs> OnUpdatePC;

        /// <summary>
        /// Raised after a single step. The handlers subscribed at that moment are also attached to
        /// each modal dialog while it is shown.
        /// </summary>
        public event EventHandler<ProcessorStateEventArgs> OnProcessorState;

        /// <summary>
        /// 根据机器码得到反汇编指令的map
        /// </summary>
        internal Dictionary<uint, AsmAddrItem> AddrMap { get; set; }

        /// <summary>
        /// 根据反汇编指令序号得到机器码的map
        /// </summary>
        internal Dictionary<uint, AsmLineItem> LineMap { get; set; }


        /// <summary>
        /// 当前PC值
        /// </summary>
        public uint CurrentPC { get => currentPC; set => currentPC = value; }

        private uint currentPC;
        public string Name { get => "DebugerDisassembly"; }

        /// <summary>
        /// Both maps start empty; OnStartDebug fills them.
        /// </summary>
        public DebugerDisassembly()
        {
            AddrMap = new Dictionary<uint, AsmAddrItem>();
            LineMap = new Dictionary<uint, AsmLineItem>();
        }

        public virtual void OnStartDebug()
        {
            DebugServiceGlobal.DebugOutput("DebugerDisassembly:OnStartDebug:");
            for (int i = 0; i < this.MachCodes.Length; i++)
            {
                AsmAddrItem item = new AsmAddrItem();
                item.Addr = (uint)i;
                item.LineNum = i + 1;
                item.MachCode = this.MachCodes[i];
                item.FilePath = null;
                this.AddrMap.Add((uint)i, item);

                AsmLineItem lineItem = new AsmLineItem();
                lineItem.FilePath = null;
                lineItem.LineNum = i + 1;
                lineItem.CodeList.Add(new Tuple<uint, uint>((uint)i, this.MachCodes[i]));
                LineMap.Add((uint)(i + 1), lineItem);
            }

            if (this.ramReader == null)
            {
                throw new Exception("DebugerDisassembly ramReader is null");
            }
            if (CallInsts == null)
            {
                throw new Exception("CallInsts is null");
            }

            if (RetInsts == null)
            {
                throw new Exception("RetInsts is null");
            }
        }

        /// <summary>
        /// Passes the reader's update event on with this debugger as the sender; OnExitDebug
        /// unsubscribes it from ramReader.
        /// </summary>
        protected internal virtual void RamReader_OnUpdateValue(object sender, EventArgs e)
        {
            if (OnUpdateValue != null)
            {
                OnUpdateValue(this, e);
            }
        }

        /// <summary>
        /// Tells the reader to exit and detaches the relay; nothing happens when ramReader is null.
        /// </summary>
        public virtual void OnExitDebug()
        {
            if (this.ramReader != null)
            {
                this.ramReader.RamReaderExit();
                this.ramReader.OnUpdateValue -= RamReader_OnUpdateValue;
            }
        }


        public virtual void OnReset()
        {
            DebugServiceGlobal.DebugOutput($"Reset:PC AT:[{this.CurrentPC:X4}]");
            // This pause handshake opens every command. stopReadNext asks the reader not to start
            // another pass, and waiting up to 200 ms on stopReadData lets a pass in progress
            // finish. The wait's result is not checked, so the command goes ahead even on timeout.
            this.ramReader.stopReadNext = true;
            this.ramReader.stopReadData.Wait(200);
            DebugServiceGlobal.DebugOutput("stopReadData");
            // After the reset is acknowledged, WaitStop blocks until the dialog closes and
            // refreshes CurrentPC; UpdateValue then reports it and resumes reading.
            this.CmdReset.SendForAck();
            this.WaitStop();
            UpdateValue(true);
        }

        public virtual void OnRun()
        {
            DebugServiceGlobal.DebugOutput($"Run:PC AT:[{this.CurrentPC:X4}]");
            this.ramReader.stopReadNext = true;
            this.ramReader.stopReadData.Wait(200);
            DebugServiceGlobal.DebugOutput("stopReadData");
            // Same sequence as reset but with the run command; the modal dialog keeps this call
            // blocked until it closes.
            this.CmdRun.SendForAck();
            this.WaitStop();
            UpdateValue(true);
        }

        public virtual void OnStepIn()
        {
            DebugServiceGlobal.DebugOutput($"StepIn:PC AT:[{this.CurrentPC:X4}]");
            this.ramReader.stopReadNext = true;
            this.ramReader.stopReadData.Wait(200);
            DebugServiceGlobal.DebugOutput("stopReadData");
            AsmAddrItem addrItem = null;
            // The step unit is a listing line: all instructions of the PC's line are executed
            // together. If the PC is not in AddrMap, no command is sent and only UpdateValue runs.
            if (AddrMap.ContainsKey(this.CurrentPC))
            {
                addrItem = AddrMap[this.CurrentPC];
            }
            if (addrItem != null)
            {
                DebugServiceGlobal.DebugOutput($"StepIn:CurrentPc[{this.CurrentPC:x4}] at line[{addrItem.LineNum:d}]");
                AsmLineItem lineItem = null;
                if (this.LineMap.ContainsKey((uint)addrItem.LineNum))
                {
                    lineItem = this.LineMap[(uint)addrItem.LineNum];
                }
                // A PC whose line has no LineMap entry returns here before UpdateValue, so no PC
                // is reported and the reader is not released.
                if (lineItem == null)
                {
                    DebugServiceGlobal.DebugOutput("OnStepIn:lineItem is null");
                    return;
                }
                var cnt = lineItem.CodeList.Count;
                // For example, a line holding addresses 0x1A2 to 0x1A4 sends 0x1A4 as Dat[0]=0xA4
                // and Dat[1]=0x01. Only the low 16 bits of an address go into the command.
                if (cnt > 1)
                {
                    //当前行是多条指令，运行到当前行最后一条指令
                    var endAddr = lineItem.CodeList[cnt - 1].Item1;
                    this.CmdRunToAddr.Dat[0] = (byte)(endAddr & 0xFF);
                    this.CmdRunToAddr.Dat[1] = (byte)((endAddr >> 8) & 0xFF);
                    this.CmdRunToAddr.SendForAck();
                    this.WaitStop();
                }
                else
                {
                    //就一条命令，stepin一下
                    this.CmdStep.SendForAck();
                    this.CurrentPC = this.GetPC();
                    ProcessorStateEventArgs eventArgs = new ProcessorStateEventArgs();
                    eventArgs.State = new ProcessorState();
                    eventArgs.Command = this.CmdStep;
                    OnProcessorState?.Invoke(this, eventArgs);
                }
            }
            UpdateValue(true);
        }

        public virtual void OnStepOver()
        {
            DebugServiceGlobal.DebugOutput($"StepOver:PC AT:[{this.CurrentPC:X4}]");
            this.ramReader.stopReadNext = true;
            this.ramReader.stopReadData.Wait(200);
            DebugServiceGlobal.DebugOutput("stopReadData");
            // MachCodes is indexed by the PC, so the PC must be below MachCodes.Length. An
            // instruction is a call when its code ANDed with an entry's MaskValue equals that
            // entry's Value, and the first matching entry in CallInsts wins.
            var curMachCode = this.MachCodes[(int)this.CurrentPC];
            bool isCallInst = false;
            InstItem macthCallInst = null;
            for (int i = 0; i < this.CallInsts.Count; i++)
            {
                if ((curMachCode & this.CallInsts[i].MaskValue) == this.CallInsts[i].Value)
                {
                    macthCallInst = this.CallInsts[i];
                    isCallInst = true;
                    DebugServiceGlobal.DebugOutput($"Find call inst,CurInst[{curMachCode:X4}] CallInstValue:[{macthCallInst.Value:X4}] CallInstMaskValue:[{macthCallInst.MaskValue:X4}]");
                    break;
                }
            }
            if (isCallInst == true )
            {
                //call inst
                var addrOfReturn = this.CurrentPC + 1;
                // An address at or past the ROM size wraps to 0.
                if (addrOfReturn >= this.MaxRomSize)
                {
                    addrOfReturn = 0;
                }
                DebugServiceGlobal.DebugOutput($"At Call Inst,Will run to addr:[{addrOfReturn:X4}]");
                this.CmdRunToAddr.Dat[0] = (byte)(addrOfReturn & 0xFF);
                this.CmdRunToAddr.Dat[1] = (byte)((addrOfReturn >> 8) & 0xFF);
                this.CmdRunToAddr.SendForAck();
                this.WaitStop();
            }
            else
            {
                // A non-call instruction is stepped exactly as in OnStepIn, one listing line at a
                // time.
                AsmAddrItem addrItem = null;
                if (AddrMap.ContainsKey(this.CurrentPC))
                {
                    addrItem = AddrMap[this.CurrentPC];
                }
                if (addrItem != null)
                {
                    DebugServiceGlobal.DebugOutput($"StepOver:CurrentPc[{this.CurrentPC:x4}] at line[{addrItem.LineNum:d}]");
                    AsmLineItem lineItem = null;
                    if (this.LineMap.ContainsKey((uint)addrItem.LineNum))
                    {
                        lineItem = this.LineMap[(uint)addrItem.LineNum];
                    }
                    if (lineItem == null)
                    {
                        DebugServiceGlobal.DebugOutput("OnStepOver:lineItem is null");
                        return;
                    }
                    var cnt = lineItem.CodeList.Count;
                    if (cnt > 1)
                    {
                        //当前行是多条指令，运行到当前行最后一条指令
                        var endAddr = lineItem.CodeList[cnt - 1].Item1;
                        this.CmdRunToAddr.Dat[0] = (byte)(endAddr & 0xFF);
                        this.CmdRunToAddr.Dat[1] = (byte)((endAddr >> 8) & 0xFF);
                        this.CmdRunToAddr.SendForAck();
                        this.WaitStop();
                    }
                    else
                    {
                        //就一条命令，stepin一下
                        this.CmdStep.SendForAck();
                        this.CurrentPC = this.GetPC();
                        ProcessorStateEventArgs eventArgs = new ProcessorStateEventArgs();
                        eventArgs.State = new ProcessorState();
                        eventArgs.Command = this.CmdStep;
                        OnProcessorState?.Invoke(this, eventArgs);
                    }
                }
            }
            UpdateValue(true);
        }

        public virtual void OnStepOut()
        {
            DebugServiceGlobal.DebugOutput($"StepOut:PC AT:[{this.CurrentPC:X4}]");
            this.ramReader.stopReadNext = true;
            this.ramReader.stopReadData.Wait(200);
            DebugServiceGlobal.DebugOutput("stopReadData");
            // Stepping out is handled by a modal FormDebugerAsmStepOut that receives this debugger
            // and the reader. OnProcessorState handlers are attached only while it is shown;
            // afterwards UpdateValue reports wherever it stopped.
            FormDebugerAsmStepOut stepOut = new FormDebugerAsmStepOut()
            {
                Debuger = this,
                ramReader = this.ramReader
            };
            stepOut.OnProcessorState += this.OnProcessorState;
            stepOut.ShowDialog();
            stepOut.OnProcessorState -= this.OnProcessorState;
            UpdateValue(true);
        }

        public virtual void OnRunToLine(string filePath, int line)
        {
            DebugServiceGlobal.DebugOutput($"RunToLine:PC AT:[{this.CurrentPC:X4}] Destination Line:File[{filePath}] Line:{line}");
            this.ramReader.stopReadNext = true;
            this.ramReader.stopReadData.Wait(200);
            DebugServiceGlobal.DebugOutput("stopReadData");
            // Only the line number selects the target; filePath appears only in the log and error
            // text. The run goes to the first instruction of the line. An unknown line throws a
            // message naming the file and line, without releasing the reader.
            if (this.LineMap.ContainsKey((uint)line))
            {
                var lineItem = LineMap[(uint)line];
                if (lineItem != null)
                {
                    var addrToRun = lineItem.CodeList[0].Item1;
                    DebugServiceGlobal.DebugOutput($"\nTarget Line:{addrToRun}");
                    //运行到目标地址
                    this.CmdRunToAddr.Dat[0] = (byte)(addrToRun & 0xFF);
                    this.CmdRunToAddr.Dat[1] = (byte)((addrToRun >> 8) & 0xFF);
                    this.CmdRunToAddr.SendForAck();
                    this.WaitStop();
                    UpdateValue(true);
                    return;
                }
            }
            else
            {
                DebugServiceGlobal.WarningOutput($"PC VALUE:[{this.CurrentPC:X4}] NOT FOUND IN TABLE,File {filePath},Line:{line}");
                throw new Exception($"无法运行到文件:{filePath} 行:{line}");
            }
        }

        protected internal virtual void WaitStop()
        {
            // The modal FormQueryMachineState, built from the ack, pause and query commands,
            // blocks the caller until it closes. Its handlers are removed and the form is disposed
            // before the PC is read again.
            FormQueryMachineState stateChecker = new FormQueryMachineState()
            {
                CmdAckNG = this.CmdAckNG,
                CmdAckOK = this.CmdAckOK,
                CmdPause = this.CmdPause,
                CmdQueryState = this.CmdQueryState
            };
            stateChecker.OnProcessorState += this.OnProcessorState;
            stateChecker.ShowDialog();
            stateChecker.OnProcessorState -= this.OnProcessorState;
            stateChecker.Dispose();
            this.CurrentPC = this.GetPC();
        }

        protected internal virtual void UpdateValue(bool updatePC)
        {
            // The PC is reported only when updatePC is true and the PC is in AddrMap; otherwise a
            // warning is logged. In every case the reader is then released.
            AsmAddrItem addrItem = null;
            if (AddrMap.ContainsKey(this.CurrentPC))
            {
                addrItem = AddrMap[this.CurrentPC];
            }
            if (updatePC)
            {
                if (addrItem != null)
                {
                    OnUpdatePC?.Invoke(this, new DebugUpdateValueEventArgs(addrItem.FilePath, this.CurrentPC, addrItem.LineNum));
                }
                else
                {
                    DebugServiceGlobal.WarningOutput($"PC VALUE:[{this.CurrentPC:X4}] NOT FOUND IN TABLE");
                }
            }
            this.ramReader.stopReadNext = false;
            // Cleared before the reader wakes, so a command sent right after waits for this pass.
            this.ramReader.stopReadData.Reset();
            this.ramReader.startReadData.Set();
        }

        /// <summary>
        /// Public wrapper so code outside the assembly can refresh the PC display and restart the
        /// reader.
        /// </summary>
        public void UpdateValues(bool updatePC)
        {
            this.UpdateValue(updatePC);
        }

        /// <summary>
        /// Reads the PC with CmdReadPC. The request carries PCAddrL in Dat[0..3] and PCAddrH in
        /// Dat[4..7], least significant byte first. Reply byte 5 is the low byte and byte 6 the
        /// high byte, so 0x34 and 0x12 give 0x1234, and the reply is acknowledged with CmdAckOK.
        /// The reader stays paused; callers resume it through UpdateValue.
        /// </summary>
        protected internal virtual uint GetPC()
        {
            uint pcValue = 0;
            DebugServiceGlobal.DebugOutput($"GetCurrentPC:OLD PC AT:[{this.CurrentPC:X4}]");
            this.ramReader.stopReadNext = true;
            this.ramReader.stopReadData.Wait(200);
            DebugServiceGlobal.DebugOutput("stopReadData");
            this.CmdReadPC.Dat[0] = (byte)(PCAddrL & 0xFF);
            this.CmdReadPC.Dat[1] = (byte)((PCAddrL >> 8) & 0xFF);
            this.CmdReadPC.Dat[2] = (byte)((PCAddrL >> 16) & 0xFF);
            this.CmdReadPC.Dat[3] = (byte)((PCAddrL >> 24) & 0xFF);
            this.CmdReadPC.Dat[4] = (byte)(PCAddrH & 0xFF);
            this.CmdReadPC.Dat[5] = (byte)((PCAddrH >> 8) & 0xFF);
            this.CmdReadPC.Dat[6] = (byte)((PCAddrH >> 16) & 0xFF);
            this.CmdReadPC.Dat[7] = (byte)((PCAddrH >> 24) & 0xFF);
            this.CmdReadPC.SendForData();
            pcValue = ((uint)this.CmdReadPC.ReadBuf[6] << 8) | this.CmdReadPC.ReadBuf[5];
            DebugServiceGlobal.DebugOutput($"NEW PC at:[{pcValue:X4}]");
            this.CmdAckOK.Send(false);

            return pcValue;
        }


        /// <summary>
        /// Pauses the reader and sends the breakpoint command; this method does not call
        /// UpdateValue, so reading stays paused.
        /// </summary>
        public virtual void OnSetBreakpoint()
        {
            DebugServiceGlobal.DebugOutput("SetBreakpoint:");
            this.ramReader.stopReadNext = true;
            this.ramReader.stopReadData.Wait(200);
            DebugServiceGlobal.DebugOutput("stopReadData");
            this.CmdSetBreakpoint.SendForAck();
        }

        public virtual int GetPCLineNum(uint pcValue)
        {
            return (int)pcValue + 1;
        }
        /// <summary>
        /// The base maps store no file path, so null is returned for every PC.
        /// </summary>
        public virtual string GetPCFile(uint pcValue)
        {
            return null;
        }

        /// <summary>
        /// 主要处理无输出行和多机器码行
        /// </summary>
        /// <param name="breakpoints"></param>
        /// <returns></returns>
        public virtual List<uint> GetBreakpointAddrs(List<Breakpoint> breakpoints)
        {
            // Each breakpoint becomes the address of the first instruction on its line, so a
            // multi-instruction line yields one address. Breakpoints on lines absent from LineMap
            // are skipped, so the result can be shorter than the input and positions need not line
            // up. Only LineNum is used.
            List<uint> addrs = new List<uint>();
            for (int i = 0; i < breakpoints.Count; i++)
            {
                if (LineMap.ContainsKey((uint)breakpoints[i].LineNum))
                {
                    AsmLineItem lineItem = LineMap[(uint)breakpoints[i].LineNum];
                    if (lineItem != null)
                    {
                        addrs.Add(lineItem.CodeList[0].Item1);
                    }
                }
            }
            return addrs;
        }

        /// <summary>
        /// Logs both maps in dictionary enumeration order; ElementAt walks from the start on each
        /// iteration.
        /// </summary>
        public virtual void PrintDebugerInfo()
        {
            DebugServiceGlobal.DebugOutput($"DebugerDisassemblySn8c AddrMap:Count:{AddrMap.Count}");
            for (int i = 0; i < AddrMap.Count; i++)
            {
                var item = AddrMap.ElementAt(i);
                DebugServiceGlobal.DebugOutput($"LineNum:{item.Value.LineNum:D4} ADDR:{item.Value.Addr:X4} ");
            }

            DebugServiceGlobal.DebugOutput($"DebugerDisassemblySn8c LineMap:Count:{LineMap.Count}");
            for (int i = 0; i < LineMap.Count; i++)
            {
                var item = LineMap.ElementAt(i);
                DebugServiceGlobal.DebugOutput($"LineNum:{item.Value.LineNum:D4} ADDRS:");
                for (int j = 0; j < item.Value.CodeList.Count; j++)
                {
                    DebugServiceGlobal.DebugOutput($"Addrs:{item.Value.CodeList[j].Item1:X4} CODE:{item.Value.CodeList[j].Item2:X4}");
                }
            }
        }
    }


    /// <summary>
    /// Variant whose maps come from the assembler's .lst listing instead of one line per address.
    /// </summary>
    public class DebugerDisassemblySn8c : DebugerDisassembly
    {
        /// <summary>
        /// Declared with new, this hides the base Name, so a reference typed as DebugerDisassembly
        /// or IDebuger still returns the base name.
        /// </summary>
        public new string Name { get => "DebugerDisassemblySn8c"; }

        public DebugerDisassemblySn8c() : base()
        {

        }

        public override void OnStartDebug()
        {
            DebugServiceGlobal.DebugOutput("DebugerDisassemblySn8c:OnStartDebug:");

            // The listing path is ProjectPath with its extension replaced by .lst. Both maps are
            // cleared first, so, unlike the base, this can be called again to rebuild them.
            DebugAsmServerSn8c server = new DebugAsmServerSn8c();
            server.GenerateDebugLineList(Path.ChangeExtension(this.ProjectPath, ".lst"));
            this.AddrMap.Clear();
            this.LineMap.Clear();

            for (int i = 0; i < server.ListFileLineList.Count; i++)
            {
                AsmListFileLineItem item = server.ListFileLineList[i];
                // For a repeated address, the later listing entry overwrites the file, line and
                // code.
                if (!this.AddrMap.ContainsKey(item.Addr))
                {
                    AsmAddrItem AddrItem = new AsmAddrItem();
                    AddrItem.Addr = item.Addr;
                    AddrItem.FilePath = item.FilePath;
                    AddrItem.LineNum = item.LineNum;
                    AddrItem.MachCode = item.MachCode;
                    this.AddrMap.Add(item.Addr, AddrItem);
                }
                else
                {
                    var AddrItem = AddrMap[item.Addr];
                    AddrItem.Addr = item.Addr;
                    AddrItem.FilePath = item.FilePath;
                    AddrItem.LineNum = item.LineNum;
                    AddrItem.MachCode = item.MachCode;
                }
            }
            for (int i = 0; i < server.ListFileLineList.Count; i++)
            {
                var item = server.ListFileLineList[i];
                if (!LineMap.ContainsKey((uint)item.LineNum))
                {
                    AsmLineItem lineItem = new AsmLineItem();
                    lineItem.FilePath = null;
                    lineItem.LineNum = item.LineNum;
                    // MachCodes is indexed by listing position, not by address, so it must have at
                    // least as many entries as the listing. A repeated line number adds its address
                    // after the earlier ones, so CodeList holds every instruction of the line.
                    lineItem.CodeList.Add(new Tuple<uint, uint>(item.Addr, MachCodes[i]));
                    LineMap.Add((uint)item.LineNum, lineItem);
                }
                else
                {
                    AsmLineItem lineItem = LineMap[(uint)item.LineNum];
                    lineItem.FilePath = null;
                    lineItem.LineNum = item.LineNum;
                    lineItem.CodeList.Add(new Tuple<uint, uint>(item.Addr, MachCodes[i]));
                }
            }

            // Only ramReader is checked here; the base checks on CallInsts and RetInsts are not
            // run by this override.
            if (this.ramReader == null)
            {
                throw new Exception("DebugerDisassemblySn8c ramReader is null");
            }
        }

        /// <summary>
        /// Returns the listing line for the address, or -1 when the address is not in AddrMap.
        /// </summary>
        public override int GetPCLineNum(uint pcValue)
        {
            DebugServiceGlobal.DebugOutput($"DebugerDisassemblySn8c:GetPCLineNum:PCVALUE:[{pcValue:X4}]");
            if (AddrMap.ContainsKey(pcValue))
            {
                return AddrMap[pcValue].LineNum;
            }
            return -1;
        }
    }
}
