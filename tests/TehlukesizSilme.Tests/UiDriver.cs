using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using ObleRio.TehlukesizSilme;

// One window at a time: every test drives its own MainForm.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ObleRio.TehlukesizSilme.Tests
{
    /// <summary>Drives a real MainForm on an STA thread, as a user would, and answers its modal windows.</summary>
    static class UiDriver
    {
        // Mono's WinForms keeps per-thread state that a finished thread leaves behind, so every
        // window is driven on one lasting UI thread, as in the program.
        static readonly BlockingCollection<Action> Jobs = new BlockingCollection<Action>();

        static UiDriver()
        {
            var ui = new Thread(() =>
            {
                // As Application.Run does, so that the awaits of the wipe come back to this thread.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (var job in Jobs.GetConsumingEnumerable()) job();
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            // Sizes are checked with a dot for decimals, whatever the machine's language.
            ui.CurrentCulture = CultureInfo.InvariantCulture;
            ui.Start();
        }

        public static void OnMainForm(Action<MainForm> job)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Jobs.Add(() =>
                {
                    try { using (var form = new MainForm()) { form.Show(); Application.DoEvents(); job(form); } }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                if (!done.Wait(TimeSpan.FromMinutes(2))) throw new TimeoutException("the window did not finish its job");
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static IEnumerable<T> All<T>(Control root) where T : Control =>
            root.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : new T[0]).Concat(All<T>(c)));

        public static void Click(Control root, string text) => All<Button>(root).Single(b => b.Text == text).PerformClick();

        public static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(target, args);

        public static string[][] Rows(MainForm form) =>
            All<DataGridView>(form).Single().Rows.Cast<DataGridViewRow>()
                .Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => (string)c.Value).ToArray()).ToArray();

        public static void PumpUntil(Func<bool> done)
        {
            var end = DateTime.Now.AddSeconds(60);
            while (!done())
            {
                if (DateTime.Now > end) throw new TimeoutException("the window did not get there");
                Application.DoEvents(); Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Runs the step that opens a modal window, answers that window from a timer on the same
        /// thread, and returns the window's caption and text (the text of a message box).
        /// </summary>
        public static string Modal(Action open, Action<Form> answer)
        {
            string seen = null;
            var before = Application.OpenForms.Cast<Form>().ToList();
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !before.Contains(f) && f.Visible);
                if (box == null) return;
                timer.Stop();
                var text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box);
                seen = box.Text + ": " + text;
                answer(box);
            };
            timer.Start();
            try { open(); } finally { timer.Dispose(); }
            Xunit.Assert.NotNull(seen);
            return seen;
        }

        // Mono's message box is a form whose buttons set its DialogResult, which closes it.
        public static void Press(Form box, DialogResult which) => box.DialogResult = which;
    }
}
