using System;
using System.Collections.Generic;

namespace DebugService
{
    /// <summary>
    /// GROUP BY addr
    /// </summary>
   internal class AsmAddrItem
    {
      /// <summary>
      /// 指令地址
      /// </summary>
        public uint Addr { get; set; }

      /// <summary>
      /// 机器码
      /// </summary>
        public uint MachCode { get; set; }

      /// <summary>
      /// 对应文件
      /// </summary>
        public string FilePath { get; set; }

      /// <summary>
      /// 对应行号
      /// </summary>
        public int LineNum { get; set; }

    }

   /// <summary>
   /// 汇编文件
   /// </summary>
   internal class AsmFileItem
   {
      /// <summary>
      /// 文件路径
      /// </summary>
      public string FilePath { get; set; }

      /// <summary>
      /// 行列表
      /// </summary>
      public List<AsmLineItem> LineList { get; set; }

      /// <summary>
      /// The list starts empty so GenerateFileLineList can append without a null check.
      /// </summary>
      public AsmFileItem()
      {
         LineList = new List<AsmLineItem>();
      }
   }

   /// <summary>
   /// 源文件的一些行
   /// </summary>
    internal class AsmLineItem
    {
       /// <summary>
       /// 行数
       /// </summary>
       public int LineNum { get; set; }

       /// <summary>
       /// 对应文件
       /// </summary>
        public string FilePath { get; set; }

       /// <summary>
       /// 地址和对应机器码
       /// </summary>
        public List<Tuple<uint,uint>> CodeList { get; set; }

        /// <summary>
        /// Every line item holds at least one (address, machine code) pair once
        /// GenerateFileLineList has built it, so CodeList[0] is the line's first instruction in
        /// listing order.
        /// </summary>
        public AsmLineItem()
        {
         CodeList = new List<Tuple<uint,uint>>();
        }
    }
}
