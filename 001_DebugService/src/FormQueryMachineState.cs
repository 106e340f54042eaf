/*
 * A modal dialog that waits for the target to stop. A 100 ms timer polls the target with
 * CmdQueryState. A stop reply is acknowledged and passed to OnProcessorState handlers, and the
 * dialog closes when one sets Stop. The Stop button instead halts polling, pauses the target and
 * closes the dialog. Any exception while polling or pausing is logged, shown and ends the dialog.
 * The caller must set the four commands before ShowDialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DebugService
{
    internal class FormQueryMachineState : Form
    {
        public UsbCommand CmdQueryState { get; set; }
        public UsbCommand CmdPause { get; set; }
        public UsbCommand CmdAckOK { get; set; }
        public UsbCommand CmdAckNG { get; set; }
        public event EventHandler<ProcessorStateEventArgs> OnProcessorState;
        private Timer queryTimer;
        const int ProgressBarMaxValue = 10;

        int count = 0;

        private IContainer components = null;
        private Label label1;
        private ProgressBar progressBar1;
        private Button buttonStop;

        public FormQueryMachineState()
        {
            InitializeComponent();

            count = 0;
            progressBar1.Minimum = 0;
            progressBar1.Maximum = ProgressBarMaxValue;
            progressBar1.Step = 1;

            queryTimer = new Timer();
            queryTimer.Interval = 100;
            queryTimer.Tick += QueryTimer_Tick;
            queryTimer.Start();
        }

        /// <summary>
        /// Bytes 1-4 of the reply must match the stop header and type; any other reply is ignored,
        /// and polling continues on the next tick.
        /// </summary>
        private void QueryTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The bar cycles through 1 to 9 and then 0, since count is taken modulo 10.
                progressBar1.Value = (++count) % ProgressBarMaxValue;
                this.CmdQueryState.SendForData();
                if (CmdQueryState.ReadBuf[1] == UsbCommand.PKG_S_HEADER0 && CmdQueryState.ReadBuf[2] == UsbCommand.PKG_S_HEADER1 && CmdQueryState.ReadBuf[3] == UsbCommand.CMD_S_ID_PKG_TYPE_QUERY_STOP && CmdQueryState.ReadBuf[4] == UsbCommand.CMD_S_ID_ACK_QUERY_STOP)
                {
                    this.CmdAckOK.Send(false);
                    ProcessorStateEventArgs args = new ProcessorStateEventArgs();
                    args.Command = CmdQueryState;
                    args.State = new ProcessorState();
                    if (OnProcessorState != null)
                    {
                        OnProcessorState(this, args);
                    }
                    // Shows the tip a handler placed in the state.
                    label1.Text = args.State.Tip;
                    if (args.State.Stop)
                    {
                        this.Close();
                    }
                }
            }
            catch (Exception err)
            {
                // The timer stops first so no further tick fires while the message box is open.
                DebugServiceGlobal.ErrorOutput(err.Message + err.StackTrace);
                this.queryTimer.Stop();
                MessageBox.Show(err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.Close();
            }
        }

        /// <summary>
        /// Setting DialogResult closes the modal dialog and ends WaitStop's ShowDialog call. It is
        /// set even when the pause fails.
        /// </summary>
        private void buttonStop_Click(object sender, EventArgs e)
        {
            try
            {
                queryTimer.Stop();
                CmdPause.SendForAck();
                DebugServiceGlobal.DebugOutput("Machine stoped by user");
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception err)
            {
                DebugServiceGlobal.ErrorOutput(err.Message + err.StackTrace);
                MessageBox.Show(err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.DialogResult = DialogResult.OK;
            }
        }

        private void FormQueryMachineState_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Unhooks the tick handler and releases the timer, which also stops it.
            queryTimer.Tick -= QueryTimer_Tick;
            queryTimer.Dispose();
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
        /// Designer layout. ControlBox is false, so the Stop button is the user's only way to close
        /// the dialog.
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
            this.label1.Location = new Point(415, 41);
            this.label1.Margin = new Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(89, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "正在运行......";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(28, 78);
            this.progressBar1.Margin = new Padding(4);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(895, 29);
            this.progressBar1.TabIndex = 1;
            // 
            // buttonStop
            // 
            this.buttonStop.Location = new Point(406, 131);
            this.buttonStop.Margin = new Padding(4);
            this.buttonStop.Name = "buttonStop";
            this.buttonStop.Size = new Size(94, 29);
            this.buttonStop.TabIndex = 2;
            this.buttonStop.Text = "停止";
            this.buttonStop.UseVisualStyleBackColor = true;
            this.buttonStop.Click += new EventHandler(this.buttonStop_Click);
            // 
            // FormQueryMachineState
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(949, 176);
            this.ControlBox = false;
            this.Controls.Add(this.buttonStop);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormQueryMachineState";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "状态查询";
            this.FormClosed += new FormClosedEventHandler(this.FormQueryMachineState_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
