/*
 * Drives a microcontroller debug probe over USB from Windows Forms dialogs. UsbCommand and
 * UsbDataCommand build each outgoing package from a zero byte, two header bytes, a type byte and
 * an ID (or data type and length), followed by a payload. They hand it to UsbHID and may then read
 * the reply into ReadBuf and require an OK ack. FormDebugerAsmStepOut runs a step-out on a
 * background task: it steps the target one instruction at a time, runs a matched call through to
 * the next address, and finishes after a matched return. Before each PC read it pauses the
 * DataReader thread, which re-sends its read commands whenever startReadData is set.
 * FromDownLoadCode sends a download command and then every data package, closing itself when done.
 */
namespace DebugService
{
    using System;
    using System.Linq;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Threading;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading.Tasks;

    /// <summary>
    /// Modal step-out dialog. Showing it starts the work through FormWait_Shown, so Debuger and
    /// ramReader must be assigned before it is shown.
    /// </summary>
    public class FormDebugerAsmStepOut : Form
    {
        /// <summary>
        /// GetPC dereferences this reader on every PC read, so it must not be null once the
        /// step-out starts.
        /// </summary>
        public DataReader ramReader;

        private ManualResetEventSlim taskStoped;
        /// <summary>
        /// Written by the UI thread (Stop button) and by the task's error path, and read by both
        /// polling loops on the task; volatile lets each loop see the change at its next check.
        /// </summary>
        private volatile bool closeWindow;
        /// <summary>
        /// Incremented on every UpdateUI entry. A call from the task thread enters twice (once
        /// before marshaling, once on the UI thread), so cnt goes 0→1→2 and the bar shows 2, then
        /// 4, and so on, cycling through even values below 50.
        /// </summary>
        private int cnt;
        private IContainer components;
        private Label label1;
        private ProgressBar progressBar1;
        private Button buttonStop;
        
        public FormDebugerAsmStepOut()
        {
            InitializeComponent();
        }  
 
        public event EventHandler<ProcessorStateEventArgs> OnProcessorState;

        /// <summary>
        /// Supplies the instruction image, the call/return match tables, the USB commands and the
        /// current PC that the step-out reads and updates.
        /// </summary>
        public IDebuger Debuger { get; set; }
              
        private delegate void UpdateUI_(int value);
        /// <summary>
        /// The argument is ignored; the bar only shows cnt modulo 50 as a busy indicator. Invoke
        /// blocks the task until the UI thread has applied the value.
        /// </summary>
        private void UpdateUI(int value)
        {
            cnt++;
            if (this.InvokeRequired)
            {              
                UpdateUI_ updateUI = new UpdateUI_(UpdateUI);
                this.Invoke(updateUI, new object[] { value });
            }
            else
            {               
                this.progressBar1.Value = this.cnt % 50;
            }
        }

