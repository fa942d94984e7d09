using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace Telvonex.Tests.OptimizerCommonUI
{
    /// <summary>
    /// One thread with a message loop for every WinForms test, as a program has one UI thread: Mono
    /// sends posted work (Control.BeginInvoke, the WinForms synchronization context) to the thread
    /// that made the first control, so the controls are made and pumped there.
    /// </summary>
    internal static class UiThread
    {
        private static readonly Lazy<Control> Marshaller = new Lazy<Control>(() =>
        {
            Control control = null;
            using (var ready = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    control = new Control();
                    control.CreateControl();
                    ready.Set();
                    Application.Run();
                }) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.Wait();
            }

            return control;
        });

        public static void Run(Action action)
        {
            Exception error = null;
            Marshaller.Value.Invoke((MethodInvoker)(() =>
            {
                var context = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(context);
                }
            }));
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }
    }
}
