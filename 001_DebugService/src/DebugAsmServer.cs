/*
 * Parses a text listing into lookup tables between instruction addresses and source lines.
 * GenerateDebugLineList reads each matching row into ListFileLineList. From that list it builds
 * AddrMap, with one entry per address, and FileMap, which maps a file path to its lines, each line
 * holding its address and machine-code pairs in listing order. GetAddrItem and GetLineItem only
 * read these tables and return null until a listing has been parsed. Nothing is cleared, so a
 * second parse adds to the earlier results.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DebugService
{
    /// <summary>
    /// 汇编调试信息文件
    /// </summary>
   internal class DebugAsmServer
    {
      /// <summary>
      /// 列信息
      /// </summary>
      public List<AsmListFileLineItem> ListFileLineList { get; set; }

      /// <summary>
      /// 地址映射
      /// </summary>
      public Dictionary<uint, AsmAddrItem> AddrMap { get; set; }

      /// <summary>
      /// 文件映射
      /// </summary>
      public Dictionary<string, AsmFileItem> FileMap { get; set; }

      internal DebugAsmServer()
      {
         AddrMap = new Dictionary<uint, AsmAddrItem>();
         FileMap = new Dictionary<string, AsmFileItem>();
         ListFileLineList = new List<AsmListFileLineItem>();
      }


      /// <summary>
      /// 生成源文件的二位偏移表
      /// 第一列为源文件行数 
      /// 第二列为对应指令的偏移
      /// </summary>
      public virtual void GenerateDebugLineList(string inputFile)
      {
         FileStream fileStream = new FileStream(inputFile, FileMode.Open, FileAccess.Read);
         StreamReader reader = new StreamReader(fileStream, System.Text.Encoding.Default);
         string textLine = null;
         string checkLinePattern = @"^\d+\s+I\s+\[([0-9a-fA-F]+)\]\s+([0-9a-fA-F]+).+;contain:(.+):(\d+)";
         while ((textLine = reader.ReadLine()) != null)
         {
            textLine = textLine.Replace('\t', ' ');
            Match m = System.Text.RegularExpressions.Regex.Match(textLine, checkLinePattern);

            if (m.Success)
            {
               uint value = 0;
               AsmListFileLineItem item = new AsmListFileLineItem();
               // TryParse leaves value at 0 when the text is not valid hex or does not fit in 32
               // bits, so such a row is stored at address 0 rather than skipped.
               uint.TryParse(m.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out value);
               item.Addr = value;

               uint.TryParse(m.Groups[2].Value, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out value);
               item.MachCode = value;

               item.FilePath = (m.Groups[3].Value);

               int tmpValue = 0;
               int.TryParse(m.Groups[4].Value, NumberStyles.Integer, CultureInfo.CurrentCulture, out tmpValue);
               item.LineNum = tmpValue;

               this.ListFileLineList.Add(item);

            }
         }
         reader.Close();
         fileStream.Close();


         //生成代码映射
         for (int i = 0; i < ListFileLineList.Count; i++)
         {
            AsmListFileLineItem item = this.ListFileLineList[i];
            // Each address keeps one entry; when the listing repeats an address, the later row's
            // fields overwrite the earlier ones, so the last row wins.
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

         // The second pass groups the same rows by FilePath, using the exact string as the key, so
         // two spellings of one path make two file entries.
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

      /// <summary>
      /// Finds the row's line by a linear scan, then either appends the (address, machine code)
      /// pair to it or creates the line with that pair. Repeats are kept, so CodeList[0] is the
      /// line's first listed address, and a repeated address appears twice here though AddrMap
      /// holds it once.
      /// </summary>
      protected virtual void GenerateFileLineList(AsmFileItem fileItem, AsmListFileLineItem listItem)
      {
         List<AsmLineItem> lineList = fileItem.LineList;
         AsmLineItem existLineItem = null;
         for (int i = 0; i < lineList.Count; i++)
         {
            if (lineList[i].LineNum == listItem.LineNum)
            {
               existLineItem = lineList[i];
               break;
            }
         }
         if (existLineItem != null)
         {
            existLineItem.CodeList.Add(new Tuple<uint, uint>(listItem.Addr, listItem.MachCode));
         }
         else
         {
            AsmLineItem newLineitem = new AsmLineItem();
            newLineitem.LineNum = listItem.LineNum;
            newLineitem.FilePath = listItem.FilePath;
            newLineitem.CodeList.Add(new Tuple<uint, uint>(listItem.Addr, listItem.MachCode));
            lineList.Add(newLineitem);
         }
      }

      /// <summary>
      /// 获得某一文件中的某一行的数据
      /// </summary>
      public virtual AsmLineItem GetLineItem(string filePath, int lineNum)
      {
         // Matches filePath exactly as it was stored from the listing and scans lines in order of
         // first appearance; returns null for an unknown file or for a line with no code.
         if (this.FileMap.ContainsKey(filePath))
         {
            AsmFileItem item = this.FileMap[filePath];
            for (int i = 0; i < item.LineList.Count; i++)
            {
               if (item.LineList[i].LineNum == lineNum)
               {
                  return item.LineList[i];
               }
            }
         }

         return null;
      }

      /// <summary>
      /// 获得指定地址的数据信息
      /// </summary>
      public virtual AsmAddrItem GetAddrItem(uint addr)
      {
         if (this.AddrMap.ContainsKey(addr))
         {
            return this.AddrMap[addr];
         }
         return null;
      }

      public virtual void PrintInfo()
      {
         for (int i = 0; i < ListFileLineList.Count; i++)
         {
            DebugServiceGlobal.DebugOutput(string.Format("{0:d4}\t{1:X4}\t{2:X4}", this.ListFileLineList[i].LineNum, this.ListFileLineList[i].Addr, this.ListFileLineList[i].MachCode));
         }
      }
    }
}
