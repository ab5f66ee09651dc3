using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AdjustorRZ;
using ModuleStub;

namespace Tests
{
    /// <summary>
    /// A linked pty pair made by socat, with the module stand-in answering on one end; Port is the
    /// other end, for the programs.
    /// </summary>
    public sealed class ModuleLine : IDisposable
    {
        public readonly Module Module = new Module();
        public readonly string Port;
        private readonly Process socat;

        public ModuleLine(bool answer = true)
        {
            string dir = Path.Combine(Path.GetTempPath(), "xbee-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Port = Path.Combine(dir, "port");
            string modulePath = Path.Combine(dir, "module");
            socat = Process.Start(new ProcessStartInfo("socat",
                string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", Port, modulePath)) { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(Port) && File.Exists(modulePath)); i++) Thread.Sleep(20);
            if (!answer) return;
            Stream stream = new FileStream(modulePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            new Thread(() => Module.Serve(stream)) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            socat.Kill();
            socat.WaitForExit();
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true).Single();
        }

        /// <summary>The main window as Program makes it, set to this line's port.</summary>
        public AdjustorRZMainForm OpenAdjustor(bool api)
        {
            UseFormsContext();
            AdjustorRZMainForm form = new AdjustorRZMainForm();
            form.Show();
            Find<ComboBox>(form, "portComboBox").Text = Port;
            Find<CheckBox>(form, "apiCheckBox").Checked = api;
            return form;
        }

        /// <summary>
        /// Installs the context that Application.Run gives the programs, so that a controller's
        /// completion comes back to this thread as it does there.
        /// </summary>
        public static void UseFormsContext()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // Mono's context posts through one static control, made on the thread that first used
            // the class; xunit may run a later test on another thread, so it is made anew here.
            var shared = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            if (shared != null)
            {
                Control control = new Control();
                control.CreateControl();
                shared.SetValue(null, control);
            }
        }

        /// <summary>Clicks the button and waits until it is enabled again; returns the status.</summary>
        public static string Click(Form form, string button)
        {
            Button b = Find<Button>(form, button);
            // A button on a hidden tab page ignores PerformClick, so its page is shown first.
            ((TabControl)b.Parent.Parent).SelectedTab = (TabPage)b.Parent;
            b.PerformClick();
            PumpUntil(() => Find<Button>(form, button).Enabled);
            return Find<Label>(form, "statusLabel").Text;
        }

        /// <summary>Raises a control's event as the user's action would, through its On... method.</summary>
        public static void Raise(Control control, string method, EventArgs args)
        {
            control.GetType().GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new[] { args.GetType() }, null)
                .Invoke(control, new object[] { args });
        }

        /// <summary>Pumps the message loop until the condition holds, for at most 60 s.</summary>
        public static void PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
