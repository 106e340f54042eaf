/*
 * Expands build-command templates. The constructor copies chip and project settings from a Project
 * into strings. GetExpandedParameterString puts those strings in place of the $(Name) macros, then
 * hands each remaining $name(...) call to FuncPrameterExpandParser and splices the result back in.
 * Plain macros are replaced first, so a macro inside a function's arguments reaches the parser as
 * plain text. The same Project is passed on to the parser so that GetFiles and GetFolders can list
 * the project's contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace IDE.Src
{
    public class ExpandableParameter
    {
        public Project CurProject { get; set; }

        //项目类型
        public string ChipName { get; set; } //芯片名称
        public string ChipID { get; set; } //芯片ID
        public string ChipVer { get; set; } //芯片版本
        public string CCSFileVer { get; set; } //芯片CCS文件版本
        public string RamSize { get; set; } //内存大小
        public string RamStartAddr { get; set; } //内存起始地址
        public string ResetAddr { get; set; } //芯片复位入口地址
        public string UserRomSize { get; set; } //非OTP芯片是指ROM大小，OTP芯片是指MTP大小
        public string OtpBodySize { get; set; } //OTP大小（对非OTP芯片此值无意义）

        public string ProjectType { get; set; } //输出文件类型：.lib or .ccs
        public string OutDir { get; set; } //输出目录
        public string ConfiguarationName { get; set; } //文件配置名称（Debug or Release or 自定义）
        public string ProjectPath { get; set; } //项目文件全路径名
        public string ProjectDir { get; set; } //项目文件目录名
        public string ProjectName { get; set; } //项目文件名
        public string ProjectFileName { get; set; } //项目文件主文件名
        public string ProjectFullName { get; set; } //项目文件全文件名
        public string TargetName { get; set; } //目标名（和输出文件在一个目录下）
        public string TargetDir { get; set; } //目标目录（和项目文件在一个目录下）
        public string DevEnvDir { get; set; } //开发环境目录

        public string StackLevel { get; set; }//当前芯片的软件堆栈的级数
        public string CompilerPath { get; set; } //编译器目录
        public string ConfigWord { get; set; }

        public string EntryFile { get; set; }//主文件全路径

        /// <summary>
        /// With a null project nothing is set and every property stays null.
        /// GetExpandedParameterString then removes each macro, because String.Replace treats a null
        /// replacement as empty.
        /// </summary>
        public ExpandableParameter(Project prj)
        {
            if (prj != null)
            {
                CurProject = prj;

                ChipName = CurProject.CurChip.Name;
                // The chip ID is written as uppercase hex padded to four digits, so 418 becomes
                // 01A2. The other numeric chip fields use plain decimal ToString.
                ChipID = string.Format("{0:X4}", CurProject.CurChip.ChipID);
                ChipVer = CurProject.CurChip.ChipVer.ToString();
                CCSFileVer = CurProject.CurChip.CCSFileVer.ToString();
                RamSize = CurProject.CurChip.RamSize.ToString();
                RamStartAddr = CurProject.CurChip.RamStartAddr.ToString();
                ResetAddr = CurProject.CurChip.ResetAddr.ToString();
                UserRomSize = CurProject.CurChip.UserRomSize.ToString();
                OtpBodySize = CurProject.CurChip.OtpBodySize.ToString();

                // Any output type other than LIB is reported as ccs.
                ProjectType = CurProject.PrjOutputType==ProjectOutputType.LIB ? "lib" : "ccs";
                OutDir = CurProject.OutputDir;
                ConfiguarationName = CurProject.Configuration;
                ProjectPath = CurProject.ProjectPath;
                // For a ProjectPath of D:\w\demo.prj, ProjectDir is D:\w, ProjectName is demo and
                // ProjectFileName is demo.prj. ProjectFullName and TargetName keep the full path.
                ProjectDir = System.IO.Path.GetDirectoryName(CurProject.ProjectPath);
                ProjectName = System.IO.Path.GetFileNameWithoutExtension(CurProject.ProjectPath);
                ProjectFileName = System.IO.Path.GetFileName(CurProject.ProjectPath);
                ProjectFullName = CurProject.ProjectPath;

                TargetName = CurProject.ProjectPath;
                TargetDir = CurProject.OutputDir;
                // DevEnvDir and CompilerPath both resolve to the folder that holds the running
                // executable.
                DevEnvDir = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);

                StackLevel = CurProject.CurChip.StackLevel.ToString();

                CompilerPath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);

                EntryFile = CurProject.EntryFile;
                //ConfigWord
                string tempStr="";
                // Each config value becomes four uppercase hex digits plus a space, so the values
                // 0x3FFF and 1 give "3FFF 0001 " with a trailing space.
                for (int i = 0; i < CurProject.ConfigValues.Length; i++)
                {
                    tempStr += string.Format("{0:X4} ", CurProject.ConfigValues[i]);
                }
                ConfigWord = tempStr;
            }
        }

        public string GetExpandedParameterString(string strSrc)
        {
            // Macros are matched by their exact, case-sensitive text including the parentheses, so
            // $(ProjectName) never matches inside $(ProjectFileName). A $(Name) that is not in the
            // list is left unchanged by this stage.
            String strSrcExpand = strSrc;

            if (strSrcExpand == null)
            {
                return "";
            }

            //常规解析
            strSrcExpand = strSrcExpand.Replace("$(ChipName)", ChipName);
            strSrcExpand = strSrcExpand.Replace("$(UserRomSize)", UserRomSize);
            strSrcExpand = strSrcExpand.Replace("$(OtpBodySize)", OtpBodySize);
            strSrcExpand = strSrcExpand.Replace("$(RamSize)", RamSize);
            strSrcExpand = strSrcExpand.Replace("$(RamStartAddr)", RamStartAddr);
            strSrcExpand = strSrcExpand.Replace("$(ResetAddr)", ResetAddr);
            strSrcExpand = strSrcExpand.Replace("$(ChipID)", ChipID);
            strSrcExpand = strSrcExpand.Replace("$(ChipVer)", ChipVer);
            strSrcExpand = strSrcExpand.Replace("$(CCSFileVer)", CCSFileVer);
            strSrcExpand = strSrcExpand.Replace("$(ProjectType)", ProjectType);
            strSrcExpand = strSrcExpand.Replace("$(OutDir)", OutDir);
            strSrcExpand = strSrcExpand.Replace("$(ConfiguarationName)", ConfiguarationName);
            strSrcExpand = strSrcExpand.Replace("$(ProjectName)", ProjectName);
            strSrcExpand = strSrcExpand.Replace("$(ProjectFileName)", ProjectFileName);
            strSrcExpand = strSrcExpand.Replace("$(TargetName)", TargetName);
            strSrcExpand = strSrcExpand.Replace("$(ProjectFullName)", ProjectFullName);
            strSrcExpand = strSrcExpand.Replace("$(ProjectPath)", ProjectPath);
            strSrcExpand = strSrcExpand.Replace("$(DevEnvDir)", DevEnvDir);
            strSrcExpand = strSrcExpand.Replace("$(TargetDir)", TargetDir);
            strSrcExpand = strSrcExpand.Replace("$(ProjectDir)", ProjectDir);
            strSrcExpand = strSrcExpand.Replace("$(StackLevel)", StackLevel);
            strSrcExpand = strSrcExpand.Replace("$(CompilerPath)", CompilerPath);
            strSrcExpand = strSrcExpand.Replace("$(ConfigWord)", ConfigWord);
            strSrcExpand = strSrcExpand.Replace("$(EntryFile)", EntryFile);

            //函数参数解析
            while (true)
            {
                // The pattern finds the leftmost '$' that is followed, with no whitespace in
                // between, by one or more characters and then a '('. Only the start index of the
                // match is used.
                string funcSymRule = @"\$\S+\(";
                Match fm = Regex.Match(strSrcExpand, funcSymRule);

                if (!fm.Success)
                {
                    break;
                }

                string strFuncRlt = "";
                FuncPrameterExpandParser ecp = new FuncPrameterExpandParser();
                ecp.CurProject = CurProject;
                // The parser gets the text from the match onward and reports in CurPos how many
                // characters the call used, and the loop cuts exactly that span and inserts the
                // result. For "-I $StrCat('a','b') x" the match is at 3 and CurPos ends at 16, so
                // the text becomes "-I ab x".
                ecp.FuncStringSrc = strSrcExpand.Substring(fm.Index);
                strFuncRlt = ecp.GetExpandString();
                strSrcExpand = strSrcExpand.Remove(fm.Index, ecp.CurPos);
                // Each pass rescans the whole string, so a result that itself contains a $name(
                // pattern is expanded again on the next pass.
                strSrcExpand = strSrcExpand.Insert(fm.Index, strFuncRlt);
            }

            return strSrcExpand;
        }
    }
}
