using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DebugService
{
    /// <summary>
    /// 单步操作执行的时机
    /// </summary>
    public enum DebugActionCycle
    {
        /// <summary>
        /// Whether a step action runs before or after the single-step command is executed.
        /// </summary>
        BEFORE,
        AFTER
    }

    /// <summary>
    /// Contract for one emulator backend. The host UI drives it through the On* methods, and the
    /// backend reports back through the three events. It keeps its own command packets and decides
    /// how addresses map to source lines.
    /// </summary>
    public interface IDebuger
    {
        /// <summary>
        /// 当前项目的路径
        /// </summary>
        string ProjectPath
        {
            get;
            set;
        }

        /// <summary>
        /// 当前仿真器的名字
        /// </summary>
        string Name
        {
            get;
        }

        /// <summary>
        /// 硬件芯片的Rom字节数
        /// </summary>
        int MaxRomSize
        {
            get;
            set;
        }

        /// <summary>
        /// 获取当前PC的值
        /// </summary>
        uint CurrentPC
        {
            get;
            set;
        }

        /// <summary>
        /// 当前芯片复位启动的位置
        /// </summary>
        uint ResetAddr
        {
            get;
            set;
        }

        /// <summary>
        /// 界面信息
        /// </summary>
        Form MainWindow
        {
            get;
            set;
        }

        /// <summary>
        /// Ccall LCALL对应的指令
        /// </summary>
        List<InstItem> CallInsts
        {
            get;
            set;
        }

        /// <summary>
        /// Ret command
        /// </summary>
        List<InstItem> RetInsts
        {
            get;
            set;
        }

        /// <summary>
        /// 特殊指令对应的机器码
        /// </summary>
        uint[] MachCodes
        {
            get;
            set;
        }

        /// <summary>
        /// 速度改变时，测量的PC点的相对位置
        /// </summary>
        uint PCAddrL
        {
            get;
            set;
        }

        /// <summary>
        /// 速度改变时，测量的PC的结尾位置
        /// </summary>
        uint PCAddrH
        {
            get;
            set;
        }

        /// <summary>
        /// 复位命令
        /// </summary>
        UsbCommand CmdReset
        {
            get;
            set;
        }

        /// <summary>
        /// 单步调试命令
        /// </summary>
        UsbCommand CmdStep
        {
            get;
            set;
        }

        /// <summary>
        /// 运行命令
        /// </summary>
        UsbCommand CmdRun
        {
            get;
            set;
        }

        /// <summary>
        /// 读取PC命令
        /// </summary>
        UsbCommand CmdReadPC
        {
            get;
            set;
        }

        /// <summary>
        /// 写入PC命令
        /// </summary>
        UsbCommand CmdWritePC
        {
            get;
            set;
        }

        /// <summary>
        /// 运行到指定的位置命令
        /// </summary>
        UsbCommand CmdRunToAddr
        {
            get;
            set;
        }

        /// <summary>
        /// 暂停命令
        /// </summary>
        UsbCommand CmdPause
        {
            get;
            set;
        }

        /// <summary>
        /// 收到OK应答
        /// </summary>
        UsbCommand CmdAckOK
        {
            get;
            set;
        }

        /// <summary>
        /// 收到NG应答
        /// </summary>
        UsbCommand CmdAckNG
        {
            get;
            set;
        }

        /// <summary>
        /// 查询当前调试器的状态
        /// </summary>
        UsbCommand CmdQueryState
        {
            get;
            set;
        }

        /// <summary>
        /// 设置断点命令
        /// </summary>
        UsbCommand CmdSetBreakpoint
        {
            get;
            set;
        }

        /// <summary>
        /// 仿真器停止时的命令
        /// </summary>
        UsbCommand CmdOnMachineStoped
        {
            get;
            set;
        }

        /// <summary>
        /// 读取变量的命令
        /// </summary>
        List<UsbCommand> ReadDataCommandList
        {
            get;
            set;
        }

        /// <summary>
        /// 设置变量的命令
        /// </summary>
        List<UsbCommand> WriteDataCommandList
        {
            get;
            set;
        }
        
        /// <summary>
        /// 启动调试前需要执行的函数
        /// </summary>
        void OnStartDebug();

        /// <summary>
        /// 退出调试时需要执行的函数
        /// </summary>
        void OnExitDebug();

        /// <summary>
        /// 复位
        /// </summary>
        void OnReset();

        /// <summary>
        /// 全速运行
        /// </summary>
        void OnRun();

        /// <summary>
        /// 单步进入
        /// </summary>
        void OnStepIn();

        /// <summary>
        /// 单步跳过
        /// </summary>
        void OnStepOver();

        /// <summary>
        /// 单步跳出
        /// </summary>
        void OnStepOut();

        /// <summary>
        /// 运行到指定的行
        /// </summary>
        /// <param name="line"></param>
        void OnRunToLine(string filePath, int line);

        /// <summary>
        /// 获取对应的执行的行
        /// </summary>
        /// <param name="pcValue"></param>
        /// <returns></returns>
        int GetPCLineNum(uint pcValue);

        /// <summary>
        /// 获取对应的执行的文件
        /// </summary>
        /// <param name="pcValue"></param>
        /// <returns></returns>
        string GetPCFile(uint pcValue);

        /// <summary>
        /// 选中的行设置断点
        /// </summary>
        void OnSetBreakpoint();

        /// <summary>
        /// 更新各类变量的值
        /// </summary>
        void UpdateValues(bool updatePC);

        /// <summary>
        /// 仿真器定义断点的地址
        /// </summary>
        /// <returns></returns>
        List<uint> GetBreakpointAddrs(List<Breakpoint> breakpoints);

        /// <summary>
        /// 更新值事件
        /// </summary>
        event EventHandler<EventArgs> OnUpdateValue;

        /// <summary>
        /// 更新PC的值
        /// </summary>
        event EventHandler<DebugUpdateValueEventArgs> OnUpdatePC;

        /// <summary>
        /// 通知仿真器的状态改变了（运行or停止）
        /// </summary>
        event EventHandler<ProcessorStateEventArgs> OnProcessorState;
    }
}
