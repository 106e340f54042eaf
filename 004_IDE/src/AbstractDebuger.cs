/*
 * Base class for a hardware debugger session over USB. StartDebug runs the configured pre-debug
 * commands and downloads code and the configuration word to the device through DownLoad. It then
 * wires the actuator to the chip and to this class's update handlers, raises OnDebugStart, runs
 * the post-debug commands and resets the target. While debugging, memory reads reported by the
 * actuator are unpacked into Data and passed on to listeners, and run and step operations go
 * straight to the actuator. DebugerActuator and Symbols are assigned only through protected
 * setters, so a derived class must set them before StartDebug.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;

using DebugSymbols;
using DebugService;
using IDE.Src;
using RedirectDll;

namespace IDE
{
    public abstract class AbstractDebuger
    {
        /// <summary>
        /// Set true only after a successful download and actuator setup in StartDebug, and false in
        /// ExitDebug; ExitDebug does nothing while it is false, so a second exit call has no
        /// effect.
        /// </summary>
        public bool Debugging
        {
            get;
            protected set;
        }
        /// <summary>
        /// Created in the constructor; its ActiviteSimsulator.CodeFirst flag decides whether
        /// DownLoad sends the code or the configuration word first.
        /// </summary>
        public DebugDevice CurDevice { get; set; }

        public DebugerDisassembly DisassemblyDebuger { get; protected set; }
        public IDebuger DebugerActuator { get; protected set; }
        public SymbolManager Symbols { get; protected set; }
        
        /// <summary>
        /// 当前编译配置
        /// </summary>
        public string CompileConfiguration { get; set; }
        public DebugerInfo CurDebugerInfo { get; set; }
        public FormMain MainForm { get; set; }
        /// <summary>
        /// Copied from the chip at each StartDebug, after the project's OnDebugStart hook has run.
        /// </summary>
        public uint[] MachCodes { get; set; }
        public Project DebugProject { get; protected set; }

        /// <summary>
        /// 调试时每个存储器的值
        /// </summary>
        public uint[] Data { get; protected set; }
        /// <summary>
        /// 上一个调试时值，用于比较前后差异
        /// </summary>
        public uint[] OldData { get; protected set; }
        /// <summary>
        /// PC内存的原始值
        /// </summary>
        public uint PCValue { get; set; }
        /// <summary>
        /// Number of entries in Data and OldData (0x80000 = 524288). Device addresses written by
        /// Debuger_OnUpdateValue index straight into these arrays, one byte value per entry.
        /// </summary>
        public const int MAX_RAM_SIZE = 0x80000;  //内存

        #region 事件定义

        /// <summary>
        /// Each event is raised only when a handler is attached. OnDebugStart fires after Debugging
        /// is set true, and OnDebugExit fires after it is set false.
        /// </summary>
        public EventHandler<DebugEventArgs> OnDebugStart;
        public EventHandler<DebugEventArgs> OnDebugExit;
        public EventHandler<EventArgs> OnUpdateValue;
        public EventHandler<DebugUpdateValueEventArgs> OnUpdatePcValue;

        #endregion

        #region construction

        /// <summary>
        /// Allocates both memory images up front, so Data and OldData are never null, even before a
        /// session starts.
        /// </summary>
        public AbstractDebuger()
        {
            CurDevice = new DebugDevice();
            Data = new uint[MAX_RAM_SIZE];
            OldData = new uint[MAX_RAM_SIZE];
        }
        #endregion

        #region Base
        /// <summary>
        /// 设置调试工程
        /// </summary>
        /// <param name="prj"></param>
        public void SetDebugProject(Project prj)
        {
            // A null project is rejected here because StartDebug and DownLoad use DebugProject
            // without a null check.
            if (prj == null)
            {
                throw new Exception("当前项目为空");
            }

            DebugProject = prj;
        }

        /// <summary>
        /// Relays the actuator's PC update to this class's subscribers, keeping the original
        /// sender.
        /// </summary>
        protected void Debuger_OnUpdatePC(object sender, DebugUpdateValueEventArgs e)
        {
            if (OnUpdatePcValue != null)
            {
                OnUpdatePcValue(sender, e);
            }
        }

        /// <summary>
        /// Handles a memory-read completion. For each read command the actuator has issued, it logs
        /// the returned bytes and copies them into Data at the destination index. It then notifies
        /// listeners and finally calls MemCopy32 on the two images.
        /// </summary>
        protected void Debuger_OnUpdateValue(object sender, EventArgs e)
        {
            List<UsbCommand> cmdList = DebugerActuator.ReadDataCommandList;
            for (int j = 0; j < cmdList.Count; j++)
            {
                // Each command's Dat header holds three little-endian 16-bit fields: read address
                // in bytes 0–1, length in bytes 2–3 and destination index in Data in bytes 4–5.
                // Example: Dat = 34 12 04 00 00 01 gives ReadAddr 0x1234, ReadLen 4 and UpdateAddr
                // 0x0100.
                int ReadAddr = (cmdList[j].Dat[1] << 8) | cmdList[j].Dat[0];
                int ReadLen = (cmdList[j].Dat[3] << 8) | cmdList[j].Dat[2];
                int UpdateAddr = (cmdList[j].Dat[5] << 8) | cmdList[j].Dat[4];
                // The format indices are out of argument order: {0} is UpdateAddr, {1} is ReadLen
                // and {2} is ReadAddr.
                IDEGlobal.DebugOutput(string.Format("Update Value:UpdateAddr[{0:X4}] ReadAddr:[{2:X4}] Len:{1}",
                        UpdateAddr, ReadLen, ReadAddr));
                string str = "Dat:";
                for (int i = 0; i < ReadLen; i++)
                {
                    // The reply payload starts at ReadBuf offset 6, so byte i of the read sits at
                    // ReadBuf[6 + i].
                    str += string.Format("[{0:X4}]:{1:X2} ", UpdateAddr + i, cmdList[j].ReadBuf[6 + i]);
                }
                IDEGlobal.DebugOutput(str);
                for (int i = 0; i < ReadLen; i++)
                {
                    // Each byte is widened into its own uint entry; with the example above,
                    // Data[0x0100..0x0103] receive ReadBuf[6..9].
                    Data[UpdateAddr + i] = cmdList[j].ReadBuf[6 + i];
                }
            }
            if (OnUpdateValue != null)
            {
                OnUpdateValue(sender, e);
            }
            // Runs only after listeners have been notified, so handlers see Data and OldData as
            // they were before this copy. The count is four times the entry count, matching the
            // four bytes of each uint.
            UsbHID.MemCopy32(OldData, 0, Data, 0, 4 * MAX_RAM_SIZE);
        }
        #endregion

        #region Operation

        /// <summary>
        /// Order matters here. Pre-debug commands finish before download, and the actuator is
        /// configured and subscribed before Debugging is set and OnDebugStart is raised. Post-debug
        /// commands run only after a successful download, and Reset ends the sequence.
        /// </summary>
        public virtual void StartDebug()
        {
            if (DebugerActuator == null)
            {
                throw new Exception("调试执行器没有创建");
            }

            ExpandableParameter exp = new ExpandableParameter(DebugProject);
            Command comm_pre;
            List<Command> cmdList = new List<Command>();


            // All before-action paths are expanded and checked before any of them runs, so one
            // missing executable stops the session without running the others.
            for (int i = 0; i < CurDebugerInfo.ActionBeforeList.Count; i++)
            {
                comm_pre = new Command();
                comm_pre.Cmd = exp.GetExpandedParameterString(CurDebugerInfo.ActionBeforeList[i].CommandPath);
                comm_pre.IgnoreErr = CurDebugerInfo.ActionBeforeList[i].IgnoreErr;
                IDEGlobal.InfoOutput("Command:" + comm_pre.Cmd);
                if (!File.Exists(comm_pre.Cmd))
                {
                    throw new Exception(string.Format("文件{0}没有找到,停止调试", comm_pre.Cmd));
                }
                comm_pre.Arguments = exp.GetExpandedParameterString(CurDebugerInfo.ActionBeforeList[i].Option);
                cmdList.Add(comm_pre);
            }
            // Runs synchronously, so download does not begin until every pre-debug command has
            // returned.
            RtRedirector.ExeCommandsSync(cmdList, MainForm.CommandExe_OnStdOutputData);

            #region 下载代码
            DebugProject.OnDebugStart(this);
            MachCodes = DebugProject.CurChip.MachCodes;
            // Longer 10-second USB timeouts cover the download; they are lowered to 5 seconds once
            // it succeeds.
            UsbHID.SetReadTimeout(10000);
            UsbHID.SetWriteTimeout(10000);
            // Byte 4 of the download command selects the supply voltage: 0 when the device-vdd
            // setting reads "5.0v" in any letter case, and 1 for any other value, including a
            // missing setting.
            Commands.CmdDownload.Dat[4] = (byte)((AppSettingsLoader.GetProperty("device-vdd").ToLower() == "5.0v") ? 0 : 1);
            // DownLoad returns false on a transfer failure but throws on a CRC mismatch, so either
            // way a failed download ends here without Debugging being set.
            if (DownLoad())
            {
                UsbHID.SetReadTimeout(5000);
                UsbHID.SetWriteTimeout(5000);

                #region 初始化调试机
                ///-----------------
                /// 设置调试设备参数
                DebugerActuator.MainWindow = MainForm;
                DebugerActuator.PCAddrL = DebugProject.CurChip.CurDebugerInfo.PCL;
                DebugerActuator.PCAddrH = DebugProject.CurChip.CurDebugerInfo.PCH;
                DebugerActuator.CallInsts = DebugProject.CurChip.CallInsts;
                DebugerActuator.RetInsts = DebugProject.CurChip.ReturnInsts;
                DebugerActuator.ResetAddr = DebugProject.CurChip.ResetAddr;
                // Removed again in ExitDebug. Without that removal, repeated sessions would stack
                // duplicate handlers on the actuator.
                DebugerActuator.OnProcessorState += DebugProject.CurChip.DebugerActuator_OnProcessorState;
                // Hook for derived classes; the base version starts symbol parsing and attaches
                // the update handlers.
                OnDebugStarting();
                #endregion 

                Debugging = true;
                Console.WriteLine("Device online");
                if (OnDebugStart != null)
                {
                    OnDebugStart(this, new DebugEventArgs());
                }
                cmdList.Clear();
                // Uses the same expansion and existence check as the before-actions, but a missing
                // file here throws after Debugging is already true.
                for (int i = 0; i < CurDebugerInfo.ActionAfterList.Count; i++)
                {
                    comm_pre = new Command();
                    comm_pre.Cmd = exp.GetExpandedParameterString(CurDebugerInfo.ActionAfterList[i].CommandPath);
                    comm_pre.IgnoreErr = CurDebugerInfo.ActionAfterList[i].IgnoreErr;
                    IDEGlobal.InfoOutput("Command:" + comm_pre.Cmd);
                    if (!File.Exists(comm_pre.Cmd))
                    {
                        throw new Exception(string.Format("文件{0}没有找到,停止调试", comm_pre.Cmd));
                    }
                    comm_pre.Arguments = exp.GetExpandedParameterString(CurDebugerInfo.ActionAfterList[i].Option);
                    cmdList.Add(comm_pre);
                }
                RtRedirector.ExeCommandsSync(cmdList, MainForm.CommandExe_OnStdOutputData);
                Reset();
            }
            else
            {
                throw new Exception("下载失败");
            }
            #endregion
        }

        /// <summary>
        /// Downloads freshly built machine code and starts the target running without entering a
        /// debug session. Debugging, the actuator and the event handlers are left untouched.
        /// </summary>
        public void StartDownLoad()
        {
            UsbHID.SetReadTimeout(10000);
            UsbHID.SetWriteTimeout(10000);
            // Machine code is generated from the project here, before the download starts.
            DebugProject.CurChip.MakeMachCodes(DebugProject);
            if (DownLoad())
            {
                UsbHID.SetReadTimeout(5000);
                UsbHID.SetWriteTimeout(5000);

                // Resets and then runs the target, each step waiting for the device's
                // acknowledgement, so the new code executes from reset.
                Commands.CmdReset.SendForAck();
                Commands.CmdRun.SendForAck();
            }
            else
            {
                throw new Exception("下载失败");
            }
        }

        /// <summary>
        /// Reverses StartDebug: it unsubscribes the actuator handlers, clears Debugging, notifies
        /// listeners, detaches the chip's processor-state handler and lets the project finish.
        /// </summary>
        public virtual void ExitDebug()
        {
            if (Debugging)
            {
                OnDebugExiting();
                Debugging = false;
                Console.WriteLine("Device offline");
                if (OnDebugExit != null)
                {
                    OnDebugExit(this, new DebugEventArgs());
                }
                DebugerActuator.OnProcessorState -= DebugProject.CurChip.DebugerActuator_OnProcessorState;
                if (DebugProject != null)
                {
                    DebugProject.OnDebugFinished(this);
                }
            }
        }
        protected virtual void OnDebugStarting()
        {
            // Symbols is assigned only by derived classes, so it must be set before this runs.
            this.Symbols.StartParse(DebugProject.ProjectPath);

            #region 添加调试事件
            // These are the handlers removed in OnDebugExiting; subscribing twice without an exit
            // in between would deliver each update twice.
            DebugerActuator.OnUpdatePC += Debuger_OnUpdatePC;
            DebugerActuator.OnUpdateValue += Debuger_OnUpdateValue;
            DebugerActuator.OnStartDebug();
            #endregion
        }

        protected virtual void OnDebugExiting()
        {
            #region 清除调试事件

            DebugerActuator.OnUpdatePC -= Debuger_OnUpdatePC;
            DebugerActuator.OnUpdateValue -= Debuger_OnUpdateValue;
            DebugerActuator.OnExitDebug();

            #endregion
        }

        /// <summary>
        /// These execution-control calls pass straight to the actuator; they are virtual so a
        /// derived debugger can wrap them.
        /// </summary>
        public virtual void Reset()
        {
            DebugerActuator.OnReset();
        }

        public virtual void Run()
        {
            DebugerActuator.OnRun();
        }
        public virtual void StepIn()
        {
            DebugerActuator.OnStepIn();
        }

        public virtual void StepOver()
        {
            DebugerActuator.OnStepOver();
        }

        public virtual void StepOut()
        {
            DebugerActuator.OnStepOut();
        }


        public virtual void RunToLine(string filePath, int line)
        {
            DebugerActuator.OnRunToLine(filePath, line);
        }
        #endregion

        #region Operations
        /// <summary>
        /// 执行下载
        /// </summary>
        /// <returns></returns>
        protected virtual bool DownLoad()
        {
            bool result = false;

            int crc16Calculated = 0;
            int crc16Read = 0;

            // Verification is enabled only when the download-checkdata setting reads "true" in any
            // letter case; a missing setting disables it.
            bool FgDataCheck = ((AppSettingsLoader.GetProperty("download-checkdata")).ToLower() == "true") ? true : false;

            IDEGlobal.DebugOutput("Start download........");
            // CodeFirst chooses the order: code then configuration word, or configuration word
            // then code. Both paths always write the configuration word and apply the same two CRC
            // checks.
            if (CurDevice.ActiviteSimsulator.CodeFirst)
            {
                Downloader downloader = new Downloader();
                downloader.CmdDownload = Commands.CmdDownload;
                downloader.DataCmdList = DebugProject.CurChip.DownloadDataCmdList;
                downloader.Caption = "正在下载代码......";
                result = downloader.DownLoad();
                if (result == false)
                {
                    // A transfer failure returns false to the caller; only verification failures
                    // throw.
                    return result;    //下载失败
                }

                if (FgDataCheck)
                {
                    // The expected code CRC is stored little-endian in Dat bytes 5–6 of the
                    // download command and is compared with the CRC the device acknowledged. For
                    // example, Dat[5]=0xCD and Dat[6]=0xAB give 0xABCD.
                    crc16Calculated = (downloader.CmdDownload.Dat[6] << 8) | downloader.CmdDownload.Dat[5]; //代码内容产生的crc
                    crc16Read = downloader.AckedCrc16Value;
                    if (crc16Calculated != crc16Read)
                    {
                        result = false;
                        throw new Exception("代码校验错误");
                    }
                }

                UsbCommand CmdConfigWord = DebugProject.CurChip.GetDownloadConfigWordCommand(DebugProject.ConfigValues);
                CmdConfigWord.SendForAck();  //一定要写芯片

                if (FgDataCheck)
                {
                    // Recomputes CRC16 over the command's own Dat and compares it with the
                    // little-endian value the device returned in ReadBuf bytes 5–6.
                    crc16Calculated = IDEGlobal.CalulateCRC16(CmdConfigWord.Dat, 0); //配置字内容产生的crc
                    crc16Read = (CmdConfigWord.ReadBuf[6] << 8) | CmdConfigWord.ReadBuf[5];
                    if (crc16Read != crc16Calculated)
                    {
                        result = false;
                        throw new Exception("配置字校验错误");
                    }
                }
            }
            else  //先下载配置字，再下载代码
            {
                // On this path the configuration word goes first, and a bad CRC throws before any
                // code is sent.
                UsbCommand CmdConfigWord = DebugProject.CurChip.GetDownloadConfigWordCommand(DebugProject.ConfigValues);
                CmdConfigWord.SendForAck();
                //判断配置字是否烧写成功
                if (FgDataCheck)
                {
                    crc16Calculated = IDEGlobal.CalulateCRC16(CmdConfigWord.Dat, 0); //配置字内容产生的crc
                    crc16Read = (CmdConfigWord.ReadBuf[6] << 8) | CmdConfigWord.ReadBuf[5];
                    if (crc16Read != crc16Calculated)
                    {
                        result = false;
                        throw new Exception("配置字校验错误");
                    }
                }

                Downloader downloader = new Downloader();
                downloader.CmdDownload = Commands.CmdDownload;
                downloader.DataCmdList = DebugProject.CurChip.DownloadDataCmdList;
                downloader.Caption = "正在下载代码......";
                result = downloader.DownLoad();
                if (result == false)
                {
                    return result;    //下载失败
                }

                if (FgDataCheck)
                {
                    crc16Calculated = (downloader.CmdDownload.Dat[6] << 8) | downloader.CmdDownload.Dat[5]; //代码内容产生的crc
                    crc16Read = downloader.AckedCrc16Value;
                    if (crc16Calculated != crc16Read)
                    {
                        result = false;
                        throw new Exception("代码校验错误");
                    }
                }
            }
            // Reaching here means the code transfer returned true and any enabled checks passed.
            return result;
        }

        public StringBuilder ReadCode()
        {
            return DebugProject.CurChip.ReadCode();
        }

        /// <summary>
        /// The base version passes only srcList to the actuator for address resolution.
        /// </summary>
        public virtual List<uint> GetBreakpointAddrs(List<DebugService.Breakpoint> srcList, List<DebugService.Breakpoint> disList)
        {
            return DebugerActuator.GetBreakpointAddrs(srcList);
        }
        #endregion
    }
}
