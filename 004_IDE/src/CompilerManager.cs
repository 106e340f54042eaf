/*
 * Runs one compile. StartCompile records the project and configuration, picks a compiler from the
 * project's chip for the inferred language and output kind, and hands control to that compiler.
 * OnCompileFinished is the return path: it passes the result to that compiler and then to the
 * project, and for a successful CCS build it prints checksums. StartCompile sets CurrentCompiler
 * and CurrentProject, and OnCompileFinished reads them, so it must follow a StartCompile that
 * found a compiler. ShowMessage is the shared output channel; it is handed to the compiler through
 * its Manager field.
 */
using System;
using System.IO;
using System.Windows.Forms;
using RedirectDll;

namespace IDE
{
    /// <summary>
    /// 编译管理器
    /// </summary>
    public class CompilerManager
    {
        /// <summary>
        /// Raised only from ShowMessage, carrying the same text that goes to the IDE output.
        /// </summary>
        public event EventHandler<CompileManagerMessageEventArgs> OnCompileManagerMessage;

        /// <summary>
        /// 编译是否成功
        /// </summary>
        public bool Success { get; set; }

        public RtRedirector CommandExe { get; set; }

        /// <summary>
        /// IDE 工作路径
        /// </summary>
        public string ExecutablePath { get; private set; }

        /// <summary>
        /// 当前编译器
        /// </summary>
        public AbstractCompiler CurrentCompiler { get; private set; }

        /// <summary>
        /// 当前工程
        /// </summary>
        public Project CurrentProject { get; set; }
        /// <summary>
        /// 编译配置
        /// </summary>
        public string CompileConfiguration { get; set; }
        /// <summary>
        /// 主窗口
        /// </summary>
        public FormMain MainForm { get; set; }

        public CompilerManager()
        {
            CommandExe = new RtRedirector();
        }

        /// <summary>
        /// 输出信息到Output。
        /// </summary>
        /// <param name="msg"></param>
        public void ShowMessage(string msg)
        {
            IDEGlobal.InfoOutput(msg);
            // Without a subscriber the message still reaches IDEGlobal output; only the event is
            // skipped.
            if(OnCompileManagerMessage!=null)
            {
                OnCompileManagerMessage.Invoke(this,new CompileManagerMessageEventArgs(msg));
            }
        }

        /// <summary>
        /// 传入编译的工程，开始编译调。
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public bool StartCompile(Project project)
        {
            // A null project returns false before any state changes, so CurrentProject and
            // CurrentCompiler keep their earlier values.
            if (project == null)
            {
                return false;
            }

            // The configuration is copied onto the project first, so the project and the compiler
            // chosen below both see the same setting.
            project.Configuration = this.CompileConfiguration;
            CurrentProject = project;
            ExecutablePath = Path.GetDirectoryName(Application.ExecutablePath);
            IDEGlobal.InfoOutput("Start Compile:CurrentDirectory :" + Environment.CurrentDirectory);
            IDEGlobal.InfoOutput("Start Compile:ExecutablePath :" + ExecutablePath);

            // Reset before every compile; this method itself never sets it to true.
            Success = false;

            ShowMessage(string.Format("Project : {0}\r\n", project.ProjectPath));

            // A missing chip or a chip with an empty name sends the user to MainForm's chip
            // change, so MainForm must be set before this call.
            if (project.CurChip == null || project.CurChip.Name == null || project.CurChip.Name == "")
            {
                MainForm.DoChangeChip(project);
            }
            var langNage = project.GetDeduceLanguageType();
            // The third argument is "ccs" for CCS output and "lib" for any other output type.
            var compiler = project.CurChip.GetCompiler(
                langNage, CompileConfiguration,
                project.PrjOutputType == ProjectOutputType.CCS ? "ccs" : "lib");
            CurrentCompiler = compiler;

            if (compiler != null)//把不同的编译器分发到不同的编译器
            {
                IDEGlobal.DebugOutput(compiler.CurCompilerItemInfo.ToString());
                compiler.Manager = this;
                var args = new CompileEventArgs();
                args.CompileProject = project;
                args.Compiler = compiler;
                args.CompileConfiguration = this.CompileConfiguration;
                // The project's start handlers run before Compile, so they see the chosen compiler
                // and configuration first.
                CurrentProject.OnCompileStart(args);

                // The return value is whatever Compile returns; the finish path runs later through
                // OnCompileFinished.
                return compiler.Compile(project);
            }
            else
            {
                ShowMessage("没有找到适合的编译器，无法编译该项目");
                return false;
            }
        }

        /// <summary>
        /// 编译结束。
        /// </summary>
        /// <param name="e">编译结果。</param>
       public void OnCompileFinished(CompileEventArgs e)
        {
            // e.Compiler is overwritten with the compiler stored by StartCompile, so both handlers
            // below get that object, whatever the caller put in e.
            e.Compiler = CurrentCompiler;// first
            CurrentCompiler.OnCompileFinished(e);//second 
            CurrentProject.OnCompileFinished(e);//third

            // Checksums are printed only when the compile result is true and the project outputs
            // CCS; library builds skip this step.
            if (e.CompileResult
                && e.CompileProject.PrjOutputType == ProjectOutputType.CCS)
            {
                int userRomSize = e.CompileProject.CurChip.UserRomSize;
                // Only the first item of the tuple, the code bytes, is checksummed; the code is
                // read with the chip's user ROM size.
                byte[] binCode = CcsFile.GetCode(e.CcsPath, userRomSize).Item1;

                byte[] confBytes = CcsFile.GetChipConfigword(e.CcsPath);
                uint sum1 = IDEGlobal.CalulateChksum(binCode);
                uint sum2 = IDEGlobal.CalulateChksum(confBytes);
                // X4 sets a minimum width of four hex digits, so a sum of 0x12 prints as "0012"
                // and 0x12345 prints as "12345".
                ShowMessage(string.Format("CheckSum:{0:X4}---{1:X4}", sum1, sum2));
            }
        }
    }
}
