// Stand-in for the chip vendors' host programs ac0.exe, cc1.exe, cc2.exe, coff.exe and writer.exe: one program, copied under each name and run as the name it has.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace ChipTools
{
    /// <summary>
    /// One code word at one ROM address, made from one source line.
    /// </summary>
    class Word
    {
        public int Addr;
        public int Code;
        public string File;
        public int Line;
        public string Func;
        public string Text;
        public string Target;
    }

    /// <summary>
    /// A global variable: RAM address, size in bytes, element count (0 = not an array), bit (-1 = not a bit).
    /// </summary>
    class Variable
    {
        public string Name;
        public string File;
        public string Type;
        public int Line;
        public int Addr;
        public int Size;
        public int Count;
        public int Bit = -1;
    }

    /// <summary>
    /// Shared part of the compiler stand-ins. Command line (every tool the same):
    ///   -rom N -reset N -ram HEX -ramend HEX -id HEX -cfg "XXXX XXXX ..." -o "project path" "source" "source" ...
    /// Arguments starting with "-" that are not listed (e.g. --OPT=debug) are ignored; a repeated source is taken once.
    /// Instruction words: nop 0000, return 007C, call 1000|addr, goto 1800|addr, any other statement 3200|(line&amp;FF).
    /// A source line holding the word error_here is an error, warning_here a warning. Errors: no output files, exit 1.
    /// </summary>
    abstract class Compiler
    {
        protected const int NOP = 0x0000, RET = 0x007C, CALL = 0x1000, GOTO = 0x1800, MOVIA = 0x3200;
        protected string Name;
        protected string ProjectPath;
        protected int RomSize = 1024, ResetAddr, RamAddr = 0x20, RamEnd = 0x80, ChipId, Next;
        protected readonly uint[] ConfigWords = new uint[20];
        protected readonly List<Word> Words = new List<Word>();
        protected readonly List<Variable> Vars = new List<Variable>();
        protected readonly Dictionary<string, int> Labels = new Dictionary<string, int>();
        int errors;

        protected abstract string Format(string level, string file, int line, int col, string msg);
        protected abstract void Compile(List<Tuple<string, string[]>> sources);
        protected abstract void WriteOutputs();

        public int Run(string[] args)
        {
            List<string> files = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string v = i + 1 < args.Length ? args[i + 1] : "0";
                switch (args[i])
                {
                    case "-o": ProjectPath = v; i++; break;
                    case "-rom": RomSize = int.Parse(v); i++; break;
                    case "-reset": ResetAddr = int.Parse(v); i++; break;
                    case "-ram": RamAddr = Convert.ToInt32(v, 16); i++; break;
                    case "-ramend": RamEnd = Convert.ToInt32(v, 16); i++; break;
                    case "-id": ChipId = Convert.ToInt32(v, 16); i++; break;
                    case "-cfg":
                        string[] cfg = v.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int j = 0; j < cfg.Length && j < 20; j++)
                        {
                            ConfigWords[j] = Convert.ToUInt32(cfg[j], 16);
                        }
                        i++;
                        break;
                    default:
                        if (args[i].Length > 0 && !args[i].StartsWith("-") && !files.Contains(args[i]))
                        {
                            files.Add(args[i]);
                        }
                        break;
                }
            }
            if (ProjectPath == null || files.Count == 0)
            {
                Console.WriteLine("usage: {0} [-rom N -reset N -ram HEX -ramend HEX -id HEX -cfg \"words\"] -o project sources...", Name);
                return 2;
            }
            List<Tuple<string, string[]>> sources = new List<Tuple<string, string[]>>();
            foreach (string f in files)
            {
                if (File.Exists(f))
                {
                    sources.Add(new Tuple<string, string[]>(f, File.ReadAllLines(f)));
                }
                else
                {
                    Report("error", f, 1, 1, "cannot open source file");
                }
            }
            Next = ResetAddr;
            if (sources.Count > 0)
            {
                Compile(sources);
            }
            foreach (Word w in Words)
            {
                int addr;
                if (w.Target != null && Labels.TryGetValue(w.Target, out addr))
                {
                    w.Code |= addr & 0x7FF;
                }
                else if (w.Target != null)
                {
                    Report("error", w.File, w.Line, 1, "undefined symbol '" + w.Target + "'");
                }
            }
            if (Next > RomSize)
            {
                Report("error", files[0], 1, 1, string.Format("program needs {0} words, ROM has {1}", Next, RomSize));
            }
            if (errors > 0)
            {
                Console.WriteLine("{0}: {1} error(s), nothing written", Name, errors);
                return 1;
            }
            WriteCcs();
            WriteOutputs();
            Console.WriteLine("{0}: {1} -> {2} words of ROM, {3} variables, 0 errors", Name, Path.ChangeExtension(ProjectPath, ".ccs"), Words.Count, Vars.Count);
            return 0;
        }

        protected void Report(string level, string file, int line, int col, string msg)
        {
            Console.WriteLine(Format(level, file, line, col, msg));
            if (level == "error")
            {
                errors++;
            }
        }

        /// <summary>
        /// Applies the error_here / warning_here rule to the code part of a line; false when the line is in error.
        /// </summary>
        protected bool Check(string file, int line, string raw, string code)
        {
            if (Regex.IsMatch(code, @"\berror_here\b"))
            {
                Report("error", file, line, raw.IndexOf("error_here") + 1, "'error_here' is not allowed");
                return false;
            }
            if (Regex.IsMatch(code, @"\bwarning_here\b"))
            {
                Report("warning", file, line, raw.IndexOf("warning_here") + 1, "'warning_here' found");
            }
            return true;
        }

        protected void Define(string label, string file, int line)
        {
            if (Labels.ContainsKey(label))
            {
                Report("error", file, line, 1, "redefinition of '" + label + "'");
            }
            Labels[label] = Next;
        }

        protected void Emit(string file, int line, string func, string text, int code, string target)
        {
            Words.Add(new Word { Addr = Next++, Code = code, File = file, Line = line, Func = func, Text = text, Target = target });
        }

        protected Variable AddVar(string name, int size, int count, string type, string file, int line)
        {
            if (Vars.Exists(x => x.Name == name))
            {
                Report("error", file, line, 1, "redefinition of '" + name + "'");
                return null;
            }
            Variable v = new Variable { Name = name, Addr = RamAddr, Size = size, Count = count, Type = type, File = file, Line = line };
            RamAddr += size;
            if (RamAddr > RamEnd)
            {
                Report("error", file, line, 1, "no RAM left for '" + name + "'");
            }
            Vars.Add(v);
            return v;
        }

        protected void Write(string ext, StringBuilder text)
        {
            File.WriteAllText(Path.ChangeExtension(ProjectPath, ext), text.ToString());
        }

        /// <summary>
        /// CCS image: 36 header bytes (byte 35 stays 0: no code protection), the 32768-byte configuration block
        /// (config words 0-4 at offsets 64-73, chip id 74, code length 77, words 5-19 at 135-164), code words from 32804.
        /// </summary>
        void WriteCcs()
        {
            byte[] img = new byte[32804 + RomSize * 2];
            Encoding.ASCII.GetBytes("CCS " + Name).CopyTo(img, 0);
            for (int i = 0; i < 20; i++)
            {
                Put(img, 36 + (i < 5 ? 64 + 2 * i : 135 + 2 * (i - 5)), (int)ConfigWords[i]);
            }
            Put(img, 36 + 74, ChipId);
            Put(img, 36 + 77, Next);
            foreach (Word w in Words)
            {
                Put(img, 32804 + 2 * w.Addr, w.Code);
            }
            File.WriteAllBytes(Path.ChangeExtension(ProjectPath, ".ccs"), img);
        }

        static void Put(byte[] img, int pos, int value)
        {
            img[pos] = (byte)value;
            img[pos + 1] = (byte)(value >> 8);
        }
    }

    class Program
    {
        static int Main(string[] args)
        {
            string tool = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location).ToLower();
            try
            {
                switch (tool)
                {
                    case "ac0": return new Ac0().Run(args);
                    case "cc1": return new CCompiler(true).Run(args);
                    case "cc2": return new CCompiler(false).Run(args);
                    case "coff": return Coff(args);
                    case "writer": return Writer(args);
                }
                Console.WriteLine("ChipTools: run this program as ac0.exe, cc1.exe, cc2.exe, coff.exe or writer.exe");
                return 2;
            }
            catch (Exception e)
            {
                Console.WriteLine("{0}: error: {1}", tool, e.Message);
                return 3;
            }
        }

        /// <summary>
        /// coff.exe "project.cof": turns cc1's C/V records into the Picc debug file project.d
        /// (c|line|hexaddr|function|"file" and v index 0 0 name address).
        /// </summary>
        static int Coff(string[] args)
        {
            if (args.Length < 1 || !File.Exists(args[0]))
            {
                Console.WriteLine("coff: cannot open {0}", args.Length > 0 ? args[0] : "(no file given)");
                return 1;
            }
            StringBuilder d = new StringBuilder();
            foreach (string line in File.ReadAllLines(args[0]))
            {
                string[] f = line.Split('\t');
                if (f[0] == "C" && f.Length == 5)
                {
                    d.AppendFormat("c|{0}|{1}|{2}|\"{3}\"\n", f[2], f[1], f[3], f[4]);
                }
                else if (f[0] == "V" && f.Length == 4)
                {
                    d.AppendFormat("v {0} 0 0 {1} {2}\n", f[1], f[2], f[3]);
                }
            }
            File.WriteAllText(Path.ChangeExtension(args[0], ".d"), d.ToString());
            Console.WriteLine("coff: {0} written", Path.ChangeExtension(args[0], ".d"));
            return 0;
        }

        /// <summary>
        /// writer.exe: the programmer program; it only shows what it was asked to do.
        /// </summary>
        static int Writer(string[] args)
        {
            Console.WriteLine("writer stand-in: {0} argument(s)", args.Length);
            for (int i = 0; i < args.Length; i++)
            {
                Console.WriteLine("  [{0}] {1}", i, args[i]);
            }
            return 0;
        }

        public static bool TryNum(string s, out int v)
        {
            s = s.ToLower();
            if (s.EndsWith("h") || s.StartsWith("0x"))
            {
                return int.TryParse(s.EndsWith("h") ? s.Substring(0, s.Length - 1) : s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v);
            }
            return int.TryParse(s, out v);
        }
    }
}
