using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarreRa.Tests
{
    // Hosts one control in a form on its own thread with a message loop, as the browser does.
    public sealed class UiHost : IDisposable
    {
        private Form form;
        private readonly Thread thread;

        public global::GarreRa.GarreRa Control { get; private set; }

        public UiHost()
        {
            ManualResetEventSlim shown = new ManualResetEventSlim();
            thread = new Thread(() =>
            {
                form = new Form();
                Control = new global::GarreRa.GarreRa();
                form.Controls.Add(Control);
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            Assert.True(shown.Wait(TimeSpan.FromSeconds(30)), "the form did not show");
        }

        public T Run<T>(Func<global::GarreRa.GarreRa, T> call)
        {
            return (T)form.Invoke(call, Control);
        }

        public T Find<T>(string name) where T : System.Windows.Forms.Control
        {
            return Run(c => (T)c.Controls.Find(name, true)[0]);
        }

        public string LogText
        {
            get { return Run(c => c.Controls.Find("textBox1", true)[0].Text); }
        }

        public void Dispose()
        {
            form.Invoke(new Action(form.Close));
            thread.Join(TimeSpan.FromSeconds(10));
        }
    }
}
