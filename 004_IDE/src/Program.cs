/*
 * Starts the IDE. It enables visual styles, registers the project file type with the Windows
 * shell, and refuses to run from a directory whose path has a space. It then reads the log
 * switches from the app settings, points the debug service and DebugSymbols output delegates at
 * IDEGlobal's log functions, and runs FormMain as the message loop. The file association is
 * written before the space check, so it is done even on a run that then quits.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Security.Principal;
using System.Diagnostics;
using IDE.Src;

namespace IDE
{
    static class Program
    {
        /// <summary>
        /// Static reference to the main window, assigned just before Application.Run and null until
        /// then.
        /// </summary>
        public static FormMain mainForm;
        public static bool IsDisassemblyDebuger = false;
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            SetupFileAssociated();

            // When Item1 of the HasSpace result is true, an error box is shown and Main returns
            // before any setting is read or the form is created.
            var pathResult = util.HasSpace(Path.GetDirectoryName(Application.ExecutablePath));
            if (pathResult.Item1)
            {
                MessageBox.Show("程序运行路径中有空格，无法正常运行，请将程序路径中的空格去掉后重新运行程序!", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            //初始化IDE相关的全局数据
            IDEGlobal.logEnable = AppSettingsLoader.GetProperty("log").ToLower() == "true" ? true : false;
            // Each switch is on only when its setting equals "true" ignoring case, e.g. "True" or
            // "TRUE"; any other text turns it off.
            IDEGlobal.debugLogEnable = AppSettingsLoader.GetProperty("debuglog").ToLower() == "true" ? true : false;
            IDEGlobal.errorLogEnable = AppSettingsLoader.GetProperty("errorlog").ToLower() == "true" ? true : false;
            IDEGlobal.warningLogEnable = AppSettingsLoader.GetProperty("warninglog").ToLower() == "true" ? true : false;
            IDEGlobal.infoLogEnable = AppSettingsLoader.GetProperty("infolog").ToLower() == "true" ? true : false;
            IDEGlobal.miscLogEnable = AppSettingsLoader.GetProperty("misclog").ToLower() == "true" ? true : false;

            // Wiring these delegates before FormMain is built means output raised while the form
            // is constructed already goes through IDEGlobal's log functions.
            DebugService.DebugServiceGlobal.DebugOutput = new DebugService.LogDelegate(IDEGlobal.DebugOutput);
            DebugService.DebugServiceGlobal.Log = new DebugService.LogDelegate(IDEGlobal.Log);
            DebugService.DebugServiceGlobal.ErrorOutput = new DebugService.LogDelegate(IDEGlobal.ErrorOutput);
            DebugService.DebugServiceGlobal.WarningOutput = new DebugService.LogDelegate(IDEGlobal.WarningOutput);
            DebugService.DebugServiceGlobal.InfoOutput = new DebugService.LogDelegate(IDEGlobal.InfoOutput);
            DebugService.DebugServiceGlobal.MiscMessageOutput = new DebugService.LogDelegate(IDEGlobal.MiscMessageOutput);
            DebugSymbols.SMGlobal.ErrorOutput = IDEGlobal.ErrorOutput;

            mainForm = new FormMain();
            Application.Run(mainForm);
        }

        private static void SetupFileAssociated()
        {
            string iconPath = Path.GetDirectoryName(Application.ExecutablePath) ;      //图标文件目录
            RegistryKey regKey = null;

            string typeName = Project.REGISTRY_KEY_VALUE;
            string keyName = Project.REGISTRY_KEY_NAME;

            bool createNewAssociation = true;

            //判断是否已经关联了IDE，并且是否是当前IDE
            try
            {
                // Outcome of this probe: no key means create; a key whose executer value equals
                // this executable path means keep; any other key is deleted with all its subkeys
                // and recreated.
                regKey = Registry.ClassesRoot.OpenSubKey(keyName);
                if (regKey == null)
                {//找不到
                    createNewAssociation = true;
                }
                else if (regKey.GetValue("executer").ToString() == Application.ExecutablePath)
                {//已经关联了
                    createNewAssociation = false;
                }
                else
                {//要清除原关联，并创建新关联
                    Registry.ClassesRoot.DeleteSubKeyTree(keyName);
                    createNewAssociation = true;
                }
            }
            catch (Exception e)
            {
                // Any failure in the probe, including a key with no executer value (GetValue then
                // returns null and ToString throws), still leads to an attempt to write a fresh
                // association.
                createNewAssociation = true;
                IDEGlobal.ErrorOutput("File Associated Exception:" + e.Message + e.StackTrace);
            }

            //创建新关联
            if (createNewAssociation)
            {
                try
                {

                    RegistryKey registryKey = Registry.ClassesRoot.CreateSubKey(keyName);
                    // The executer value is what the probe above compares against on the next
                    // start.
                    registryKey.SetValue("executer", Application.ExecutablePath);//记录协议关联的文件路径

                    // Icon reference in file,index form: icon 0 of the .ico file next to the
                    // executable.
                    registryKey.CreateSubKey("DefaultIcon").SetValue("", iconPath + "\\HS-IDE-Sword0.ico,0");
                    registryKey.SetValue("", typeName);
                    // %1 is replaced by the shell with the path of the opened file; the quotes keep a
                    // path with spaces one argument.
                    registryKey.CreateSubKey("Shell").CreateSubKey("Open").CreateSubKey("Command").SetValue("", "\"" + Application.ExecutablePath + "\" \"%1\"");

                    //关联文件类型
                    typeName = Project.PRJ_EXT;
                    keyName = Project.REGISTRY_KEY_NAME;
                    // The extension key's default value names the class key written above, which
                    // ties the extension to that icon and open command.
                    RegistryKey key = Registry.ClassesRoot.CreateSubKey(typeName);
                    key.SetValue("", keyName);
                    // SHCNE_ASSOCCHANGED tells the shell that associations changed so it refreshes
                    // file icons.
                    Win32API.SHChangeNotify(Win32API.SHCNE_ASSOCCHANGED, 0, IntPtr.Zero, IntPtr.Zero);
                }
                catch (Exception e)
                {
                    // Registry write failures are only logged; the IDE still starts.
                    IDEGlobal.ErrorOutput("File Associated Registry Exception:" + e.Message + e.StackTrace);
                }
            }
        }
    }
}
