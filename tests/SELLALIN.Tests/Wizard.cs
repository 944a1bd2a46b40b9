using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// The wizard keeps its state in Form1's static fields: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SELLALIN.Tests
{
    /// <summary>
    /// Opens Form1 on the UI thread, as Program.Main does, and drives it from the test's thread.
    /// </summary>
    internal sealed class Wizard : IDisposable
    {
        public readonly Form1 Form;

        private Wizard(Form1 form)
        {
            Form = form;
        }

        // One UI thread for the whole run, as one wizard process has.
        private static readonly Lazy<SynchronizationContext> UiThread = new Lazy<SynchronizationContext>(() =>
        {
            SynchronizationContext context = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                context = new WindowsFormsSynchronizationContext();
                SynchronizationContext.SetSynchronizationContext(context);
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.Wait();
            return context;
        });

        // The programs as a new process has them: "Далее >>" drops those of the modes left unchecked.
        private static readonly List<SetupInfo> Requirements = new List<SetupInfo>(Form1.Requirements);

        public static Wizard Start()
        {
            // A new wizard process begins at the first stage, with nothing queued, and here nothing installed.
            Form1.Stage = 0;
            Form1.Requirements.Clear();
            Form1.Requirements.AddRange(Requirements);
            Form1.requiredToInstall.Clear();
            Form1.queueToInstall.Clear();
            Form1.countInstalledSucc = Form1.countInstalledFail = 0;
            Form1.forceReinstallRequired = false;
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", false);
            Form1 form = null;
            UiThread.Value.Send(_ =>
            {
                form = new Form1();
                form.Show();
            }, null);
            return new Wizard(form);
        }

        public T Control<T>(string name) where T : Control => (T)Form.Controls.Find(name, true)[0];

        public T Invoke<T>(Func<T> read) => (T)Form.Invoke(read);

        public void Invoke(Action action) => Form.Invoke(action);

        public void WaitUntil(Func<bool> condition, int seconds = 180)
        {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            while (!Invoke(condition))
            {
                Assert.True(DateTime.Now < deadline, "the wizard did not get there in " + seconds + "s");
                Thread.Sleep(250);
            }
        }

        public void Dispose()
        {
            Invoke(Form.Close);
        }
    }
}
