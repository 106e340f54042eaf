/*
 * Reads a disassembly listing in which only rows after a marker line count, and fills the same
 * three tables as the base class. Every row is filed under inputFile itself, with line numbers
 * counted from the marker. FileMap therefore gets a single key, and lookups must pass the listing
 * path together with those relative numbers. The address and file tables are then built the same
 * way as in the base class.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DebugService
{
    /// <summary>
    /// 汇编调试信息文件
    /// </summary>
   internal class DebugAsmServerSn8c : DebugAsmServer
   {
      internal DebugAsmServerSn8c()
      {
      }


      /// <summary>
      /// 生成源文件的二位偏移表
      /// 第一列为源文件行数 
      /// 第二列为对应指令的偏移
      /// </summary>
      public override void GenerateDebugLineList(string inputFile)
      {
         FileStream fileStream = new FileStream(inputFile, FileMode.Open, FileAccess.Read);
         StreamReader reader = new StreamReader(fileStream, System.Text.Encoding.Default);
         string textLine = null;
         // Needs leading whitespace, a hex address, a colon, the hex machine code and more text
         // after it: "  0010:  1A2B  mov a,b" gives Addr 0x10 and MachCode 0x1A2B, while a row
         // with nothing after the code does not match.
         string checkLinePattern = @"^\s+([0-9a-fA-F]+):\s+([0-9a-fA-F]+)\s+.+";
         int lineNum = 0;
         while ((textLine = reader.ReadLine()) != null)
         {
            // IndexOf must be greater than 0, so the marker is found only when some text precedes
            // it on the line; a line that starts with it is passed over.
            if (textLine.IndexOf("begin disassembly code") >0 )//移动到反汇编段的开始指令
            {
               // This inner loop consumes the rest of the file, so only the first marker is
               // handled and the outer loop ends with it.
               while ((textLine = reader.ReadLine()) != null)//读取开始指令后的行
               {
                  // Counted for every line after the marker, matched or not, so the line right
                  // after the marker is 1.
                  lineNum++;
                  textLine = textLine.Replace('\t', ' ');
                  Match m = System.Text.RegularExpressions.Regex.Match(textLine, checkLinePattern);

                  if (m.Success)
                  {
                     uint value = 0;
                     AsmListFileLineItem item = new AsmListFileLineItem();
                     uint.TryParse(m.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out value);
                     item.Addr = value;

                     uint.TryParse(m.Groups[2].Value, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out value);
                     item.MachCode = value;

                     item.FilePath = inputFile;

                     item.LineNum = lineNum;

                     this.ListFileLineList.Add(item);
                  }
               }
            }
         }
         reader.Close();
         fileStream.Close();


         //生成代码映射
         for (int i = 0; i < ListFileLineList.Count; i++)
         {
            AsmListFileLineItem item = this.ListFileLineList[i];
            if (!this.AddrMap.ContainsKey(item.Addr))
            {
               AsmAddrItem tmpAddrItem = new AsmAddrItem();
               tmpAddrItem.Addr = item.Addr;
               tmpAddrItem.FilePath = item.FilePath;
               tmpAddrItem.LineNum = item.LineNum;
               tmpAddrItem.MachCode = item.MachCode;

               this.AddrMap.Add(item.Addr, tmpAddrItem);
            }
            else
            {
               //在某些情况下，可能会出现完全相同的代码指令（如果是通过汇编指令实现跳转，则可能出现转飞问题）
               //这里选择不处理特殊情况
               AsmAddrItem oldItem = this.AddrMap[item.Addr];
               oldItem.Addr = item.Addr;
               oldItem.FilePath = item.FilePath;
               oldItem.LineNum = item.LineNum;
               oldItem.MachCode = item.MachCode;
            }
         }

         for (int i = 0; i < ListFileLineList.Count; i++)
         {
            AsmListFileLineItem item = this.ListFileLineList[i];
            if (FileMap.ContainsKey(item.FilePath))
            {
               AsmFileItem fileItem = this.FileMap[item.FilePath];
               this.GenerateFileLineList(fileItem, item);
            }
            else
            {
               //create new object
               AsmFileItem fileItem = new AsmFileItem();
               fileItem.FilePath = item.FilePath;
               this.GenerateFileLineList(fileItem, item);
               this.FileMap.Add(item.FilePath, fileItem);
            }
         }
      }

   }
}