        /// <summary>
        ///  认为单步跳出是运行至返回地址处
        /// </summary>
        private void DoOnStepOut()
        {
            // A range of 0..50 keeps cnt % 50 inside the bar's limits, so setting Value never goes
            // out of range.
            progressBar1.Step = 1;
            progressBar1.Minimum = 0;
            progressBar1.Maximum = 50;

            taskStoped = new ManualResetEventSlim(false);
            closeWindow = false;

            // The task is created cold so that the fault continuation is attached before
            // task.Start runs it.
            Task task = new Task(this.OnStepOut);
            // A failure outside the polling loop's own catch is logged and, while the dialog is
            // still open, shown and the dialog closed, as that catch does.
            task.ContinueWith(t =>
            {
                // t.Exception is an AggregateException; its InnerException carries the message and
                // stack trace of the original failure.
                DebugServiceGlobal.ErrorOutput(t.Exception.InnerException.Message + t.Exception.InnerException.StackTrace);
                if (!this.closeWindow)
                {
                    MessageBox.Show(t.Exception.InnerException.Message, "Error",
                      MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // The continuation runs off the UI thread, so Close is marshaled with Invoke.
                    this.Invoke(new MethodInvoker(this.Close));
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
            task.Start();
        }

        /// <summary>
        ///  认为单步跳出是运行至返回地址处
        ///  OR 单步至返回取消延时指令
        /// </summary>
        private void OnStepOut()
        {
            // Each pass reads the instruction at CurrentPC and checks it first against CallInsts,
            // then RetInsts. A call is run through to the next address; a return gets one step and
            // ends the loop; anything else gets one step and ends the loop only if a subscriber
            // sets Stop. After each pass a PC at the reset address or past MaxRomSize aborts the
            // step-out.
            while (!this.closeWindow)
            {
                // MachCodes is indexed directly by the PC, one code word per address, which is why
                // the return address below is CurrentPC + 1.
                uint curInst = Debuger.MachCodes[(int)Debuger.CurrentPC];//取当前指令
                bool bFindCallInst = false;
                bool bFindRetInst = false;
                InstItem foundCallInst = null;
                InstItem foundRetInst = null;

                //匹配的指令不能马上执行，需要找到断点地址，运行到断点。
                for (int i = 0; i < Debuger.CallInsts.Count; i++)
                {
                    // An entry matches when the instruction bits selected by MaskValue equal
                    // Value. For example, mask 0xFF00 with value 0x1200 matches 0x1234 but not
                    // 0x1334.
                    if ((curInst & Debuger.CallInsts[i].MaskValue) == Debuger.CallInsts[i].Value)
                    {
                        foundCallInst = Debuger.CallInsts[i];
                        bFindCallInst = true;
                        DebugServiceGlobal.DebugOutput(string.Format("Find call inst,CurInst[{0:X4}] CallInstValue:[{1:X4}] CallInstMaskValue:[{2:X4}]", curInst, foundCallInst.Value, foundCallInst.MaskValue));
                        break;
                    }
                }

                // Both tables are scanned even after a call matched; when an instruction matches
                // both, the call branch below takes priority.
                for (int i = 0; i < Debuger.RetInsts.Count; i++)
                {
                    if ((curInst & Debuger.RetInsts[i].MaskValue) == Debuger.RetInsts[i].Value)
                    {
                        foundRetInst = Debuger.RetInsts[i];
                        bFindRetInst = true;
                        DebugServiceGlobal.DebugOutput(string.Format("Find Ret inst,CurInst[{0:X4}] RetInstValue:[{1:X4}] RetInstMaskValue:[{2:X4}]", curInst, foundRetInst.Value, foundRetInst.MaskValue));
                        break;
                    }
                }

                //如果遇到ret 运行到取消延时指令，也就是不会再遇到ret指令了，即跳出过程
                if (bFindCallInst)
                {
                    DebugServiceGlobal.DebugOutput("Find call inst in OnStepOut,this inst will be executed like stepover");
                    // For example, CurrentPC 0x01FF gives a run-to target of 0x0200.
                    uint retInstPC = Debuger.CurrentPC + 1;//src源文件环境 call 那行，PC是不变的，正好我们期望返回的地址。

                    // Addresses at or above MaxRomSize wrap to 0.
                    if (retInstPC >= Debuger.MaxRomSize)
                    {
                        DebugServiceGlobal.WarningOutput("PC Value Overflow,will set to 0");
                        retInstPC = 0;
                    }

                    DebugServiceGlobal.DebugOutput(string.Format("At Call Inst,Will run to addr:[{0:X4}]", retInstPC));

                    //绑定参数
                    Debuger.CmdRunToAddr.Dat[0] = (byte)((retInstPC >> 0) & 0xff);
                    // The target goes little-endian into Dat[0..1], so only its low 16 bits reach
                    // the probe: 0x0234 sends 0x34 then 0x02. Other Dat bytes keep whatever they
                    // last held.
                    Debuger.CmdRunToAddr.Dat[1] = (byte)((retInstPC >> 8) & 0xff);

                    //exec cmd
                    Debuger.CmdRunToAddr.SendForAck();

                    //循环等待结束
                    while (!this.closeWindow)
                    {
                        // The try sits inside the loop, so one failed poll ends the step-out
                        // through the catch instead of faulting the task.
                        try
                        {
                            //send and wait for data
                            Debuger.CmdQueryState.SendForData();

                            // Only a reply whose bytes 1–4 carry the slave headers, the query-stop
                            // type and the query-stop ack ID counts as a stop report; any other
                            // reply is treated as still running and polled again.
                            if (Debuger.CmdQueryState.ReadBuf[1] == UsbCommand.PKG_S_HEADER0
                                && Debuger.CmdQueryState.ReadBuf[2] == UsbCommand.PKG_S_HEADER1
                                && Debuger.CmdQueryState.ReadBuf[3] == UsbCommand.CMD_S_ID_PKG_TYPE_QUERY_STOP
                                && Debuger.CmdQueryState.ReadBuf[4] == UsbCommand.CMD_S_ID_ACK_QUERY_STOP)
                            {
                                // The stop report is acknowledged without waiting for the send to
                                // complete.
                                Debuger.CmdAckOK.Send(false);

                                // A fresh ProcessorState is handed to subscribers, who fill in Tip
                                // and Stop. With no subscriber, Stop stays false and polling goes
                                // on until Stop is pressed or an error occurs.
                                ProcessorStateEventArgs eState = new ProcessorStateEventArgs();
                                eState.Command = Debuger.CmdQueryState;
                                eState.State = new ProcessorState();
                                OnProcessorState?.Invoke(this, eState);

                                this.Invoke(new MethodInvoker(() => this.label1.Text = eState.State.Tip));

                                if (eState.State.Stop == true)
                                {
                                    break;
                                }
                            }

                            // Runs after every poll, whether or not a stop report arrived.
                            this.UpdateUI(0);
                        }
                        catch (Exception ex)
                        {
                            // Setting closeWindow here ends the inner and outer loops and skips
                            // the final Close; GetPC below still runs once before the task ends.
                            DebugServiceGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                            MessageBox.Show(ex.Message, "Error",
                  MessageBoxButtons.OK, MessageBoxIcon.Error);
                            this.closeWindow = true;
                            this.Invoke(new MethodInvoker(this.Close));
                        }
                    }

                    // Rereading the PC after the call returns lets the next pass classify the
                    // instruction at the return address.
                    Debuger.CurrentPC = this.GetPC();
                }
                else
                {
                    // Stepping over the matched return is what completes the step-out, so the loop
                    // ends after that single step.
                    if (bFindRetInst)
                    {
                        DebugServiceGlobal.DebugOutput("Find Reset Inst");
                        Debuger.CmdStep.SendForAck();
                        Debuger.CurrentPC = this.GetPC();
                        break;
                    }


                    // Ordinary instructions are single-stepped. The event carries CmdStep so
                    // subscribers can tell this case from the call-polling case, and any of them
                    // can end the step-out by setting Stop.
                    Debuger.CmdStep.SendForAck();
                    Debuger.CurrentPC = this.GetPC();
                    ProcessorStateEventArgs evArg = new ProcessorStateEventArgs();
                    evArg.Command = Debuger.CmdStep;
                    evArg.State = new ProcessorState();
                    OnProcessorState?.Invoke(this, evArg);

                    if (evArg.State.Stop == true)
                    {
                        break;
                    }
                }

                //复位地址 64k空间地址
                if (Debuger.CurrentPC == Debuger.ResetAddr
                    || Debuger.CurrentPC > Debuger.MaxRomSize)
                {
                    // The message box is shown from the task thread, and the loop ends after it is
                    // dismissed.
                    MessageBox.Show("程序运行到了复位地址处，跳出过程失败",
                       "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                }
                
                // One tick per pass of the outer loop, in addition to the ticks from call polling.
                this.UpdateUI(0);                
            }

            // Reached when any of the breaks fire and when closeWindow ends the loop.
            DebugServiceGlobal.WarningOutput("Stepout task finished");
            // The form closes on the UI thread on every exit from the loop, unless the Stop button
            // or an error has already closed it.
            if (!this.closeWindow)
            {
                this.Invoke(new MethodInvoker(this.Close));
            }
        }

        /// <summary>
        /// Hands the debugger's ack, pause and query commands to a modal query dialog and forwards
        /// this form's handlers to it. The += uses the delegate as it stands at that moment, so
        /// handlers added later do not reach the dialog. The PC is reread after the dialog closes.
        /// </summary>
        private void WaitStop()
        {
            FormQueryMachineState dlg = new FormQueryMachineState()
            {
                CmdAckNG = this.Debuger.CmdAckNG,
                CmdAckOK = this.Debuger.CmdAckOK,
                CmdPause = this.Debuger.CmdPause,
                CmdQueryState = this.Debuger.CmdQueryState,
            };
            dlg.OnProcessorState += this.OnProcessorState;
            dlg.ShowDialog();
            dlg.OnProcessorState -= this.OnProcessorState;
            dlg.Dispose();
            this.Debuger.CurrentPC = this.GetPC();
        }


        private uint GetPC()
        {
            uint pc = 0;

            // The background reader is told to stop after its current package, and GetPC waits at
            // most 200 ms for it before reading the PC. The wait's result is not checked. If the
            // reader is idle, stopReadNext stays set until UpdateValue clears it before waking the
            // reader for its next cycle.
            DebugServiceGlobal.DebugOutput(string.Format("GetCurrentPC:OLD PC AT:[{0:X4}]", Debuger.CurrentPC));

            //获取加载断点完成后的PC，一定要等到数据读取结束，才能继续读取
            this.ramReader.stopReadNext = true;

            //等待上一次计算执行完毕
            this.ramReader.stopReadData.Wait(200);
            DebugServiceGlobal.DebugOutput("stopReadData");

            // The PC register address goes out as PCAddrL in Dat[0..3] and PCAddrH in Dat[4..7],
            // each least significant byte first.
            Debuger.CmdReadPC.Dat[0] = (byte)((this.Debuger.PCAddrL >> 0) & 0xff);
            Debuger.CmdReadPC.Dat[1] = (byte)((this.Debuger.PCAddrL >> 8) & 0xff);
            Debuger.CmdReadPC.Dat[2] = (byte)((this.Debuger.PCAddrL >> 16) & 0xff);
            Debuger.CmdReadPC.Dat[3] = (byte)((this.Debuger.PCAddrL >> 24) & 0xff);
            Debuger.CmdReadPC.Dat[4] = (byte)((this.Debuger.PCAddrH >> 0) & 0xff);
            Debuger.CmdReadPC.Dat[5] = (byte)((this.Debuger.PCAddrH >> 8) & 0xff);
            Debuger.CmdReadPC.Dat[6] = (byte)((this.Debuger.PCAddrH >> 16) & 0xff);
            Debuger.CmdReadPC.Dat[7] = (byte)((this.Debuger.PCAddrH >> 24) & 0xff);

            Debuger.CmdReadPC.SendForData();

            // The reply holds a 16-bit PC, with the low byte in ReadBuf[5] and the high byte in
            // ReadBuf[6]: 0x34 and 0x12 give 0x1234. After this read, an OK ack is sent without
            // waiting.
            pc = ((uint)Debuger.CmdReadPC.ReadBuf[6] << 8 | Debuger.CmdReadPC.ReadBuf[5]);

            DebugServiceGlobal.DebugOutput(string.Format("NEW PC at:[{0:X4}]", pc));

            //发送结束命令
            Debuger.CmdAckOK.Send(false);

            return pc;
        }

        /// <summary>
        /// Starting from Shown means the window handle already exists when the task first calls
        /// Invoke.
        /// </summary>
        private void FormWait_Shown(object sender, EventArgs e)
        {
            DoOnStepOut();
        }

        /// <summary>
        /// closeWindow is set before Close so the task's loops stop at their next check and neither
        /// the task nor its fault continuation tries to close the form again. A USB exchange
        /// already under way still runs to its end.
        /// </summary>
        private void buttonStop_Click(object sender, EventArgs e)
        {
            DebugServiceGlobal.WarningOutput("StepOut command is stoped by user");
            closeWindow = true;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ControlBox is off, so the Stop button is the only way for the user to close the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.progressBar1 = new ProgressBar();
            this.buttonStop = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(231, 40);
            this.label1.Margin = new Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(221, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "跳出过程命令正在执行中，请稍等......";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(15, 86);
            this.progressBar1.Margin = new Padding(4);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(605, 29);
            this.progressBar1.TabIndex = 1;
            // 
            // buttonStop
            // 
            this.buttonStop.Location = new Point(271, 135);
            this.buttonStop.Margin = new Padding(4);
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.Size = new Size(94, 29);
            this.buttonStop.TabIndex = 2;
            this.buttonStop.Text = "停止";
            this.buttonStop.UseVisualStyleBackColor = true;
            this.buttonStop.Click += new EventHandler(this.buttonStop_Click);
            // 
            // FormDebugerAsmStepOut
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(635, 190);
            this.ControlBox = false;
            this.Controls.Add(this.buttonStop);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormDebugerAsmStepOut";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "跳出过程";
            this.Shown += new EventHandler(this.FormWait_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Download progress dialog. Showing it starts a task that sends CmdDownload and then each
    /// package of DataCmdList with an ack, advancing the bar once per package. CmdDownload and
    /// DataCmdList must be set beforehand; DownSuccess is true only if every send was acknowledged,
    /// and the dialog closes itself in all cases.
    /// </summary>
    class FromDownLoadCode : Form
    {
        private IContainer components;
        private ProgressBar progressBar1;

        public FromDownLoadCode()
        {
            InitializeComponent();
            // Maximum is replaced by the package count in DoShown.
            progressBar1.Step = 1;
            progressBar1.Minimum = 0;
            progressBar1.Maximum = 100;
        }
        public UsbHID Usb { get; set; }

        public bool DownSuccess { get; set; }

        public UsbCommand CmdDownload { get; set; }

        public List<UsbDataCommand> DataCmdList { get; set; }

        /// <summary>
        /// The next value for the bar; it is only incremented on the UI thread.
        /// </summary>
        int count = 0;
        private delegate void UpdateUI_(int value);
        /// <summary>
        /// Code 1 advances the bar and code 2 closes the dialog; other codes do nothing. Invoke
        /// blocks the download task until the UI thread has handled the call.
        /// </summary>
        public void UpdateUI(int value)
        {
            if (this.InvokeRequired)
            {
                UpdateUI_ delFor = new UpdateUI_(UpdateUI);
                this.Invoke(delFor, new object[] { value });
            }
            else
            {
                if (value == 1)
                {
                    // Post-increment: the first package shows 0, so with three packages the bar
                    // shows 0, 1 and 2 against a Maximum of 3.
                    this.progressBar1.Value = count++;
                }
                else if (value == 2)
                {
                    Close();
                }
            }
        }

        delegate void ShowMessageBox_(string str);

        /// <summary>
        /// Marshals the box to the UI thread; the calling task stays blocked until it is dismissed.
        /// </summary>
        public void ShowMessageBox(string str)
        {
            if (this.InvokeRequired)
            {
                ShowMessageBox_ delFor = new ShowMessageBox_(ShowMessageBox);
                this.Invoke(delFor, new object[] { str });
            }
            else
            {
                MessageBox.Show(str, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
          
        private void FromDownLoadCode_Shown(object sender, EventArgs e)
        {
            DoShown();
        }

        private void DoShown()
        {
            progressBar1.Minimum = 0;
            // An empty list gives a Maximum of 0, and the task then sends only CmdDownload.
            progressBar1.Maximum = this.DataCmdList.Count;
            Task task = new Task(DoDownload);
            task.Start();
        }

        private void DoDownload()
        {
            try
            {
                // DownSuccess is cleared first, so a failure at any point leaves it false.
                this.DownSuccess = false;

                //发送下载命令
                CmdDownload.SendForAck();

                DebugServiceGlobal.DebugOutput(string.Format("Download Data Start:Packages Count:{0}", DataCmdList.Count));
                for (int i = 0; i < DataCmdList.Count; i++)
                {
                    DebugServiceGlobal.DebugOutput(string.Format("Download Data:Package:{0}", i));
                    // SendForAck throws when the ack fails, which skips the remaining packages.
                    DataCmdList[i].SendForAck();
                    this.UpdateUI(1);
                }

                this.DownSuccess = true;
            }
            catch (Exception ex)
            {
                DebugServiceGlobal.ErrorOutput(ex.Message + ex.StackTrace);
                ShowMessageBox(ex.Message);
            }
            finally
            {
                // Runs on success and on failure, after any error box has been dismissed, so the
                // dialog always closes.
                this.UpdateUI(2);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.progressBar1 = new ProgressBar();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(15, 15);
            this.progressBar1.Margin = new Padding(4);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(815, 29);
            this.progressBar1.TabIndex = 2;
            // 
            // FromDownLoadCode
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(845, 58);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FromDownLoadCode";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "下载代码";
            this.Shown += new EventHandler(this.FromDownLoadCode_Shown);
            this.ResumeLayout(false);
        }

    }

    public class DebugEventArgs : EventArgs
    {
        public DebugActionCycle ActionCycle { get; set; }
    }


    /// <summary>
    /// The constructor takes file, PC, line in that order, unlike the property order, so arguments
    /// are easy to swap by mistake.
    /// </summary>
    public class DebugUpdateValueEventArgs : EventArgs
    { 
        public string FilePath { get; set; }
        public int Line { get; set; }
        public uint PCValue { get; set; }

        public DebugUpdateValueEventArgs(string f,uint  pc,int l)
        {
            this.FilePath = f;
            this.Line = l;
            this.PCValue = pc;
        }
    }

    /// <summary>
    /// A RAM range given by its start address and byte count.
    /// </summary>
    public class RamItem
    {
        public int StartAddr { get; set; }
        public int Size { get; set; }

        public RamItem()
        {

        }
        public RamItem(int addr, int size)
        {
            this.StartAddr = addr;
            this.Size = size;
        }
    }

    /// <summary>
    /// One entry of a call or return match table: an instruction matches when (instruction &amp;
    /// MaskValue) == Value.
    /// </summary>
    public class InstItem
    {
        public int Value;
        public int MaskValue;
        public InstItem() { }
        public InstItem(int v, int mv)
        {
            this.Value = v;
            this.MaskValue = mv;
        }
    }
    public class Breakpoint
    {
        public int LineNum { get; set; }
        public string FilePath { get; set; }

        public Breakpoint()
        { }
    }

    /// <summary>
    /// State can only be assigned inside this assembly; Command is the USB command whose result
    /// triggered the event, and handlers report back by writing into State.
    /// </summary>
    public class ProcessorStateEventArgs:EventArgs
    {
        public ProcessorState State { get; internal set; }
        public UsbCommand Command;
        public ProcessorStateEventArgs()
        {

        }

    }

    /// <summary>
    /// Mutable result that event handlers fill in: setting Stop ends the step-out loops, and Tip is
    /// shown on the step-out label.
    /// </summary>
    public class ProcessorState
    {
        public string Message { set; get; }
        public string Tip { set; get; }
        public bool Stop { set; get; }

        public ProcessorState()
        { }
    }

    /// <summary>
    /// Owns a background thread that runs one read cycle over ReadDataCommandList each time
    /// startReadData is set and raises OnUpdateValue after a complete cycle. GetPC pauses it
    /// through stopReadNext and stopReadData.
    /// </summary>
    public class DataReader
    {
        Thread readDataThread;
        /// <summary>
        /// Set to request one read cycle, and by RamReaderExit to wake the thread so it can exit.
        /// </summary>
        internal ManualResetEventSlim startReadData;
        /// <summary>
        /// Signalled whenever no read cycle is running; cleared only while a cycle is in progress.
        /// </summary>
        internal ManualResetEventSlim stopReadData;
        /// <summary>
        /// Asks the running cycle to stop after the package currently in flight; the reader clears
        /// it when it acts on it.
        /// </summary>
        internal volatile bool stopReadNext;
        internal volatile bool readDataThreadStop;

        /// <summary>
        /// Sent without waiting after every read package.
        /// </summary>
        internal UsbCommand CmdAckOK { get; set; }
        internal UsbCommand CmdAckNG { get; set; }

        /// <summary>
        /// Must be assigned before startReadData is first set, because the thread dereferences it
        /// at the start of each cycle.
        /// </summary>
        internal List<UsbCommand> ReadDataCommandList { get; set; }

        internal string Name { get; set; }
        /// <summary>
        /// Raised on the reader thread, not the UI thread.
        /// </summary>
        internal event EventHandler<EventArgs> OnUpdateValue;
        /// <summary>
        /// The thread starts at once and blocks on startReadData. stopReadData is set last so that
        /// callers waiting on it see the reader as idle right away.
        /// </summary>
        public DataReader()
        {

            readDataThreadStop = false;//线程未停止

            stopReadNext = false;

            startReadData = new ManualResetEventSlim(false);

            stopReadData = new ManualResetEventSlim(false);

            readDataThread = new Thread(new ParameterizedThreadStart(ReadData));

            readDataThread.IsBackground = true;

            readDataThread.Start(this);

            stopReadData.Set();
        }
      
        /// <summary>
        /// The flag is set before the wake-up so the thread sees it immediately after its wait. If
        /// the thread does not finish within one second, for example because it is inside a USB
        /// exchange, it is aborted and then joined without a time limit.
        /// </summary>
        internal void RamReaderExit()
        {
            this.readDataThreadStop = true;
            this.startReadData.Set();

            if (!readDataThread.Join(1000))
            {
                readDataThread.Abort();
                DebugServiceGlobal.ErrorOutput(Name+":"+"ReadData thread exit failed,will exit by force");
                this.readDataThreadStop = true;
                this.startReadData.Set();
                readDataThread.Join();
            }

            DebugServiceGlobal.DebugOutput(Name + ":" + "Ram reader exit");

        }

        /// <summary>
        /// The sender argument is the DataReader itself, passed by the constructor's Start(this).
        /// </summary>
        private void ReadData(object sender)
        {
            bool bReadOk = false;
            DataReader self = sender as DataReader;
            //读取内存热点数据，将PC压入堆栈频繁变化
            while (true)
            {
                try
                {
                    DebugServiceGlobal.DebugOutput(Name + ":" + "ReadData Waiting start event...");

                    //等待开始事件,如果开始事件被重复设置，这种情况将重新开始读取数据
                    self.startReadData.Wait();

                    //当前模式或者其他条件导致线程被触发
                    self.startReadData.Reset();
                    // Both events are reset before the cycle runs. A Set that arrives during the
                    // cycle is therefore kept and starts the next cycle at once, and GetPC's wait
                    // blocks until this cycle's finally.
                    self.stopReadData.Reset();

                    DebugServiceGlobal.DebugOutput(Name + ":" + "ReadData running");

                    //已经发送关闭线程事件
                    if (self.readDataThreadStop)
                    {
                        // Breaking out of the try still runs the finally, so stopReadData is
                        // signalled before the thread ends.
                        DebugServiceGlobal.DebugOutput(Name + ":" + "ReadData Thread Will Exit");
                        break;
                    }

                    //读取数据并更新界面
                    for (int i = 0; i < self.ReadDataCommandList.Count; i++)
                    {
                        DebugServiceGlobal.DebugOutput(Name + ":" + string.Format("Read Data:Package:{0} {1}", i, self.ReadDataCommandList[i].ExtraDat.ToString()));
                        self.ReadDataCommandList[i].SendForData();
                        self.CmdAckOK.Send(false);
                        bReadOk = true;
                        // The flag is checked only after a package's request, reply and ack have
                        // all completed, so a stop request never cuts an exchange in half.
                        // Stopping clears bReadOk, which suppresses the update event.
                        if (self.stopReadNext)
                        {
                            self.stopReadNext = false;
                            bReadOk = false;
                            DebugServiceGlobal.DebugOutput(Name + ":Read Data:Stop By COMMAND");
                            break;
                        }
                    }

                    // The event fires only when the last package finished without a stop request.
                    if (bReadOk)
                    {
                        self.OnUpdateValue?.Invoke(self, new EventArgs());
                        DebugServiceGlobal.DebugOutput(Name + ":ReadData:OnUpdateValue");
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and the thread goes back to waiting. continue still runs
                    // the finally, so the reader reports idle.
                    DebugServiceGlobal.ErrorOutput(Name + ":ReadData Thread Exception:" + ex.Message + ex.StackTrace);
                    continue;
                }
                finally
                {
                    // Signals idle on every path out of the cycle, which is what GetPC waits for.
                    self.stopReadData.Set();
                    DebugServiceGlobal.DebugOutput(Name + ":ReadData:stopReadData Event Set");
                }
            }

        }
    }

    /// <summary>
    /// CMD命令 64字节包
    /// </summary>
    public class UsbCommand
	{
		/// <summary>
		/// An outgoing command package is byte 0 = 0, two master header bytes, a type byte and an
		/// ID byte, followed by 59 payload bytes, making 64 bytes. A reply is recognised by the
		/// slave header bytes in positions 1 and 2.
		/// </summary>
		public const byte USB_CMDDAT_LEN       = 59;     //USB CMD包命令字节长度

		public const byte PKG_M_HEADER0        =76;       //USB PKG[1] Headr0
		public const byte PKG_M_HEADER1        =111;       //USB PKG[2] Headr1
		public const byte PKG_TYPE_DAT         =0;        //USB DAT Type
		public const byte PKG_TYPE_CMD         =1;        //USB CMD Type
		public const byte PKG_TYPE_ACK         =2;        //USB ACK Type

		public const byte PKG_S_HEADER0        =37;       //USB PKG[4] Headr0
		public const byte PKG_S_HEADER1        =218;       //USB PKG[5] Headr1

		/// <summary>
		/// Values found in reply byte 4 when byte 3 is PKG_TYPE_ACK.
		/// </summary>
		public const byte CMD_S_ID_OK          =1;        //USB CMD ID OK  
		public const byte CMD_S_ID_NG          =2;        //USB CMD ID NG  
		public const byte CMD_S_ID_PKG_TYPE_QUERY_STOP =0;//查询下位机目前状态CMD ID
		public const byte CMD_S_ID_ACK_QUERY_STOP      =17;//查询下位机目前状态CMD ID

		public const byte CMD_ID_ACK_OK        =1;        //USB CMD ID OK  
		public const byte CMD_ID_ACK_NG        =2;        //USB CMD ID NG  

		/// <summary>
		///  帧头和类型共5字节
		/// </summary>
		public byte Header0 { get; set; }
		/// <summary>
		/// Both header bytes default to the master headers in the constructor.
		/// </summary>
		public byte Header1 { get; set; }
		public byte CmdType { get; set; }//参考PKG_TYPE_xx

		/// <summary>
		/// Written to package byte 4.
		/// </summary>
		public byte CmdID { get; set; }//mcu内部命令定义

		/// <summary>
		/// 数据内容 USB_CMDDAT_LEN
		/// </summary>
		public byte[] Dat { get { return this._dat; } }

		/// <summary>
		/// Each reply overwrites this buffer, so callers must read it before the same command
		/// object is sent again.
		/// </summary>
		public byte[] ReadBuf { get { return this._readBuf; } }

        public string Description { get; set; }

		public object ExtraDat { get; set; }

        public List<USBErrMsg> ErrMsgs { get; set; }

		/// <summary>
		/// Callers fill this payload in place; bytes they do not rewrite keep their values from
		/// earlier sends.
		/// </summary>
		private byte[] _dat = new byte[USB_CMDDAT_LEN];

        private byte[] _readBuf = new byte[UsbHID.USB_BUF_SIZE];

        /// <summary>
        /// Serialises sends and reply reads on this one command object only; different command
        /// objects do not exclude each other. A Mutex must be released by the thread that acquired
        /// it, which both the normal and error paths do.
        /// </summary>
        protected Mutex muxSend = new Mutex();
		public UsbCommand()
		{
			this.Header0 = PKG_M_HEADER0;
			this.Header1 = PKG_M_HEADER1;
            this.ErrMsgs = new List<USBErrMsg>();
		}
        /// <summary>
        /// Chains to the default constructor so the headers and ErrMsgs are set up.
        /// </summary>
        public UsbCommand(byte cmdType,byte cmdID,string des):this()
        {
            this.CmdType = cmdType;
            this.CmdID = cmdID;
            this.Description= des;
        }

        /// <summary>
        /// Ack是否OK,成功返回true，失败返回false
        /// </summary>
        /// <param name="dat"></param>
        public bool IsAckOk(byte[] dat)
        {
            // Replies shorter than 5 bytes, or null, count as not OK.
            if (dat == null || dat.Length < 5)
            {
                return false;
            }

            if (dat[1] == PKG_S_HEADER0 && dat[2] == PKG_S_HEADER1 && dat[3] == PKG_TYPE_ACK && dat[4] == CMD_S_ID_OK)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 等待一个包的Ack OK
        /// </summary>
        public void WaitForAckOk()
        {
            // Reads the reply first. If it is not an OK ack, byte 5 is looked up in ErrMsgs and
            // the first matching entry's text is thrown; with no match, a generic failure message
            // is thrown.
            this.GetRevData();

            if (IsAckOk(this.ReadBuf) == false)
            {
                string ackMsg;
                for (int i = 0; i < ErrMsgs.Count; i++)
                {
                    if (this.ReadBuf[5] == this.ErrMsgs[i].MsgID)
                    {
                        ackMsg = DebugServiceGlobal.GetDatString(this.Description, this.ReadBuf,this.ReadBuf.Length)+":" + ErrMsgs[i].MsgText;
                        DebugServiceGlobal.ErrorOutput(ackMsg);
                        throw new Exception(ErrMsgs[i].MsgText);
                    }
                }
                ackMsg = DebugServiceGlobal.GetDatString(this.Description, this.ReadBuf, this.ReadBuf.Length) + ":" + "下位机操作失败";
                DebugServiceGlobal.ErrorOutput(ackMsg);
                throw new Exception("下位机操作失败");
            }
        }

        /// <summary>
        /// 实时数据采集
        /// </summary>
        public void StartRevData()
        {
            UsbHID.StartRevData();
        }

        /// <summary>
        /// 不发送数据
        /// </summary>
        public void GetRevData()
        {
            UsbHID.GetRevData(this.ReadBuf);
        }

        /// <summary>
        /// sync is passed straight to UsbHID.SendData, and no reply is read. A failure is logged
        /// with the header bytes and rethrown as a new Exception that names the command; the inner
        /// stack trace appears only in the log.
        /// </summary>
        public virtual void Send(bool sync =true)
        {
            string errorMsg = "";
            try
            {
                this.muxSend.WaitOne();
                byte[] buf = new byte[UsbHID.USB_BUF_SIZE];

                buf[0] = 0x00;
                buf[1] = this.Header0;
                buf[2] = this.Header1;
                buf[3] = this.CmdType;
                buf[4] = this.CmdID;

                // Captured before the payload is copied, so the error log shows only the header
                // bytes of the package.
                errorMsg = DebugServiceGlobal.GetDatString(this.Description,buf,buf.Length);

                DebugServiceGlobal.DebugOutput(string.Format("Send CMD Package:{0}",this.Description));

                UsbHID.MemCopy(buf, 5, this.Dat, 0, UsbCommand.USB_CMDDAT_LEN);

                UsbHID.SendData(buf, sync);

                this.muxSend.ReleaseMutex();
            }
            catch (Exception ex)
            {
                this.muxSend.ReleaseMutex();
                string errstring = string.Format("数据:{0} 发送失败,原因:{1} "+ex.StackTrace,Description, ex.Message);
                DebugServiceGlobal.ErrorOutput(errorMsg + ":" + errstring);
                throw new Exception(string.Format("命令:{0} 发送失败,原因:{1} ", Description, ex.Message));
            }
        }

        /// <summary>
        /// The ack is awaited while the mutex is still held, so no other send on this object can
        /// slip between the request and its reply.
        /// </summary>
        public virtual void SendForAck()
        {
            string errorMsg = "";
            try
            {
                this.muxSend.WaitOne();
                byte[] buf = new byte[UsbHID.USB_BUF_SIZE];

                buf[0] = 0x00;
                buf[1] = this.Header0;
                buf[2] = this.Header1;
                buf[3] = this.CmdType;
                buf[4] = this.CmdID;

                errorMsg = DebugServiceGlobal.GetDatString(this.Description, buf, buf.Length);

                DebugServiceGlobal.DebugOutput(string.Format("Send CMD Package:{0}", this.Description));

                UsbHID.MemCopy(buf, 5, this.Dat, 0, UsbCommand.USB_CMDDAT_LEN);

                UsbHID.SendData(buf, true);

                this.WaitForAckOk();

                this.muxSend.ReleaseMutex();
            }
            catch (Exception ex)
            {
                this.muxSend.ReleaseMutex();
                string errstring = string.Format("数据:{0} 发送失败,原因:{1} " + ex.StackTrace, Description, ex.Message);
                DebugServiceGlobal.ErrorOutput(errorMsg + ":" + errstring);
                throw new Exception(string.Format("命令:{0} 发送失败,原因:{1} ", Description, ex.Message));
            }
        }

        /// <summary>
        /// The reply is left unchecked in ReadBuf; callers inspect its bytes themselves.
        /// </summary>
        public virtual void SendForData()
        {
            string errorMsg = "";
            try
            {
                this.muxSend.WaitOne();
                byte[] buf = new byte[UsbHID.USB_BUF_SIZE];

                buf[0] = 0x00;
                buf[1] = this.Header0;
                buf[2] = this.Header1;
                buf[3] = this.CmdType;
                buf[4] = this.CmdID;

                errorMsg = DebugServiceGlobal.GetDatString(this.Description, buf, buf.Length);

                DebugServiceGlobal.DebugOutput(string.Format("Send CMD Package:{0}", this.Description));

                UsbHID.MemCopy(buf, 5, this.Dat, 0, UsbCommand.USB_CMDDAT_LEN);

                UsbHID.SendData(buf, true);
                              
                this.GetRevData();

                this.muxSend.ReleaseMutex();
            }
            catch (Exception ex)
            {
                this.muxSend.ReleaseMutex();
                string errstring = string.Format("数据:{0} 发送失败,原因:{1} " + ex.StackTrace, Description, ex.Message);
                DebugServiceGlobal.ErrorOutput(errorMsg + ":" + errstring);
                throw new Exception(string.Format("命令:{0} 发送失败,原因:{1} ", Description, ex.Message));
            }
        }
    }


    /// <summary>
    /// Descriptive payload kept in ExtraDat; DataReader logs it through ToString, so Length 16 with
    /// StartAddr 0x20 and EndAddr 0x2F reads "Length:16 StartAddr:0020 EndAddr:002F".
    /// </summary>
    public class UsbCommandExtraDatReadRam
    {
        public int Length { get; set; }

        public int StartAddr { get; set; }

        public int EndAddr { get; set; }

        public UsbCommandExtraDatReadRam()
        {
        }

        public override string ToString()
        {
            return string.Format("Length:{0} StartAddr:{1:X4} EndAddr:{2:X4}", this.Length, this.StartAddr, this.EndAddr);
        }
    }

    /// <summary>
    /// Data package layout: byte 4 carries DatType instead of CmdID and byte 5 carries DatLen, so
    /// the payload starts at byte 6 and holds 58 bytes. Its Dat hides the base array, so code that
    /// sees this object as a UsbCommand reaches the 59-byte base Dat instead.
    /// </summary>
    public class UsbDataCommand: UsbCommand
    {
        public const byte USB_DATA_LEN = 58;//USB DATA包数据字节长度
        public byte DatLen { get; set; }

        /// <summary>
        /// Written to package byte 4.
        /// </summary>
        public byte DatType { get; set; }//wait for reply DatType

        /// <summary>
        /// 数据内容 USB_DATA_LEN
        /// </summary>
        public byte[] Dat { get { return this._dat; } }

        private byte[] _dat = new byte[USB_DATA_LEN]; 

        public UsbDataCommand()
        { }

        /// <summary>
        /// CmdType is forced to the data type. CmdID is not used by this class's packages.
        /// </summary>
        public UsbDataCommand(byte type,string des) : this()
        {
            this.CmdType = UsbCommand.PKG_TYPE_DAT;
            this.DatType = type;
            this.Description = des;
        }

        /// <summary>
        /// Same flow as the base Send but with the data layout; DatLen is sent as given and not
        /// checked against the 58-byte payload.
        /// </summary>
        public override void Send(bool sync=true)
        {
            string errorMsg = "";
            try
            {
                this.muxSend.WaitOne();
                byte[] buf = new byte[UsbHID.USB_BUF_SIZE];

                buf[0] = 0x00;
                buf[1] = this.Header0;
                buf[2] = this.Header1;
                buf[3] = this.CmdType;
                buf[4] = this.DatType;
                buf[5] = this.DatLen;

                errorMsg = DebugServiceGlobal.GetDatString(this.Description, buf, buf.Length);

                DebugServiceGlobal.DebugOutput(string.Format("Send DAT Package:{0}", this.Description));

                UsbHID.MemCopy(buf, 6, this.Dat, 0, UsbDataCommand.USB_DATA_LEN);

                UsbHID.SendData(buf,sync);

                this.muxSend.ReleaseMutex();
            }
            catch (Exception ex)
            {
                this.muxSend.ReleaseMutex();
                string errstring = string.Format("数据:{0} 发送失败,原因:{1} " + ex.StackTrace, Description, ex.Message);
                DebugServiceGlobal.ErrorOutput(errorMsg+":"+errstring);
                throw new Exception(string.Format("数据:{0} 发送失败,原因:{1} ", Description, ex.Message));
            }
        }

        /// <summary>
        /// 发送后等待返回 
        /// </summary>
        public override void SendForAck()
        {
            // The ack check reuses the base WaitForAckOk, so errors are looked up in the same
            // ErrMsgs table.
            string errorMsg = "";
            try
            {
                this.muxSend.WaitOne();
                byte[] buf = new byte[UsbHID.USB_BUF_SIZE];

                buf[0] = 0x00;
                buf[1] = this.Header0;
                buf[2] = this.Header1;
                buf[3] = this.CmdType;
                buf[4] = this.DatType;
                buf[5] = this.DatLen;

                errorMsg = DebugServiceGlobal.GetDatString(this.Description, buf, buf.Length);

                DebugServiceGlobal.DebugOutput(string.Format("Send DAT Package:{0}", this.Description));

                UsbHID.MemCopy(buf, 6, this.Dat, 0, UsbDataCommand.USB_DATA_LEN);

                UsbHID.SendData(buf, true);

                this.WaitForAckOk();
                this.muxSend.ReleaseMutex();
            }
            catch (Exception ex)
            {
                this.muxSend.ReleaseMutex();
                string errstring = string.Format("数据:{0} 发送失败,原因:{1} " + ex.StackTrace, Description, ex.Message);
                DebugServiceGlobal.ErrorOutput(errorMsg + ":" + errstring);
                throw new Exception(string.Format("数据:{0} 发送失败,原因:{1} ", Description, ex.Message));
            }
        }

        public override void SendForData()
        {
            // The reply is left unchecked in ReadBuf, as in the base class.
            string errorMsg = "";
            try
            {
                this.muxSend.WaitOne();
                byte[] buf = new byte[UsbHID.USB_BUF_SIZE];

                buf[0] = 0x00;
                buf[1] = this.Header0;
                buf[2] = this.Header1;
                buf[3] = this.CmdType;
                buf[4] = this.DatType;
                buf[5] = this.DatLen;

                errorMsg = DebugServiceGlobal.GetDatString(this.Description, buf, buf.Length);

                DebugServiceGlobal.DebugOutput(string.Format("Send DAT Package:{0}", this.Description));

                UsbHID.MemCopy(buf, 6, this.Dat, 0, UsbDataCommand.USB_DATA_LEN);

                UsbHID.SendData(buf, true);

                this.GetRevData();

                this.muxSend.ReleaseMutex();
            }
            catch (Exception ex)
            {
                this.muxSend.ReleaseMutex();
                string errstring = string.Format("数据:{0} 发送失败,原因:{1} " + ex.StackTrace, Description, ex.Message);
                DebugServiceGlobal.ErrorOutput(errorMsg + ":" + errstring);
                throw new Exception(string.Format("数据:{0} 发送失败,原因:{1} ", Description, ex.Message));
            }
        }
    }

    /// <summary>
    /// Maps an error code found in reply byte 5 to the message thrown by WaitForAckOk.
    /// </summary>
    public class USBErrMsg
    {
        public int MsgID { get; set; }
        public string MsgText { get; set; }
        public USBErrMsg()
        {

        }

        public USBErrMsg(int id,string text)
        {
            this.MsgID = id;
            this.MsgText = text;
        }
    }
}
