/*
 * Gives each of the three symbol readers a small project in a temporary directory, then checks the
 * addresses, bits, array sizes and scopes it reports. Project writes the files and returns the
 * project path that StartParse takes. The lookups that follow go through GetVariableByName,
 * GetFunctionAtLine and IsSymbolActive.
 */
using System;
using System.IO;
using DebugSymbols;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The three symbol readers on small files in the formats the chip compilers write.
    /// </summary>
    public class SymbolManagerTests
    {
        static string Project(params string[] extAndText)
        {
            string dir = Path.Combine(Path.GetTempPath(), "sym" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string prj = Path.Combine(dir, "demo.hsprj2");
            // The arguments come in pairs, an extension and then that file's text, so the index
            // steps by two and the extension picks each file's name.
            for (int i = 0; i < extAndText.Length; i += 2)
            {
                File.WriteAllText(Path.ChangeExtension(prj, extAndText[i]), extAndText[i + 1]);
            }
            return prj;
        }

        [Fact]
        public void AsmReaderYieldsBytesBitsAndArrays()
        {
            SymbolManagerAsm sm = new SymbolManagerAsm();
            string prj = Project(".d", "three,counter,20H\nfour,flag,21H,3\nfive,buf,30H,8\n");
            sm.StartParse(prj);
            // the next build writes the file again while the session keeps its symbols
            File.WriteAllText(Path.ChangeExtension(prj, ".d"), "three,counter,22H\n");

            // 20H is reported as the decimal string 32, and the lookup uses a leading underscore
            // that the .d line does not have.
            Assert.Equal("32", sm.GetVariableByName("/src/main.asm", 1, "_counter").Addrress);
            Symbol flag = sm.GetVariableByName("/src/main.asm", 1, "_flag");
            Assert.Equal("33", flag.Addrress);
            // The fourth field of the flag line, 3, becomes the bit number.
            Assert.Equal("3", flag.BExtra.Bit);
            Symbol buf = sm.GetVariableByName("/src/main.asm", 1, "_buf");
            Assert.True(buf.SymType.IsArray);
            Assert.Equal(8, buf.ArrayExtra.ElementCount);
            Assert.Null(sm.GetVariableByName("/src/main.asm", 1, "_nothing"));
        }

        [Fact]
        public void Sn8cReaderKeepsDataLinesAndCutsOwnerSuffix()
        {
            SymbolManagerSn8c sm = new SymbolManagerSn8c();
            // One data line is split by spaces and the other by tabs; the "3: main" line is not a
            // Data line.
            sm.StartParse(Project(".map", "0X0020 0X0001 Data _counter main.c\n0X0030\t0X0008\tData\t_buf@main\tmain.c\n3: main\n"));

            Assert.Equal("32", sm.GetVariableByName("/src/main.c", 1, "_counter").Addrress);
            Symbol buf = sm.GetVariableByName("/src/main.c", 1, "_buf");
            // _buf@main is found under _buf, so the @ suffix is cut, and 0X0030 is reported as 48.
            Assert.Equal("48", buf.Addrress);
            Assert.True(buf.SymType.IsArray);
            // The map names already start with an underscore, so the bare name matches nothing.
            Assert.Null(sm.GetVariableByName("/src/main.c", 1, "counter"));
        }

        [Fact]
        public void PiccReaderResolvesGlobalsLocalsAndScope()
        {
            string sdb = "\"1 /src/main.c\n[v _g `uc 1 e 1 _g ]\n[v _flag `b 1 e 0 @29 ]\n\"10\n[v _main `(v 1 e 0 _main ]\n{\n\"11\n[v main@x `uc 1 a 1 @34 ]\n\"14\n}\n]\n[v _last `i 1 e 2 _last ]\n[v _h uc 1 e 1 _h ]\r\n\r\n";
            SymbolManagerPicc sm = new SymbolManagerPicc();
            // The .sym values 24 and 40 are read as hex and reported as 36 and 64. The local
            // main@x instead takes its @34 from the .sdb and is reported as 34.
            sm.StartParse(Project(".sdb", sdb, ".sym", "_g 24 0 BANK0\n_last 40 0 COMMON\nfoo bar\n_h 50 0 BSS\n"));

            Assert.Equal("36", sm.GetVariableByName("/src/main.c", 1, "_g").Addrress);
            Assert.Equal("64", sm.GetVariableByName("/src/main.c", 1, "_last").Addrress);
            Assert.Equal("_main", sm.GetFunctionAtLine("/src/main.c", 12).Name);
            Assert.Equal("34", sm.GetVariableByName("/src/main.c", 12, "_x").Addrress);
            Assert.True(sm.IsSymbolActive("/src/main.c", 12, "main@x"));
            Assert.False(sm.IsSymbolActive("/src/main.c", 20, "main@x"));
        }
    }
}
