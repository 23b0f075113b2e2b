using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace HybridStoreTester.Tests
{
    /// <summary>
    /// Drives the tester's forms on an STA thread: runs the program's handlers, pumps messages and
    /// closes every modal dialog that opens, keeping its caption and text.
    /// </summary>
    class FormDriver
    {
        public readonly List<(string Caption, string Text)> Dialogs = new List<(string, string)>();

        /// <summary>
        /// When set, file dialogs choose these files instead of being cancelled.
        /// </summary>
        public string[] FilesToOpen;

        static readonly BlockingCollection<Action> uiWork = StartUiThread();

        /// <summary>
        /// All tests share one STA thread: Mono's WinForms posts await continuations to the thread
        /// that first used the synchronization context.
        /// </summary>
        static BlockingCollection<Action> StartUiThread()
        {
            var work = new BlockingCollection<Action>();
            var thread = new Thread(() =>
            {
                foreach (var action in work.GetConsumingEnumerable())
                    action();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            return work;
        }

        public static void Run(Action<FormDriver> body)
        {
            Exception error = null;
            using var finished = new ManualResetEventSlim();
            uiWork.Add(() =>
            {
                try { body(new FormDriver()); }
                catch (Exception ex) { error = ex; }
                finally { finished.Set(); }
            });
            if (!finished.Wait(TimeSpan.FromMinutes(2)))
                throw new TimeoutException("The form test did not end.");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static object Get(object target, string field)
            => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

        public static T Get<T>(object target, string field) => (T)Get(target, field);

        public static object Call(object target, string method, params object[] args)
            => target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).Invoke(target, args);

        public TestMainForm OpenMainForm()
        {
            var form = new TestMainForm();
            form.Show();
            Application.DoEvents();
            // Dialogs may open within a click itself, so the timer runs from now on (it needs the
            // thread's first window).
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) => CloseDialogs();
            timer.Start();
            form.Disposed += (s, e) => timer.Dispose();
            return form;
        }

        /// <summary>
        /// Pumps messages until done() holds; meanwhile each modal dialog is recorded and closed.
        /// </summary>
        public void PumpUntil(Func<bool> done, int timeoutMs = 60000)
        {
            var sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.ElapsedMilliseconds > timeoutMs)
                    throw new TimeoutException("Dialogs so far: " + string.Join(" | ", Dialogs));
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Runs the action (a click) and waits until a dialog was shown and the form is enabled again.
        /// </summary>
        public (string Caption, string Text) ClickAndWaitForDialog(Form form, Action click)
        {
            var count = Dialogs.Count;
            click();
            PumpUntil(() => Dialogs.Count > count && form.Enabled);
            return Dialogs[count];
        }

        void CloseDialogs()
        {
            foreach (var dlg in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
            {
                if (FilesToOpen != null && dlg.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm")
                {
                    // Mono's file dialog: the editable box takes the names, "Open" takes them.
                    All(dlg).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = string.Join(" ", FilesToOpen.Select(f => "\"" + f + "\""));
                    All(dlg).OfType<Button>().First(b => b.Text == "Open").PerformClick();
                    continue;
                }
                Dialogs.Add((dlg.Text, Describe(dlg)));
                dlg.DialogResult = DialogResult.Cancel;
            }
        }

        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>
        /// The text a dialog shows: its controls' texts, list rows, and a message box's message.
        /// </summary>
        static string Describe(Control control)
        {
            var parts = new List<string>();
            var message = control.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            if (message != null)
                parts.Add((string)message.GetValue(control));
            if (control is ListView list)
                parts.AddRange(list.Items.Cast<ListViewItem>().Select(i => string.Join("\t", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))));
            else if (!(control is Form))
                parts.Add(control.Text);
            parts.AddRange(control.Controls.Cast<Control>().Select(Describe));
            return string.Join("\n", parts.Where(p => !string.IsNullOrEmpty(p)));
        }
    }
}
