using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Answers the windows that code under test opens. Run(action, steps) runs the action and, while
    /// it runs, hands each window that opens (on any thread; under Mono a MessageBox is a Form too)
    /// to the next step, on that window's own thread. It returns what each window showed (see
    /// Describe), in the order they opened. A window with no step left, a failing step, or a step
    /// still waiting for its window after Timeout closes the windows and makes Run throw. After the
    /// action, the calling thread's messages are pumped until the steps are done.
    /// Example: var shown = Ui.Run(() => form.ShowDialog(), Ui.Click("OK"));
    /// </summary>
    public static class Ui
    {
        public static TimeSpan Timeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Windows of these types close by themselves (progress windows): Run neither counts nor
        /// answers them.
        /// </summary>
        public static readonly HashSet<Type> SelfClosing = new HashSet<Type>();

        private static readonly FieldInfo messageBoxText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)?
            .GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);

        public static List<string> Run(Action action, params Action<Form>[] steps)
        {
            var seen = new HashSet<Form>(OpenForms());
            var opened = new List<Form>();
            var shown = new List<string>();
            int handled = 0;
            Exception failure = null;
            bool done = false, closed = false;
            DateTime deadline = DateTime.Now + Timeout;

            Thread watcher = new Thread(() =>
            {
                while (true)
                {
                    bool late = DateTime.Now > deadline;
                    if (Volatile.Read(ref done) && (late || (opened.Count >= steps.Length && Volatile.Read(ref handled) == opened.Count)))
                        break;
                    if (late && !closed)
                    {
                        closed = true;
                        failure = failure ?? new TimeoutException($"{opened.Count} of {steps.Length} windows opened in {Timeout}: {string.Join(" / ", shown)}");
                        foreach (Form form in OpenForms().Where(opened.Contains))
                            form.BeginInvoke(new Action(form.Close));
                    }
                    foreach (Form form in OpenForms().Where(f => f.Visible && f.IsHandleCreated && !SelfClosing.Contains(f.GetType()) && seen.Add(f)))
                    {
                        int n = opened.Count;
                        opened.Add(form);
                        lock (shown)
                            shown.Add(null);
                        Action<Form> step = n < steps.Length && !late ? steps[n]
                            : f => throw new InvalidOperationException("Unexpected window: " + Describe(f));
                        form.BeginInvoke(new Action(() =>
                        {
                            lock (shown)
                                shown[n] = Describe(form);
                            try
                            {
                                step(form);
                            }
                            catch (Exception e)
                            {
                                failure = failure ?? e;
                                form.Close();
                            }
                            Interlocked.Increment(ref handled);
                        }));
                    }
                    Thread.Sleep(50);
                }
            }) { IsBackground = true };
            watcher.Start();
            try
            {
                action();
            }
            finally
            {
                Volatile.Write(ref done, true);
                // Windows may still come from work posted to this thread: its messages are pumped.
                while (!watcher.Join(20))
                    Application.DoEvents();
            }
            if (failure != null)
                throw new Exception("Ui.Run: " + failure.Message, failure);
            return shown;
        }

        /// <summary>
        /// A step that clicks the enabled button (waiting up to 5 s for it) whose text (without its '&amp;') is the given one.
        /// </summary>
        public static Action<Form> Click(string text)
        {
            return form =>
            {
                // A window may show before its buttons are laid out: let it run a moment first.
                DateTime until = DateTime.Now.AddSeconds(5);
                Button button;
                while ((button = All(form).OfType<Button>().FirstOrDefault(b => b.Visible && b.Enabled && b.Text.Replace("&", "") == text)) == null
                    && DateTime.Now < until)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                if (button == null)
                    throw new InvalidOperationException($"No enabled button \"{text}\" in: {Describe(form)}");
                button.PerformClick();
            };
        }

        /// <summary>
        /// The window's title, then its message (a MessageBox's text) and the texts of its labels and
        /// text boxes, one a line.
        /// </summary>
        public static string Describe(Form form)
        {
            var texts = new List<string> { form.Text, form.GetType() == messageBoxText?.DeclaringType ? (string)messageBoxText.GetValue(form) : null };
            texts.AddRange(All(form).Where(c => c is Label || c is TextBoxBase).Select(c => c.Text));
            return string.Join("\n", texts.Where(t => !string.IsNullOrEmpty(t)));
        }

        /// <summary>
        /// The control's children, their children and so on.
        /// </summary>
        public static IEnumerable<Control> All(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        private static Form[] OpenForms()
        {
            while (true)
            {
                try
                {
                    return Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException)
                {
                    // The list changed while it was copied: another thread opened or closed a window.
                }
            }
        }
    }
}
