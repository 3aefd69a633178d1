using System;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace GarreRa.Tests
{
    public class SettingFileTests
    {
        // Calls the control on the UI thread while xdotool answers the dialog or message box that
        // is open by then, one answer every 1.5 seconds, as a user at the screen would.
        private static T Answering<T>(UiHost host, Func<global::GarreRa.GarreRa, T> call, params string[][] answers)
        {
            // The answers are typed from another thread because the call blocks the UI thread
            // while its dialog is open.
            Thread keys = new Thread(() =>
            {
                foreach (string[] answer in answers)
                {
                    Thread.Sleep(1500);
                    foreach (string keystrokes in answer) Xdotool(keystrokes);
                }
            });
            keys.Start();
            // BeginInvoke runs the call on the UI thread without blocking this one, so the wait
            // below can time out.
            IAsyncResult pending = host.Control.BeginInvoke(call, host.Control);
            bool answered = pending.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(60));
            keys.Join();
            // On timeout, two Escapes close any dialog and message box still open, so the host can
            // be disposed.
            if (!answered)
            {
                Xdotool("key Escape");
                Xdotool("key Escape");
            }
            Assert.True(answered, "the dialog was not answered");
            return (T)host.Control.EndInvoke(pending);
        }

        private static void Xdotool(string arguments)
        {
            // Waiting for each run keeps the keystrokes in order.
            Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }).WaitForExit();
        }

        [Fact]
        public void OpenReturnsTheChosenFilesTextAndCancelReturnsNothing()
        {
            string path = Path.Combine(Path.GetTempPath(), "garrera-open.nle");
            File.WriteAllText(path, "encrypted-settings");
            using (UiHost host = new UiHost())
            {
                Assert.Equal("encrypted-settings", Answering(host, c => c.OpenLocalSettingFile(),
                    new[] { "type --delay 20 " + path, "key Return" }, new[] { "key Return" }));
                // Cancelling gives an empty string, not null.
                Assert.Equal("", Answering(host, c => c.OpenLocalSettingFile(), new[] { "key Escape" }));
            }
            File.Delete(path);
        }

        [Fact]
        public void SaveWritesTheTextUnderTheDefaultName()
        {
            string folder = Path.Combine(Path.GetTempPath(), "garrera-save");
            // The folder is emptied first, so the single file found afterwards is the one this
            // test wrote.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            using (UiHost host = new UiHost())
            {
                // The dialog starts with the default name selected: Home goes before it, to type the folder.
                Answering(host, c => c.SaveLocalSettingFile("MODELNAME", "abcdefg"),
                    new[] { "key Home", "type --delay 20 " + folder + "/", "key Return" }, new[] { "key Return" });
            }
            string[] files = Directory.GetFiles(folder);
            Assert.Single(files);
            // The default name is the model name, an underscore, 14 digits and ".nle".
            Assert.Matches(new Regex(@"^MODELNAME_\d{14}\.nle$"), Path.GetFileName(files[0]));
            Assert.Equal("abcdefg", File.ReadAllText(files[0]));
        }
    }
}
