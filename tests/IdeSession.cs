using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IDE;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the IDE as Program.Main does, on its own UI thread, with the test folder laid out as the IDE's
    /// installed folder. Work runs on the UI thread through Run; modal dialogs and message boxes that open
    /// meanwhile are answered by the handlers given to Answer.
    /// </summary>
    public sealed class IdeSession : IDisposable
    {
        public FormMain Main { get; private set; }
        public static string Dir { get { return AppDomain.CurrentDomain.BaseDirectory; } }
        readonly Thread ui;
        readonly List<KeyValuePair<Func<Form, bool>, Action<Form>>> answers = new List<KeyValuePair<Func<Form, bool>, Action<Form>>>();
        public readonly List<string> Messages = new List<string>();

        public IdeSession()
        {
            string tools = Path.Combine(Dir, "tools");
            if (!Environment.GetEnvironmentVariable("PATH").Contains(tools))
            {
                Environment.SetEnvironmentVariable("PATH", tools + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            }
            FieldInfo mainField = typeof(FormMain).Assembly.GetType("IDE.Program").GetField("mainForm", BindingFlags.Public | BindingFlags.Static);
            mainField.SetValue(null, null);
            ui = new Thread(() => typeof(FormMain).Assembly.GetType("IDE.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            DateTime end = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < end)
            {
                Main = mainField.GetValue(null) as FormMain;
                if (Main != null && Main.IsHandleCreated && Main.Visible)
                {
                    break;
                }
                Thread.Sleep(50);
            }
            Assert.True(Main != null && Main.Visible, "the main window did not open");
            Run(() => StartDialogWatch());
        }

        void StartDialogWatch()
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += (s, e) =>
            {
                List<Form> forms;
                try
                {
                    forms = new List<Form>(Application.OpenForms.Cast());
                }
                catch (InvalidOperationException)
                {
                    return; // a form opened or closed on another thread meanwhile: look again at the next tick
                }
                foreach (Form f in forms)
                {
                    if (f == Main || !f.Visible || !f.Modal)
                    {
                        continue;
                    }
                    lock (answers)
                    {
                        int i = answers.FindIndex(a => a.Key(f));
                        if (i >= 0)
                        {
                            Action<Form> act = answers[i].Value;
                            answers.RemoveAt(i);
                            act(f);
                        }
                        else if (f.GetType().FullName.Contains("MessageBox"))
                        {
                            // an unexpected message box: note its text and close it
                            Messages.Add(MessageText(f));
                            f.DialogResult = DialogResult.Cancel;
                        }
                    }
                }
            };
            timer.Start();
        }

        /// <summary>Handles the next modal form of type T that opens (then the handler closes it).</summary>
        public void Answer<T>(Action<T> handler) where T : Form
        {
            lock (answers)
            {
                answers.Add(new KeyValuePair<Func<Form, bool>, Action<Form>>(f => f is T, f => handler((T)f)));
            }
        }

        /// <summary>Answers the next message box with the given result, noting its text in Messages.</summary>
        public void AnswerMessageBox(DialogResult result)
        {
            lock (answers)
            {
                answers.Add(new KeyValuePair<Func<Form, bool>, Action<Form>>(f => f.GetType().FullName.Contains("MessageBox"),
                    f => { Messages.Add(MessageText(f)); f.DialogResult = result; }));
            }
        }

        static string MessageText(Form f)
        {
            FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return fi != null ? (string)fi.GetValue(f) : f.Text;
        }

        public void Run(Action action)
        {
            Exception error = null;
            Main.Invoke(new MethodInvoker(() =>
            {
                try { action(); }
                catch (Exception ex) { error = ex; }
            }));
            if (error != null)
            {
                throw new Exception("on the UI thread: " + error.Message, error);
            }
        }

        public T Get<T>(Func<T> func)
        {
            T result = default(T);
            Run(() => result = func());
            return result;
        }

        /// <summary>Waits, pumping nothing, until the condition read on the UI thread holds.</summary>
        public bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (Get(condition))
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>A menu item or tool button of the main window, by its field name.</summary>
        public ToolStripItem Item(string name)
        {
            return Reflect.Field<ToolStripItem>(Main, name);
        }

        /// <summary>Clicks the item on the UI thread and waits for its handler's end.</summary>
        public void Click(string item)
        {
            Run(() => Item(item).PerformClick());
        }

        /// <summary>Clicks the item without waiting, for a handler that opens a modal dialog.</summary>
        public void ClickLater(string item)
        {
            Main.BeginInvoke(new MethodInvoker(() => Item(item).PerformClick()));
        }

        /// <summary>A new empty folder for a test's project.</summary>
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ide" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public void Dispose()
        {
            try
            {
                Main.BeginInvoke(new MethodInvoker(() =>
                {
                    foreach (Form f in new List<Form>(Application.OpenForms.Cast()))
                    {
                        if (f != Main && f.Modal) f.DialogResult = DialogResult.Cancel;
                    }
                    Application.ExitThread();
                }));
                ui.Join(10000);
            }
            catch (InvalidOperationException)
            {
            }
        }
    }

    /// <summary>Private members of the program's objects, reached by reflection.</summary>
    public static class Reflect
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>A field of o, declared by its type or a base type.</summary>
        public static T Field<T>(object o, string name)
        {
            for (Type t = o.GetType(); ; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Any);
                if (f != null) return (T)f.GetValue(o);
            }
        }

        /// <summary>Runs a method of o (its type's or a base type's) with as many parameters as args; a handler given no args gets null and EventArgs.Empty.</summary>
        public static object Call(object o, string name, params object[] args)
        {
            for (Type t = o.GetType(); ; t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(Any).FirstOrDefault(x => x.Name == name && (args.Length == 0 || x.GetParameters().Length == args.Length));
                if (m != null) return m.Invoke(o, m.GetParameters().Length == 2 && args.Length == 0 ? new object[] { null, EventArgs.Empty } : args);
            }
        }
    }

    static class FormCollectionExtensions
    {
        public static IEnumerable<Form> Cast(this FormCollection forms)
        {
            foreach (Form f in forms)
            {
                yield return f;
            }
        }
    }
}
