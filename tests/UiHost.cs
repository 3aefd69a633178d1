using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarreRa.Tests
{
    // Hosts one control in a form on the UI thread, which runs a message loop, as the browser does.
    // All hosts share one UI thread: under Mono, a background worker started on a second UI thread
    // never delivered its progress there (seen here).
    public sealed class UiHost : IDisposable
    {
        private static Form loop;
        private readonly Form form;

        public global::GarreRa.GarreRa Control { get; private set; }

        public UiHost()
        {
            lock (typeof(UiHost))
            {
                if (loop == null)
                {
                    ManualResetEventSlim shown = new ManualResetEventSlim();
                    Thread thread = new Thread(() =>
                    {
                        Form first = new Form();
                        first.Shown += (s, e) => shown.Set();
                        loop = first;
                        Application.Run(first);
                    });
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.IsBackground = true;
                    thread.Start();
                    Assert.True(shown.Wait(TimeSpan.FromSeconds(30)), "the UI thread did not start");
                }
            }
            form = (Form)loop.Invoke(new Func<Form>(() =>
            {
                Form f = new Form();
                Control = new global::GarreRa.GarreRa();
                f.Controls.Add(Control);
                f.Show();
                return f;
            }));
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
            get { return Run(c => Find<TextBox>("textBox1").Text); }
        }

        public void Dispose()
        {
            form.Invoke(new Action(form.Close));
        }
    }
}
