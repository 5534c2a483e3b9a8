/*
 * Runs a WinForms message loop on one STA background thread, started by the first Host and reused
 * through the static marshal control. Each Host builds a MainForm on that thread. A 100 ms
 * WinForms timer on the same thread answers dialogs from the queued file paths and MessageAnswer,
 * and records message titles. Tests reach the UI only through Ui, which invokes synchronously, and
 * Click, which posts without waiting. WaitFor then polls a condition on the UI thread until it
 * holds or times out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Raster2JaldeTix.Example;
using Xunit;

namespace Raster2JaldeTix.Tests
{
    /// <summary>
    /// The example's window on one UI thread shared by all tests, answering the modal dialogs
    /// that a user would: a file dialog gets the next queued path, FrmSelectLayer gets every layer
    /// checked, a message box the button named in MessageAnswer.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        /// <summary>
        /// Created on the UI thread, so Invoke and BeginInvoke on it run code there.
        /// </summary>
        static Control marshal;

        public MainForm Form { get; private set; }

        public UCMultCut Cut { get { return Form.CutControl; } }

        /// <summary>
        /// The timer dequeues one path for each file dialog it answers, so a path must be queued
        /// before each click that opens a dialog.
        /// </summary>
        public Queue<string> Files = new Queue<string>();

        /// <summary>
        /// The text of the message box button that gets pressed.
        /// </summary>
        public string MessageAnswer = "OK";

        /// <summary>
        /// Titles of the message boxes answered.
        /// </summary>
        public List<string> Messages = new List<string>();

        public Host()
        {
            if (marshal == null)
            {
                var ready = new ManualResetEventSlim();
                var ui = new Thread(() =>
                {
                    marshal = new Control();
                    // The handle must exist before Invoke can marshal to this thread.
                    marshal.CreateControl();
                    ready.Set();
                    // A loop with no main form runs until the process ends. IsBackground keeps it
                    // from holding the process open.
                    Application.Run();
                }) { IsBackground = true };
                // WinForms dialogs need an STA thread.
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                ready.Wait();
            }
            // Invoke blocks, so Form is set and shown when the constructor returns.
            marshal.Invoke(new MethodInvoker(() =>
            {
                Form = new MainForm();
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                // The timer ticks on the UI thread, so Answer runs there, including while a modal
                // dialog runs its own loop.
                timer.Tick += (s, e) => Answer();
                Form.FormClosed += (s, e) => timer.Dispose();
                timer.Start();
                Form.Show();
            }));
        }

        public T Find<T>(string name) where T : Control
        {
            // Searches nested controls too. If no control has the name, indexing [0] throws.
            return (T)Form.Controls.Find(name, true)[0];
        }

        public T Ui<T>(Func<T> func)
        {
            return (T)marshal.Invoke(func);
        }

        public void Ui(Action action)
        {
            marshal.Invoke(action);
        }

        /// <summary>
        /// Clicks without waiting, as a click may open a modal dialog.
        /// </summary>
        public void Click(string name)
        {
            // PerformClick runs later on the UI thread, so callers follow it with WaitFor.
            marshal.BeginInvoke(new MethodInvoker(() => Find<Button>(name).PerformClick()));
        }

        public void WaitFor(Func<bool> condition, int ms = 60000)
        {
            // Throws a failed assertion once ms milliseconds pass. The condition is re-read every
            // 100 ms.
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!Ui(condition))
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(100);
            }
        }

        public string[] Items(string listName)
        {
            return Ui(() => Find<ListBox>(listName).Items.Cast<object>().Select(i => i.ToString()).ToArray());
        }

        private void Answer()
        {
            // The list is copied first, because pressing a button can close a form and change
            // OpenForms.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f is MainForm || !f.Visible) continue;
                var buttons = All(f).OfType<Button>().ToList();
                if (f is FrmSelectLayer)
                {
                    var list = All(f).OfType<CheckedListBox>().Single();
                    for (int i = 0; i < list.Items.Count; i++) list.SetItemChecked(i, true);
                    buttons.Single(b => b.Name == "btnOk").PerformClick();
                }
                else if (All(f).Any(c => c.Text == "File name:"))
                {
                    All(f).OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = Files.Dequeue();
                    buttons.Single(b => b.Text == "Open" || b.Text == "Save").PerformClick();
                }
                else if (f.GetType().Name == "MessageBoxForm")
                {
                    Messages.Add(f.Text);
                    buttons.Single(b => b.Text == MessageAnswer).PerformClick();
                }
            }
        }

        private static IEnumerable<Control> All(Control c)
        {
            // Lazily enumerates all descendants, each control followed by its own children.
            return c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));
        }

        public void Dispose()
        {
            // The closing handler is removed first, so closing during a cut does not ask for
            // confirmation.
            Ui(() => { Form.FormClosing -= Cut.OnFormClosing; Form.Close(); });
        }
    }
}
