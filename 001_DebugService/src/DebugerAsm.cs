/*
 * Drives a target processor through UsbCommand objects and maps its program counter to assembly
 * source through a DebugAsmServer built from the project's .lst file. OnStartDebug must run first,
 * since it parses the listing and creates the DataReader the other operations use. Reset, run and
 * the step operations pause that reader, send their commands and read the PC back. They then end
 * in UpdateValue, which reports the source position through OnUpdatePC and restarts the reader.
 * Stepping works per source line by counting that line's instructions, and step over runs past a
 * matched call instruction to the next address.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace DebugService
{
    /// <summary>
    /// 可以单步跳过跳过子程序
    /// </summary>
   public class DebugerAsm:IDebuger
   {
      /// <summary>
      /// 主显示窗口
      /// </summary>
      public Form MainWindow { get; set; }

      /// <summary>
      /// 项目路径
      /// </summary>
      public string ProjectPath { get; set; }

      /// <summary>
      /// 程序大小
      /// </summary>
      public int MaxRomSize { get; set; }

      /// <summary>
      /// 复位地址
      /// </summary>
      public uint ResetAddr { get; set; }

      /// <summary>
      /// 跳转指令 如call
      /// </summary>
      public List<InstItem> CallInsts { get; set; }

      /// <summary>
      /// 跳转返回指令 如ret
      /// </summary>
      public List<InstItem> RetInsts { get; set; }

      /// <summary>
      /// 汇编调试信息
      /// </summary>
      internal  DebugAsmServer server;

      /// <summary>
      /// 值读取
      /// </summary>
      public DataReader ramReader;

      /// <summary>
      /// 机器码
      /// </summary>
      public uint [] MachCodes { get; set; }

      /// <summary>
      /// Both values go out with every PC read as two little-endian 32-bit values in CmdReadPC.Dat
      /// bytes 0 to 3 and 4 to 7; PCAddrL 0x0102 sets Dat[0] to 0x02 and Dat[1] to 0x01.
      /// </summary>
      public uint PCAddrL { get; set; }
      public uint PCAddrH { get; set; }



      /// <summary>
      /// 复位命令
      /// </summary>
      public UsbCommand CmdReset { get; set; }

      /// <summary>
      /// 单步命令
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
      /// 写PC值
      /// </summary>
      public UsbCommand CmdWritePC { get; set; }

      /// <summary>
      /// 跳转到指定地址
      /// </summary>
      public UsbCommand CmdRunToAddr { get; set; }

      /// <summary>
      /// 暂停用户程序运行
      /// </summary>
      public UsbCommand CmdPause { get; set; }


      /// <summary>
      /// 返回通用确认命令
      /// </summary>
      public UsbCommand CmdAckOK { get; set; }

      /// <summary>
      /// 返回通用失败命令
      /// </summary>
      public UsbCommand CmdAckNG { get; set; }

      /// <summary>
      /// 查询命令
      /// </summary>
      public UsbCommand CmdQueryState { get; set; }


      /// <summary>
      /// 设置断点命令
      /// </summary>
      public UsbCommand CmdSetBreakpoint { get; set; }


      /// <summary>
      /// 机器状态更新命令
      /// </summary>
      public UsbCommand CmdOnMachineStoped { get; set; }

      /// <summary>
      /// 读取数据命令列表
      /// </summary>
      public List<UsbCommand> ReadDataCommandList { get; set; }

      /// <summary>
      /// 写数据命令列表
      /// </summary>
      public List<UsbCommand> WriteDataCommandList { get; set; }


      /// <summary>
      /// 用户交互
      /// </summary>
      public event EventHandler<EventArgs> OnUpdateValue;

      /// <summary>
      /// Raised from UpdateValue with the file, PC and line, and only when the PC has a listing
      /// entry.
      /// </summary>
      public event EventHandler<DebugUpdateValueEventArgs> OnUpdatePC;

      /// <summary>
      /// Raised after each single step and forwarded to the wait and step-out dialogs; a handler
      /// that sets e.State.Stop ends a stepping loop early.
      /// </summary>
      public event EventHandler<ProcessorStateEventArgs> OnProcessorState;

      
      /// <summary>
      /// 当前PC
      /// </summary>
      public uint CurrentPC { get; set; }

      public string Name
      {
         get { return "DebugerAsm"; }
      }

      /// <summary>
      /// Uses the base listing parser, which expects rows carrying ;contain:file:line.
      /// </summary>
      public DebugerAsm()
      {
         server = new DebugAsmServer();
      }

      /// <summary>
      /// The listing path is ProjectPath with its extension replaced, so "work\demo.prj" reads
      /// "work\demo.lst"; a missing file throws from the FileStream before the reader is created.
      /// CallInsts and RetInsts are checked only after parsing and reader setup, so a throw there
      /// leaves both in place.
      /// </summary>
      public virtual void OnStartDebug()
      {
         //读取ASM信息
         this.server.GenerateDebugLineList(Path.ChangeExtension(this.ProjectPath, ".lst"));

         ramReader = new DataReader();
         ramReader.OnUpdateValue += this.RamReader_OnUpdateValue;

         ramReader.CmdAckNG = this.CmdAckNG;
         ramReader.CmdAckOK = this.CmdAckOK;
         ramReader.ReadDataCommandList = this.ReadDataCommandList;
         ramReader.Name = "AsmDebuger";


         server.PrintInfo();

         if (this.CallInsts == null)
         {
            throw new Exception("CallInsts is null");
         }

         if (this.RetInsts == null)
         {
            throw new Exception("RetInsts is null");
         }
      }

      /// <summary>
      /// Forwards reader updates to OnUpdateValue subscribers, with this debugger as the sender.
      /// </summary>
      protected internal virtual void RamReader_OnUpdateValue(object sender, EventArgs e)
      {
         if (this.OnUpdateValue != null)
         {
            this.OnUpdateValue(this, e);
         }
      }
      
      /// <summary>
      /// 退出调试器时的操作
      /// </summary>
      public virtual void OnExitDebug()
      {
         // Does nothing when OnStartDebug never created the reader; otherwise stops it and
         // detaches the handler added there.
         if (this.ramReader != null)
         {
            this.ramReader.RamReaderExit();
            this.ramReader.OnUpdateValue -= this.RamReader_OnUpdateValue;
         }
      }

      /// <summary>
      /// 复位
      /// </summary>
      public virtual void OnReset()
      {
         DebugServiceGlobal.DebugOutput(string.Format("Reset:PC AT:[{0:X4}]", this.CurrentPC));
         // The pause used before commands: ask the reader to stop after its current pass and wait
         // up to 200 ms for its signal. The wait's result is not checked, so the command follows
         // either way.
         ramReader.stopReadNext = true;
         ramReader.stopReadData.Wait(200);
         DebugServiceGlobal.DebugOutput("stopReadData");

         CmdReset.SendForAck();
         // WaitStop blocks in a modal dialog until the target stops, then refreshes CurrentPC.
         WaitStop();

         UpdateValue(true);
      }

      public virtual void OnRun()
      {
         DebugServiceGlobal.DebugOutput(string.Format("Run:PC AT:[{0:X4}]", this.CurrentPC));
         ramReader.stopReadNext = true;
         ramReader.stopReadData.Wait(200);
         DebugServiceGlobal.DebugOutput("stopReadData");

         CmdRun.SendForAck();
         WaitStop();

         UpdateValue(true);
      }

      /// <summary>
      /// 单步进入
      /// </summary>
      public virtual void OnStepIn()
      {
         DebugServiceGlobal.DebugOutput(string.Format("StepIn:PC AT:[{0:X4}]", this.CurrentPC));
         ramReader.stopReadNext = true;
         ramReader.stopReadData.Wait(200);
         DebugServiceGlobal.DebugOutput("stopReadData");

         //获得PC行中的指令数目
         AsmAddrItem addrItem = this.server.GetAddrItem(this.CurrentPC);
         // Nothing is stepped when the current PC has no listing entry; UpdateValue then steps
         // until one is found.
         if (addrItem != null)
         {
            AsmLineItem lineItem = this.server.GetLineItem(addrItem.FilePath, addrItem.LineNum);
            // The step count is the number of instructions listed for the PC's source line: a line
            // with three instructions gets up to three single steps, each followed by a PC read.
            int instCount = lineItem.CodeList.Count;

            DebugServiceGlobal.DebugOutput(string.Format("Line Inst Count:{0}", instCount));

            //单步n次
            for (int i = 0; i < instCount; i++)
            {
               this.CmdStep.SendForAck();
               CurrentPC = GetPC();
               ProcessorStateEventArgs e = new ProcessorStateEventArgs();
               e.Command = CmdStep;
               e.State = new ProcessorState();

               if (this.OnProcessorState != null)
               {
                  this.OnProcessorState(this, e);
               }

               if (e.State.Stop)
               {
                  break;
               }
            }
         }

         UpdateValue(true);
      }

      /// <summary>
      /// 单步跳过
      /// </summary>
      public virtual void OnStepOver()
      {
         DebugServiceGlobal.DebugOutput(string.Format("StepOver:PC AT:[{0:X4}]", this.CurrentPC));
         ramReader.stopReadNext = true;
         ramReader.stopReadData.Wait(200);
         DebugServiceGlobal.DebugOutput("stopReadData");

         //判断当前指令是否为调用指令
         uint inst = this.MachCodes[(int)CurrentPC];
         bool isCallInst = false;

         InstItem curCallInst = null;

         // The instruction word is the MachCodes entry indexed by CurrentPC, matched by (inst &
         // MaskValue) == Value, and the first matching entry wins: mask 0xF000 with value 0x8000
         // matches 0x8123.
         for (int i = 0; i < CallInsts.Count; i++)
         {
            if ((inst & CallInsts[i].MaskValue) == CallInsts[i].Value)
            {
               curCallInst = CallInsts[i];
               isCallInst = true;
               DebugServiceGlobal.DebugOutput(string.Format("Find call inst,CurInst[{0:X4}] CallInstValue:[{1:X4}] CallInstMaskValue:[{2:X4}]",inst,curCallInst.Value,curCallInst.MaskValue));
               break;
            }
         }

         if (isCallInst)//调用指令则运行到下一地址
         {
            // The target is the address after the call, so the routine runs at full speed until
            // execution reaches that address.
            uint nextPCValue = CurrentPC + 1;

            // MaxRomSize is one past the last address, so a PC of MaxRomSize - 1 wraps to 0.
            if (nextPCValue >= MaxRomSize)
            {
               DebugServiceGlobal.WarningOutput("PC Value Overflow,will set to 0");
               nextPCValue = 0;
            }

            DebugServiceGlobal.DebugOutput(string.Format("At Call Inst,Will run to addr:[{0:X4}]", nextPCValue));

            // Only the low 16 bits of the target go out, low byte first: 0x0124 is sent as 0x24
            // then 0x01.
            CmdRunToAddr.Dat[0] = (byte)((nextPCValue) & 0xff);
            CmdRunToAddr.Dat[1] = (byte)(((nextPCValue) >> 8) & 0xff);
            CmdRunToAddr.SendForAck();
            WaitStop();
         }
         else//非调用
         {
            //获得PC行中的指令数目
            AsmAddrItem addrItem = this.server.GetAddrItem(this.CurrentPC);
            if (addrItem != null)
            {
               AsmLineItem lineItem = this.server.GetLineItem(addrItem.FilePath, addrItem.LineNum);
               int instCount = lineItem.CodeList.Count;

               DebugServiceGlobal.DebugOutput(string.Format("Line Inst Count:{0}", instCount));

               //单步n次
               for (int i = 0; i < instCount; i++)
               {
                  this.CmdStep.SendForAck();
                  CurrentPC = GetPC();
                  ProcessorStateEventArgs e = new ProcessorStateEventArgs();
                  e.Command = CmdStep;
                  e.State = new ProcessorState();

                  if (this.OnProcessorState != null)
                  {
                     this.OnProcessorState(this, e);
                  }

                  if (e.State.Stop)
                  {
                     break;
                  }
               }
            }
         }
         UpdateValue(true);
      }

      /// <summary>
      /// 跳出
      /// </summary>
      public virtual void OnStepOut()
      {
         DebugServiceGlobal.DebugOutput(string.Format("StepOut:PC AT:[{0:X4}]", this.CurrentPC));
         ramReader.stopReadNext = true;
         ramReader.stopReadData.Wait(200);
         DebugServiceGlobal.DebugOutput("stopReadData");

         // Step out is handed to a modal dialog that is given this debugger and the reader. The
         // event is attached by its current delegate value, so only subscribers present now reach
         // the dialog.
         FormDebugerAsmStepOut frm = new FormDebugerAsmStepOut();
         frm.Debuger = this;
         frm.ramReader = ramReader;

         frm.OnProcessorState += this.OnProcessorState;
         frm.ShowDialog();
         frm.OnProcessorState -= this.OnProcessorState;

         UpdateValue(true);
      }

      /// <summary>
      /// Single-steps until the PC has a listing entry. The counter rises after each step and the
      /// check is times &gt; 10, so after 11 steps without a known address a message box is shown
      /// and the method returns with the PC still unknown. A handler setting Stop ends it sooner.
      /// </summary>
      protected internal virtual void RunToNextKnowPosition()
      {
         DebugServiceGlobal.WarningOutput("Run To Next Know Position");
         int times = 0;
         while (this.server.GetAddrItem(this.CurrentPC) == null)
         {
            this.CmdStep.SendForAck();
            this.CurrentPC = this.GetPC();
            ProcessorStateEventArgs e = new ProcessorStateEventArgs();
            e.Command = CmdStep;
            e.State = new ProcessorState();

            if (this.OnProcessorState != null)
            {
               this.OnProcessorState(this, e);
            }

            if (e.State.Stop)
            {
               break;
            }
            times++;
            if(times>10)
            {
               MessageBox.Show("仿真器运行异常，请检查程序或仿真器设备", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
               return;
            }
         }
      }

      /// <summary>
      /// 运行到指定的行
      /// </summary>
      /// <param name="line"></param>
      public virtual void OnRunToLine(string filePath, int line)
      {
         DebugServiceGlobal.DebugOutput(string.Format("RunToLine:PC AT:[{0:X4}] Destination Line:File[{1}] Line:[{2}]", this.CurrentPC, filePath, line));
         ramReader.stopReadNext = true;
         ramReader.stopReadData.Wait(200);
         DebugServiceGlobal.DebugOutput("stopReadData");

         // The file must be a FileMap key. If it is but the line has no code, nothing is sent and
         // the reader, paused above, is not restarted here.
         if (this.server.FileMap.ContainsKey(filePath))
         {
            AsmLineItem lineItem = this.server.GetLineItem(filePath, line);
            if (lineItem != null)
            {
               // The target is the first address listed for the line, sent as 16 bits, low byte
               // first, as in OnStepOver.
               uint destValue = lineItem.CodeList[0].Item1;
               DebugServiceGlobal.DebugOutput(string.Format("\nTarget Line:{0}", destValue));


               //直接运行到目标指令
               CmdRunToAddr.Dat[0] = (byte)(destValue & 0xff);
               CmdRunToAddr.Dat[1] = (byte)((destValue >> 8) & 0xff);
               CmdRunToAddr.SendForAck();
               WaitStop();
               UpdateValue(true);
            }
         }
         else
         {
            DebugServiceGlobal.WarningOutput(string.Format("PC VALUE:[{0:X4}] NOT FOUND IN TABLE,File {1},Line:{2}", this.CurrentPC, filePath, line));
            // An unknown file raises an exception after the current PC is logged.
            throw new Exception(string.Format("无法运行到文件:{0} 行:{1}", filePath, line));
         }
      }

      /// <summary>
      /// Sends CmdSetBreakpoint with whatever data it already holds and does not call UpdateValue,
      /// so the reader stays paused afterwards.
      /// </summary>
      public virtual void OnSetBreakpoint()
      {
         DebugServiceGlobal.DebugOutput("SetBreakpoint:");
         ramReader.stopReadNext = true;
         ramReader.stopReadData.Wait(200);
         DebugServiceGlobal.DebugOutput("stopReadData");
         CmdSetBreakpoint.SendForAck();
      }


      /// <summary>
      /// Configures FormQueryMachineState with the pause, query and acknowledge commands and blocks
      /// until it closes; OnProcessorState subscribers present at this moment are attached for that
      /// time. The dialog is then disposed and the PC is read back from the target.
      /// </summary>
      protected internal virtual void WaitStop()
      {
         FormQueryMachineState frm = new FormQueryMachineState();
         frm.CmdAckNG = this.CmdAckNG;
         frm.CmdAckOK = this.CmdAckOK;
         frm.CmdPause = this.CmdPause;
         frm.CmdQueryState = this.CmdQueryState;
         frm.OnProcessorState += this.OnProcessorState;
         frm.ShowDialog();
         frm.OnProcessorState -= this.OnProcessorState;
         frm.Dispose();
         this.CurrentPC = GetPC();
      }

      /// <summary>
      /// 更新数据
      /// </summary>
      /// <param name="updatePC"></param>
      protected internal virtual void UpdateValue(bool updatePC)
      {
         // An unmapped PC is first stepped forward to a known address so that the position
         // reported below has a file and line.
         if (this.server.GetAddrItem(this.CurrentPC) == null)
         {
            RunToNextKnowPosition();
         }

         if (updatePC)
         {
            // If stepping did not reach a known address, only a warning is logged and OnUpdatePC
            // is not raised.
            AsmAddrItem addrItem = this.server.GetAddrItem(this.CurrentPC);
            if (addrItem != null)
            {
               if (this.OnUpdatePC != null)
               {
                  this.OnUpdatePC(this, new DebugUpdateValueEventArgs(addrItem.FilePath, CurrentPC, addrItem.LineNum));
               }
            }
            else
            {
               DebugServiceGlobal.WarningOutput(string.Format("PC VALUE:[{0:X4}] NOT FOUND IN TABLE", this.CurrentPC));
            }
         }
         //use thread to read data

         ramReader.stopReadNext = false;
         // Clearing stopReadNext before signalling lets the reader thread start a new read pass.
         // Cleared before the reader wakes, so a command sent right after waits for this pass.
         ramReader.stopReadData.Reset();
         ramReader.startReadData.Set();
      }

      /// <summary>
      /// 更新外部值
      /// </summary>
      /// <param name="updatePC"></param>
      public void UpdateValues(bool updatePC)
      {
         // Has the same effect as UpdateValue, including stepping an unmapped PC forward.
         this.UpdateValue(updatePC);
      }

      /// <summary>
      /// 读取PC值
      /// </summary>
      protected internal virtual uint GetPC()
      {
         uint pcValue = 0;
         DebugServiceGlobal.DebugOutput(string.Format("GetCurrentPC:OLD PC AT:[{0:X4}]", this.CurrentPC));
         // GetPC pauses the reader on each call too, so every step in a stepping loop waits on it
         // again.
         ramReader.stopReadNext = true;
         ramReader.stopReadData.Wait(200);
         DebugServiceGlobal.DebugOutput("stopReadData");

         CmdReadPC.Dat[0] = (byte)((PCAddrL) & 0xff);
         CmdReadPC.Dat[1] = (byte)(((PCAddrL) >> 8) & 0xff);
         CmdReadPC.Dat[2] = (byte)(((PCAddrL) >> 16) & 0xff);
         CmdReadPC.Dat[3] = (byte)(((PCAddrL) >> 24) & 0xff);
         CmdReadPC.Dat[4] = (byte)((PCAddrH) & 0xff);
         CmdReadPC.Dat[5] = (byte)(((PCAddrH) >> 8) & 0xff);
         CmdReadPC.Dat[6] = (byte)(((PCAddrH) >> 16) & 0xff);
         CmdReadPC.Dat[7] = (byte)(((PCAddrH) >> 24) & 0xff);
         CmdReadPC.SendForData();
         // The PC is the 16-bit value in reply bytes 5 (low) and 6 (high): 0x34 and 0x12 give
         // 0x1234.
         pcValue = (((uint)CmdReadPC.ReadBuf[6]) << 8) | CmdReadPC.ReadBuf[5];
         DebugServiceGlobal.DebugOutput(string.Format("NEW PC at:[{0:X4}]", pcValue));
         CmdAckOK.Send(false);
         return pcValue;
      }

      /// <summary>
      /// 获得当前PC的文件行号
      /// </summary>
      public virtual int GetPCLineNum(uint pcValue)
      {
         // Returns -1 when the PC has no listing entry, after a warning is logged.
         AsmAddrItem addrItem = this.server.GetAddrItem(pcValue);
         if (addrItem != null)
         {
            return addrItem.LineNum;
         }
         else
         {
            DebugServiceGlobal.WarningOutput(string.Format("PC VALUE:[{0:X4}] NOT FOUND IN TABLE", pcValue));
         }

         return -1;
      }

      /// <summary>
      /// 获得指定PC的文件路径
      /// </summary>
      public virtual string GetPCFile(uint pcValue)
      {
         AsmAddrItem addrItem = this.server.GetAddrItem(pcValue);
         if (addrItem != null)
         {
            return addrItem.FilePath;
         }
         else
         {
            DebugServiceGlobal.WarningOutput(string.Format("PC VALUE:[{0:X4}] NOT FOUND IN TABLE", pcValue));
         }

         return null;
      }

      /// <summary>
      /// Each breakpoint on a known file and a line with code yields that line's first listed
      /// address, and the others are dropped. The result can therefore be shorter than the input,
      /// and its positions need not match the breakpoints'. Duplicate breakpoints give duplicate
      /// addresses.
      /// </summary>
      public virtual List<uint> GetBreakpointAddrs(List<Breakpoint> breakpoints)
      {
         List<uint> result = new List<uint>();
         for (int i = 0; i < breakpoints.Count; i++)
         {
            if (this.server.FileMap.ContainsKey(breakpoints[i].FilePath))
            {
               AsmLineItem lineItem = this.server.GetLineItem(breakpoints[i].FilePath, breakpoints[i].LineNum);
               if (lineItem != null)
               {
                  result.Add(lineItem.CodeList[0].Item1);
               }
            }
         }

         return result;
      }

   }
}
