/*
 * Reads the debug records produced for a C program and builds lookup tables between source lines,
 * ROM addresses and function names. GenerateDebugFile runs an external converter on the .cof file
 * that sits beside the input. GenerateCodeLineList then parses a '|'-separated listing and keeps
 * each 'c' record in CodeLineList. From that list it derives three indexes: one by address, one by
 * function, and one by file and then line. GenerateVariableList separately parses space-separated
 * 'v' records into the private Variables list. The holder types FileItem, LineItem, RomAddrItem
 * and FunctionItem are filled only by GenerateCodeLineList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace DebugService
{
    /// <summary>
    /// Per-file index that maps a line number to the LineItem collecting every ROM address emitted
    /// for that line.
    /// </summary>
    class FileItem
    {
        public Dictionary<Int32, LineItem> LinesDictionary = new Dictionary<int, LineItem>();
    }

    class LineItem
    {
        public string FilePath { get; set; }

        public string FuncitonName { get; set; }

        /// <summary>
        /// Addresses are appended in record order, so a line that compiles to several instructions
        /// keeps all of them here.
        /// </summary>
        public List<uint> RomAddrList = new List<uint>();
    }

    /// <summary>
    /// Value stored in RomAddrDictionary; there is one per address, holding the last record seen
    /// for that address.
    /// </summary>
    class RomAddrItem
    {
        public Int32 LineNum { get; set; }

        public String FunctionName { get; set; }

        public string FilePath { get; set; }
    }


    class FunctionItem
    {
        public string FuncName { get; set; }

        public string FilePath { get; set; }

        /// <summary>
        /// Renders the function, its file and every ROM address as four-digit upper-case hex. For
        /// example, addresses 420 and 421 print as "Used Rom:01A4 01A5 " followed by a newline.
        /// </summary>
        public override string ToString()
        {
            var str = new StringBuilder();
            str.AppendFormat("Func:{0} At File :{1}\n", this.FuncName, this.FilePath);
            str.AppendFormat("Used Rom:");
            for (int i = 0; i < RomAddrList.Count; i++)
            {
                str.AppendFormat("{0:X4} ", RomAddrList[i]);
            }
            str.Append("\n");
            return str.ToString();
        }

        /// <summary>
        /// Filled in record order alongside LineNumList, so entry k of both lists came from the
        /// same record.
        /// </summary>
        public List<uint> RomAddrList = new List<uint>();

        public List<Int32> LineNumList = new List<Int32>();
    }

    /// <summary>
    /// One 'v' record from GenerateVariableList; Addr and Value are both taken from the same sixth
    /// field.
    /// </summary>
    class Variable
    {
        public string Name { get; set; }
        public int Type { get; set; }

        public int BaseType { get; set; }

        public int Addr { get; set; }

        public int SymbolIndex { get; set; }
        public int Value { get; set; }
    }

    class DebugerPiccServer
    {
        public DebugerPicc Debuger { get; set; }
        public uint[] MachCodes { get; set; }

        /// <summary>
        /// Only GenerateVariableList adds to this list and nothing here clears it after
        /// construction, so each call appends to earlier results.
        /// </summary>
        List<Variable> Variables { get; set; }

        /// <summary>
        /// 代码和位置表,int=lineNum,uint=romAddr,string=FuncName,string=FilePath
        /// </summary>
        public List<Tuple<int, uint, string, string>> CodeLineList { get; private set; }
        /// <summary>
        /// 根据Rom地址快速查找到行号和文件路径以及方法名
        /// </summary>
        public Dictionary<uint, RomAddrItem> RomAddrDictionary
        {
            get; private set;
        }
        /// <summary>
        /// 根据方法名快速查找到行数、占用的Rom和文件路径
        /// </summary>
        public Dictionary<string, FunctionItem> FunctionsDictionary
        {
            get; private set;
        }
        /// <summary>
        /// 根据文件名到行号到Rom占用的快速查找
        /// </summary>
        public Dictionary<string, FileItem> CfileDictionary
        {
            get; private set;
        }

        /// <summary>
        /// Creates empty tables so the public properties are not null before the first parse.
        /// </summary>
        internal DebugerPiccServer()
        {
            CodeLineList = new List<Tuple<int, uint, string, string>>();
            RomAddrDictionary = new Dictionary<uint, RomAddrItem>();
            FunctionsDictionary = new Dictionary<string, FunctionItem>();
            CfileDictionary = new Dictionary<string, FileItem>();
            Variables = new List<Variable>();
        }

        /// <summary>
        /// 生成C编译器供调试用的文件
        /// </summary>
        /// <param name="inputFile"></param>
        /// <returns></returns>
        internal virtual void GenerateDebugFile(string inputFile)
        {
            Int32 exitCode = 0;
            // Runs coff.exe, resolved by the process start rules, with one quoted argument: the
            // input path with its extension changed to .cof, so main.c becomes "main.cof". The
            // call blocks until the tool exits, and any non-zero exit code throws, so a normal
            // return means the tool reported success.
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = "coff.exe";
            process.StartInfo.Arguments = @"""" + Path.ChangeExtension(inputFile, ".cof") + @"""";
            //文件参数
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            process.WaitForExit();
            exitCode = process.ExitCode;
            process.Close();
            if (exitCode != 0)
            {
                throw new Exception("Generate .d File CMD Run Error");
            }
        }

        /// <summary>
        /// Parses the listing at path; a null path leaves every table as it was. Each line is split
        /// on '|', and only lines whose first field is exactly "c" are used. Field 1 is a decimal
        /// line number, field 2 a hex ROM address, field 3 the function name, and field 4 the file
        /// path with quotes stripped. A number that fails to parse becomes 0.
        /// </summary>
        internal virtual void GenerateCodeLineList(string path)
        {
            if (path == null)
                return;
            FileStream aFile = new FileStream(path, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(aFile, System.Text.Encoding.Default);
            // The list and the dictionaries are rebuilt on every call, so a second call does not
            // duplicate the function and line addresses.
            CodeLineList = new List<Tuple<int, uint, string, string>>();
            RomAddrDictionary = new Dictionary<uint, RomAddrItem>();
            FunctionsDictionary = new Dictionary<string, FunctionItem>();
            CfileDictionary = new Dictionary<string, FileItem>();
            String line;
            while ((line = sr.ReadLine()) != null)
            {
                string[] items = line.Split('|');
                if (items[0] == "c")
                {
                    uint value = 0;
                    Int32 lineNum = 0;
                    Int32.TryParse(items[1], out lineNum);
                    UInt32.TryParse(items[2], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out value);
                    string filepath = items[4].Replace("\"", "");
                    CodeLineList.Add(new Tuple<int, uint, string, string>(lineNum, value, items[3], filepath));


                    //RomAddrDictionary
                    RomAddrItem item = new RomAddrItem();
                    item.FilePath = filepath;
                    item.LineNum = lineNum;
                    item.FunctionName = items[3];
                    // When two records share an address, the earlier entry is removed so the later
                    // record wins; CodeLineList still keeps both.
                    if (RomAddrDictionary.ContainsKey(value))
                    {
                        RomAddrDictionary.Remove(value);
                    }
                    RomAddrDictionary.Add(value, item);
                }
            }
            sr.Close();
            aFile.Close();

            //FunctionsDictionary

            for (int i = 0; i < this.CodeLineList.Count; i++)
            {
                // This second pass runs after the file is closed. It groups records by function
                // name, appending each record's line and address, and by file path and then line
                // number, so one line can own several addresses. A function's FilePath comes only
                // from its first record.
                if (!FunctionsDictionary.ContainsKey(CodeLineList[i].Item3))
                {
                    FunctionItem item = new FunctionItem();
                    item.LineNumList.Add(CodeLineList[i].Item1);
                    item.RomAddrList.Add(CodeLineList[i].Item2);
                    item.FuncName = CodeLineList[i].Item3;
                    item.FilePath = CodeLineList[i].Item4;
                    FunctionsDictionary.Add(CodeLineList[i].Item3, item);
                }
                else
                {
                    FunctionItem tempFunc = FunctionsDictionary[CodeLineList[i].Item3];
                    tempFunc.LineNumList.Add(CodeLineList[i].Item1);
                    tempFunc.RomAddrList.Add(CodeLineList[i].Item2);
                }

                if (!CfileDictionary.ContainsKey(CodeLineList[i].Item4))
                {
                    FileItem fileItem = new FileItem();
                    LineItem lineItem = new LineItem();
                    lineItem.FilePath = CodeLineList[i].Item4;
                    lineItem.RomAddrList.Add(CodeLineList[i].Item2);
                    lineItem.FuncitonName = CodeLineList[i].Item3;
                    fileItem.LinesDictionary.Add(CodeLineList[i].Item1, lineItem);
                    this.CfileDictionary.Add(CodeLineList[i].Item4, fileItem);
                }
                else
                {
                    FileItem fileItem = CfileDictionary[CodeLineList[i].Item4];
                    // A repeated line in the same file only adds its address; FuncitonName stays
                    // the one from the line's first record.
                    if (!fileItem.LinesDictionary.ContainsKey(CodeLineList[i].Item1))
                    {
                        LineItem lineItem = new LineItem();
                        lineItem.FilePath = CodeLineList[i].Item4;
                        lineItem.RomAddrList.Add(CodeLineList[i].Item2);
                        lineItem.FuncitonName = CodeLineList[i].Item3;
                        fileItem.LinesDictionary.Add(CodeLineList[i].Item1, lineItem);
                    }
                    else
                    {
                        LineItem lineItem = fileItem.LinesDictionary[CodeLineList[i].Item1];
                        lineItem.RomAddrList.Add(CodeLineList[i].Item2);
                    }
                }
            }
        }

        /// <summary>
        /// Reads space-separated records whose first field is "v": symbol index, base type, type,
        /// name, then a decimal value stored as both Value and Addr. For example, "v 3 1 2 count
        /// 32" gives symbol 3, base type 1, type 2, name count, and value and address 32. Other
        /// lines are ignored; a "v" line with fewer than six fields throws. Unlike
        /// GenerateCodeLineList, this uses StreamReader's default encoding.
        /// </summary>
        public virtual void GenerateVariableList(string path)
        {
            if (path == null)
                return;
            FileStream aFile = new FileStream(path, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(aFile);
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                string[] items = line.Split(' ');
                if (items[0] == "v")
                {
                    Int32 value = 0;
                    Int32 symbolIndex = 0;
                    Int32 type = 0;
                    Int32 baseType = 0;
                    Int32.TryParse(items[1], out symbolIndex);
                    Int32.TryParse(items[2], out baseType);
                    Int32.TryParse(items[3], out type);
                    Int32.TryParse(items[5], out value);
                    Variable item = new Variable();
                    item.Name = items[4];
                    item.Value = value;
                    item.Type = type;
                    item.BaseType = baseType;
                    item.Addr = value;
                    item.SymbolIndex = symbolIndex;
                    this.Variables.Add(item);
                }
            }
            sr.Close();
            aFile.Close();
        }
    }
}
