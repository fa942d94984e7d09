using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using UpgradeTasks;

namespace Telvonex.Tests.TaskWindowPeer
{
    /// <summary>
    /// "ok": one action that waits until the window has been looked at; prints the label and the
    /// marquee bar's visibility while it runs. "cancel": one action that waits for the token; waits
    /// for the Cancel button, prints when it appeared and clicks it. Prints the window's result.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var release = new ManualResetEventSlim();
            var actions = new List<ActionDefinition>
            {
                args[0] == "ok"
                    ? new ActionDefinition(ct => release.Wait(ct), "First step")
                    : new ActionDefinition(ct => Task.Delay(Timeout.Infinite, ct).Wait(), "Waiting"),
            };

            var window = new TaskWindow(actions);
            window.Shown += (s, e) => window.BeginInvoke(new Action(() =>
            {
                var label = window.Controls.Find("descriptionLabel", true)[0];
                var cancelButton = (Button)window.Controls.Find("cancelButton", true)[0];
                Console.WriteLine("label: " + label.Text);
                Console.WriteLine("marquee visible: " + window.Controls.Find("marqueeBar", true)[0].Visible);
                Console.WriteLine("cancel visible: " + cancelButton.Visible);
                if (args[0] == "ok")
                {
                    release.Set();
                    return;
                }

                var stopwatch = Stopwatch.StartNew();
                while (!cancelButton.Visible && stopwatch.Elapsed < TimeSpan.FromSeconds(40))
                {
                    Application.DoEvents();
                    Thread.Sleep(100);
                }

                Console.WriteLine("cancel appeared after: " + (int)stopwatch.Elapsed.TotalSeconds);
                cancelButton.PerformClick();
            }));
            Application.Run(window);
            Console.WriteLine("result: " + window.DialogResult);
        }
    }
}
