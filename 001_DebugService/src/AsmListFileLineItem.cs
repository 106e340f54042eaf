namespace DebugService
{
   /// <summary>
   /// One parsed row of the listing file: an instruction address, its machine code and the source
   /// file and line it came from.
   /// </summary>
   internal class AsmListFileLineItem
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
}
