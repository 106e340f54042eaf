// Stand-in for the C compilers cc1 (Picc family: .ccs, .cof for coff.exe, .sdb, .sym) and cc2 (Sn8c family: .ccs, .lst with its disassembly part, .map).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ChipTools
{
    /// <summary>
    /// Line rules (after removing // and /* */ comments): a function starts at a line "type name(...)" or
    /// "type name(...) {" outside any function (code after that "{" gets no word of its own); a global is
    /// "[static|volatile|const] [unsigned|signed] char|short|int|long name[N] [= v];" outside functions (RAM from
    /// -ram, in order). Inside a function every line is a statement with one code word except: blank, "#...",
    /// braces/else/do only, "label:", "case ...:", "default:" and declarations without "=". A statement calling a
    /// known function is "call", one with return is "return"; the line closing the function gets a "return" word
    /// too. The reset address holds "goto main"; main is required. Braces are counted per line.
    /// </summary>
    class CCompiler : Compiler
    {
        static readonly Regex Head = new Regex(@"^(?:\w+[\s\*]+)+(\w+)\s*\([^;{}]*\)\s*(?:\{.*)?$");
        static readonly Regex Decl = new Regex(@"^(?:(?:static|volatile|const)\s+)*(unsigned\s+|signed\s+)?(char|short|int|long)\s+(\w+)\s*(?:\[\s*(\d+)\s*\])?\s*(=[^;]*)?;$");
        readonly bool picc;
        readonly Dictionary<string, Func> funcs = new Dictionary<string, Func>();

        class Func
        {
            public string Name, File;
            public int Line, End;
            public HashSet<string> Calls = new HashSet<string>();
        }

        class Stmt
        {
            public Func F;
            public string File, Text;
            public int Line;
        }

        public CCompiler(bool picc)
        {
            this.picc = picc;
            Name = picc ? "cc1" : "cc2";
        }

        protected override string Format(string level, string file, int line, int col, string msg)
        {
            if (picc)
            {
                return string.Format("{0}:{1}({2}):({3}) {4}", level == "warning" ? "warnning" : level, file, line, col, msg);
            }
            return string.Format("{0}:{1}: {2}: {3}", file, line, level, msg);
        }

        protected override void Compile(List<Tuple<string, string[]>> sources)
        {
            List<Stmt> body = new List<Stmt>();
            foreach (Tuple<string, string[]> src in sources)
            {
                bool inComment = false;
                int depth = 0;
                Func cur = null;
                for (int n = 0; n < src.Item2.Length; n++)
                {
                    string raw = src.Item2[n], t = StripComments(raw, ref inComment), file = src.Item1;
                    int line = n + 1;
                    if (t.Length == 0 || t.StartsWith("#"))
                    {
                        continue;
                    }
                    bool ok = Check(file, line, raw, t);
                    Match m = Decl.Match(t);
                    if (depth == 0 && Head.IsMatch(t))
                    {
                        cur = new Func { Name = Head.Match(t).Groups[1].Value, File = file, Line = line };
                        if (funcs.ContainsKey(cur.Name))
                        {
                            Report("error", file, line, 1, "redefinition of function '" + cur.Name + "'");
                        }
                        funcs[cur.Name] = cur;
                    }
                    else if (depth == 0 && m.Success && ok)
                    {
                        int count = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 0;
                        string type = m.Groups[2].Value;
                        int size = type == "char" ? 1 : type == "long" ? 4 : 2;
                        string code = (m.Groups[1].Value.StartsWith("unsigned") ? "u" : "") + type.Substring(0, 1);
                        AddVar(m.Groups[3].Value, size * Math.Max(count, 1), count, count > 0 ? "[" + count + "]" + code : code, file, line);
                    }
                    else if (depth > 0 && cur != null && ok && !Regex.IsMatch(t, @"^(?:[{}\s]|\belse\b|\bdo\b)*$")
                        && !Regex.IsMatch(t, @"^(?:case\b.*|default|\w+)\s*:$") && !(m.Success && !m.Groups[5].Success))
                    {
                        body.Add(new Stmt { F = cur, File = file, Line = line, Text = t });
                    }
                    depth += t.Count(c => c == '{') - t.Count(c => c == '}');
                    if (depth <= 0 && cur != null && t.Contains("}"))
                    {
                        body.Add(new Stmt { F = cur, File = file, Line = line });
                        cur.End = line;
                        cur = null;
                    }
                    depth = Math.Max(depth, 0);
                }
                if (cur != null)
                {
                    Report("error", src.Item1, src.Item2.Length, 1, "end of file inside function '" + cur.Name + "'");
                }
            }
            Func main;
            if (!funcs.TryGetValue("main", out main))
            {
                Report("error", sources[0].Item1, 1, 1, "function 'main' is not defined");
                return;
            }
            Emit(main.File, main.Line, null, "goto main", GOTO, "main");
            Func last = null;
            foreach (Stmt s in body)
            {
                if (s.F != last)
                {
                    Labels[s.F.Name] = Next;
                    last = s.F;
                }
                // Every body line becomes exactly one word here: RET for a return or the closing
                // brace, CALL when it names a known function, else MOVIA with its line's low byte;
                // a real C compiler emits whatever instructions a statement needs, so these
                // addresses and codes do not match real output.
                int code = s.Text == null || Regex.IsMatch(s.Text, @"\breturn\b") ? RET : MOVIA | (s.Line & 0xFF);
                string target = s.Text == null ? null : Regex.Matches(s.Text, @"\b(\w+)\s*\(").Cast<Match>()
                    .Select(c => c.Groups[1].Value).FirstOrDefault(funcs.ContainsKey);
                if (target != null)
                {
                    code = CALL;
                    s.F.Calls.Add(target);
                }
                Emit(s.File, s.Line, s.F.Name, s.Text ?? "}", code, target);
            }
        }

        /// <summary>
        /// Comment markers are taken anywhere in the line, also inside string or character
        /// literals, which a C compiler keeps as text.
        /// </summary>
        static string StripComments(string s, ref bool inComment)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                bool pair = i + 1 < s.Length;
                if (inComment)
                {
                    if (pair && s[i] == '*' && s[i + 1] == '/')
                    {
                        inComment = false;
                        i++;
                    }
                }
                else if (pair && s[i] == '/' && s[i + 1] == '/')
                {
                    break;
                }
                else if (pair && s[i] == '/' && s[i + 1] == '*')
                {
                    inComment = true;
                    i++;
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Call depth of a function: 1 + the deepest function it calls (a recursive call counts once).
        /// </summary>
        int Level(Func f, HashSet<string> seen)
        {
            int max = 0;
            if (seen.Add(f.Name))
            {
                foreach (string c in f.Calls)
                {
                    max = Math.Max(max, Level(funcs[c], seen));
                }
                seen.Remove(f.Name);
            }
            return max + 1;
        }

        static string Mnemonic(int code)
        {
            if ((code & 0xF800) == CALL || (code & 0xF800) == GOTO)
            {
                return string.Format("{0} {1:X4}H", (code & 0xF800) == CALL ? "CALL" : "JMP", code & 0x7FF);
            }
            return code == RET ? "RET" : code == NOP ? "NOP" : string.Format("MOV A,#{0:X2}H", code & 0xFF);
        }

        protected override void WriteOutputs()
        {
            if (picc)
            {
                // .cof: "C addr line func file" and "V index name address" (tab separated), read by coff.exe.
                StringBuilder cof = new StringBuilder("; cc1 stand-in object of " + ProjectPath + "\n");
                foreach (Word w in Words.Where(x => x.Func != null))
                {
                    cof.AppendFormat("C\t{0:x}\t{1}\t{2}\t{3}\n", w.Addr, w.Line, w.Func, w.File);
                }
                StringBuilder sdb = new StringBuilder(), sym = new StringBuilder();
                for (int i = 0; i < Vars.Count; i++)
                {
                    Variable v = Vars[i];
                    cof.AppendFormat("V\t{0}\t_{1}\t{2}\n", i, v.Name, v.Addr);
                    sdb.AppendFormat("\"{0} {1}\n[v _{2} `{3} 1 e {4} _{2} ]\n", v.Line, v.File, v.Name, v.Type, v.Size);
                    sym.AppendFormat("_{0} {1:X} 0 BANK{2}\n", v.Name, v.Addr, v.Addr >> 7);
                }
                foreach (Func f in funcs.Values)
                {
                    sdb.AppendFormat("\"{0} {1}\n[v _{2} `(v 1 e 0 _{2} ]\n{{\n\"{3}\n}}\n]\n", f.Line, f.File, f.Name, f.End);
                }
                Write(".cof", cof);
                Write(".sdb", sdb);
                Write(".sym", sym);
                return;
            }
            StringBuilder lst = new StringBuilder("; cc2 stand-in listing of " + ProjectPath + "\n;---- begin disassembly code ----\n");
            foreach (Word w in Words)
            {
                lst.AppendFormat("  {0:X4}: {1:X4}  {2,-14}; {3}({4}) {5}\n", w.Addr, w.Code, Mnemonic(w.Code), w.File, w.Line, w.Text);
            }
            StringBuilder map = new StringBuilder("; cc2 stand-in map of " + ProjectPath + "\n; address size Data name file\n");
            foreach (Variable v in Vars)
            {
                map.AppendFormat("0X{0:X4} 0X{1:X4} Data _{2} {3}\n", v.Addr, v.Size, v.Name, v.File);
            }
            map.Append("; stack level: function\n");
            foreach (Func f in funcs.Values)
            {
                map.AppendFormat("{0}: {1}\n", Level(f, new HashSet<string>()), f.Name);
            }
            Write(".lst", lst);
            Write(".map", map);
        }
    }
}
