using System;

namespace IDE
{
    /// <summary>
    /// Carries one text message from the compiler manager. Msg is set at construction and stays
    /// publicly settable.
    /// </summary>
    public class CompileManagerMessageEventArgs : EventArgs
    {
        public String Msg { get; set; }
        public CompileManagerMessageEventArgs(String str)
        {
            this.Msg = str;
        }
    }
    /// <summary>
    /// compilerMessageBox
    /// </summary>
    public class CompileEventArgs : EventArgs
    {
        /// <summary>
        /// Defaults to false until the raiser sets it, so an unset result reads as a failed build.
        /// </summary>
        public Boolean CompileResult { get; set; }

        /// <summary>
        /// These are plain settable properties with no defaults. Any the raiser leaves unset,
        /// including CcsPath, read as null.
        /// </summary>
        public Project CompileProject { get; set; }

        public AbstractCompiler Compiler { get; set; }

        public string CompileConfiguration { get; set; }

        /// <summary>
        /// CCS文件路径
        /// </summary>
        public string CcsPath { get; set; }
    }

    /// <summary>
    /// 代表一个编译器的抽象类
    /// </summary>
    public abstract class AbstractCompiler
    {
        /// <summary>
        /// 获得编译器的名称
        /// </summary>
        public String Name { get; protected set; }

        /// <summary>
        /// 获取或设置这个编译器的管理者
        /// </summary>
        public CompilerManager Manager { get; set; }

        /// <summary>
        /// 获取或设置现在的编译器设置组
        /// </summary>
        public IDE.Src.CompilerItemInfo CurCompilerItemInfo { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public AbstractCompiler()
        {

        }
        /// <summary>
        /// 进行编译工作
        /// </summary>
        /// <param name="project">要编译的项目</param>
        /// <returns>编译是否成功</returns>
        public abstract Boolean Compile(Project project);

        /// <summary>
        /// 从编译器编译信息中获得特定格式SRC。例子  .\Byte_Code_V3\main.c(141) LWARN #322: Numerical changed from 5 to 1 
        /// </summary>
        /// <param name="srcMsg">编译器给出的编译信息</param>
        /// <returns>[SrcPath, SrcRow, SrcColumn]</returns>
        public abstract Tuple<String, String, int> GetMessageLocation(String srcMsg);

        /// <summary>
        /// 编译完成的时候调用的方法
        /// </summary>
        /// <param name="e">事件参数</param>
        public virtual void OnCompileFinished(CompileEventArgs e)
        {

        }
    }
}
