/*
 * Runs the built stack level checker under mono as a separate process on a temporary project, then
 * checks its exit code and standard output. Run writes the map beside the project and returns both
 * results; each test reuses the same map text with different arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the console tool as a user does: StackLevelCheckSn8c.exe project max, on a .map beside the project.
    /// </summary>
    public class StackLevelCheckTests
    {
        static Tuple<int, string> Run(string mapText, params string[] args)
        {
            string dir = Path.Combine(Path.GetTempPath(), "slc" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string prj = Path.Combine(dir, "demo.hsprj2");
            File.WriteAllText(Path.ChangeExtension(prj, ".map"), mapText);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StackLevelCheckSn8c.exe");
            // string.Format puts the project path into every {0}, so the arguments ("{0}", "5")
            // become the quoted exe, the project path and 5.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Format(string.Join(" ", args), prj));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                // Output is read to the end before WaitForExit, so a full output pipe cannot block
                // the child while the test waits for it to exit.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return Tuple.Create(p.ExitCode, output);
            }
        }

        const string Map = "3: main\r\n2: timer_isr\r\n1: foo\r\n";

        [Fact]
        public void MainAndIsrLevelsSummedWithinMaximumExitZero()
        {
            Tuple<int, string> r = Run(Map, "{0}", "5");
            Assert.Equal(0, r.Item1);
            Assert.DoesNotContain("Overflow", r.Item2);
        }

        [Fact]
        public void OverMaximumPrintsOverflowAndFails()
        {
            // A limit of 5 passes and 4 fails with a current level of 5, so main's 3 and
            // timer_isr's 2 are added; adding foo's 1 too would give 6.
            Tuple<int, string> r = Run(Map, "{0}", "4");
            Assert.NotEqual(0, r.Item1);
            Assert.Contains("Error:Stack Level Overflow,Max Stack Level:4, Current Stack Level:5", r.Item2);
        }

        [Fact]
        public void TooFewArgumentsFail()
        {
            Tuple<int, string> r = Run(Map, "{0}");
            Assert.NotEqual(0, r.Item1);
            Assert.Contains("too few parameter", r.Item2);
        }
    }
}
