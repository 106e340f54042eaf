// Replaces the outside library RedirectDll: runs a chain of console commands and hands on their output line by line.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace RedirectDll
{
    public delegate void StdOutputDataHandler(object sender, string data);
    public delegate void FinishedAllHandler(object sender, bool success);

    public class RtRedirector
    {
        public List<Command> cmdList = new List<Command>();
        public event StdOutputDataHandler OnStdOutputData;
        /// <summary>Raised on the worker thread when the chain of ExeCommands has ended.</summary>
        public event FinishedAllHandler OnFinishedAll;

        /// <summary>Runs a copy of cmdList on a background thread and returns at once.</summary>
        public void ExeCommands()
        {
            List<Command> list = new List<Command>(cmdList);
            Thread worker = new Thread(() =>
            {
                bool success = Run(list, this, (s, line) => { StdOutputDataHandler h = OnStdOutputData; if (h != null) h(s, line); });
                FinishedAllHandler done = OnFinishedAll;
                if (done != null)
                {
                    done(this, success);
                }
            });
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>Runs the list in order and returns when it has ended; true when no command failed.</summary>
        public static bool ExeCommandsSync(List<Command> list, StdOutputDataHandler handler)
        {
            return Run(list, null, handler);
        }

        private static bool Run(List<Command> list, object sender, StdOutputDataHandler handler)
        {
            object gate = new object();
            Action<string> output = line =>
            {
                if (line != null && handler != null)
                {
                    lock (gate)
                    {
                        handler(sender, line);
                    }
                }
            };
            foreach (Command cmd in list)
            {
                int exitCode;
                try
                {
                    ProcessStartInfo info = new ProcessStartInfo(cmd.Cmd, cmd.Arguments ?? "");
                    if (Path.DirectorySeparatorChar == '/')
                    {
                        info.FileName = cmd.Cmd.Replace('\\', '/');
                    }
                    info.UseShellExecute = false;
                    info.CreateNoWindow = true;
                    info.RedirectStandardOutput = true;
                    info.RedirectStandardError = true;
                    info.WorkingDirectory = Environment.CurrentDirectory;
                    using (Process p = new Process())
                    {
                        p.StartInfo = info;
                        p.OutputDataReceived += (s, e) => output(e.Data);
                        p.ErrorDataReceived += (s, e) => output(e.Data);
                        p.Start();
                        p.BeginOutputReadLine();
                        p.BeginErrorReadLine();
                        p.WaitForExit();
                        exitCode = p.ExitCode;
                    }
                }
                catch (Exception ex)
                {
                    output(string.Format("{0}: {1}", cmd.Cmd, ex.Message));
                    return false;
                }
                if (exitCode != 0 && !cmd.IgnoreErr)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
