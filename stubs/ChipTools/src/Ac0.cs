// Stand-in for the ac0 assembler of the asm chips: writes <project>.ccs, the listing <project>.lst and the symbol file <project>.d.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace ChipTools
{
    /// <summary>
    /// Sources are assembled in command-line order (the entry file first), addresses counting up from -reset.
    /// ';' starts a comment. "label:" names the next address. Lines without code: blank, comment, label only,
    /// "include ...", "end", "NAME equ N", "NAME ds N" (N bytes of RAM from -ram), "NAME bit BASE,N" (bit N of a
    /// variable, equ name or address). Every other line is one instruction word: nop, ret/return/reti, call L,
    /// goto/jmp L, movia K (32KK), anything else the placeholder 3200|(line&amp;FF). Numbers: decimal, 0x.. or ..h.
    /// </summary>
    class Ac0 : Compiler
    {
        readonly Dictionary<string, int> symbols = new Dictionary<string, int>();

        public Ac0()
        {
            Name = "ac0";
        }

        protected override string Format(string level, string file, int line, int col, string msg)
        {
            return string.Format("{0}:{1}({2}): {3}", level, file, line, msg);
        }

        protected override void Compile(List<Tuple<string, string[]>> sources)
        {
            foreach (Tuple<string, string[]> src in sources)
            {
                for (int n = 0; n < src.Item2.Length; n++)
                {
                    string raw = src.Item2[n], t = raw.Split(';')[0].Trim(), file = src.Item1;
                    int line = n + 1, v, bit;
                    if (!Check(file, line, raw, t))
                    {
                        continue;
                    }
                    Match m = Regex.Match(t, @"^(\w+):(.*)$");
                    if (m.Success)
                    {
                        Define(m.Groups[1].Value, file, line);
                        t = m.Groups[2].Value.Trim();
                    }
                    string[] f = t.Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length == 0 || Regex.IsMatch(f[0], "^#?(include|end)$", RegexOptions.IgnoreCase))
                    {
                        continue;
                    }
                    string op = f[0].ToLower(), kw = f.Length > 1 ? f[1].ToLower() : "";
                    if (kw == "equ" && f.Length > 2 && Program.TryNum(f[2], out v))
                    {
                        symbols[f[0]] = v;
                    }
                    else if (kw == "ds" && f.Length > 2 && Program.TryNum(f[2], out v) && v > 0)
                    {
                        Variable var = AddVar(f[0], v, v > 1 ? v : 0, "byte", file, line);
                        if (var != null)
                        {
                            symbols[f[0]] = var.Addr;
                        }
                    }
                    else if (kw == "bit" && f.Length > 3 && (symbols.TryGetValue(f[2], out v) || Program.TryNum(f[2], out v)) && Program.TryNum(f[3], out bit))
                    {
                        Vars.Add(new Variable { Name = f[0], Addr = v, Size = 1, Bit = bit & 7, Type = "bit", File = file, Line = line });
                    }
                    else if (kw == "equ" || kw == "ds" || kw == "bit")
                    {
                        Report("error", file, line, 1, "bad '" + kw + "' line");
                    }
                    else
                    {
                        int code = op == "nop" ? NOP : op == "ret" || op == "return" || op == "reti" ? RET
                            : op == "call" ? CALL : op == "goto" || op == "jmp" ? GOTO
                            : MOVIA | ((op == "movia" && f.Length > 1 && Program.TryNum(f[1], out v) ? v : line) & 0xFF);
                        Emit(file, line, null, t, code, code == CALL || code == GOTO ? (f.Length > 1 ? f[1] : "") : null);
                    }
                }
            }
        }

        /// <summary>
        /// .lst rows "N I [addr] code text ;contain:file:line"; .d records three (byte), four (bit), five (array).
        /// </summary>
        protected override void WriteOutputs()
        {
            StringBuilder lst = new StringBuilder("; ac0 stand-in listing of " + ProjectPath + "\n");
            for (int i = 0; i < Words.Count; i++)
            {
                Word w = Words[i];
                lst.AppendFormat("{0} I [{1:X4}] {2:X4} {3} ;contain:{4}:{5}\n", i + 1, w.Addr, w.Code, w.Text, w.File, w.Line);
            }
            StringBuilder d = new StringBuilder();
            foreach (Variable v in Vars)
            {
                if (v.Bit >= 0)
                {
                    d.AppendFormat("four,{0},{1:X2}H,{2}\n", v.Name, v.Addr, v.Bit);
                }
                else if (v.Count > 1)
                {
                    d.AppendFormat("five,{0},{1:X2}H,{2}\n", v.Name, v.Addr, v.Count);
                }
                else
                {
                    d.AppendFormat("three,{0},{1:X2}H\n", v.Name, v.Addr);
                }
            }
            Write(".lst", lst);
            Write(".d", d);
        }
    }
}
