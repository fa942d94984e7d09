/*
 * A themed dialog that shows a message with a running marquee bar while work is under way, then
 * shows a final message through the Close(string, ...) overload. The caller opens the form and
 * later calls that overload. It stops the marquee and can close the form after a delay without
 * blocking the caller. WindowLocation must be set before the form loads, because the Load handler
 * moves the window there.
 */
using Telvonex.LoggerRegistryConfig;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using VideoOS.Platform;

namespace Telvonex.OptimizerCommon.UI.Elements
{
    /// <summary>
    /// Dialog displayed while performing a time-taking operation.
    /// It doesn't provide an option to cancel or abort.
    /// </summary>
    public partial class ProgressDisplay : OptimizerForm
    {
        /// <summary>
        /// The content of the info display.
        /// </summary>
        public string InfoText { get; set; }
        /// <summary>
        /// Read only in the Load handler, so changing it after the form is shown has no effect; if
        /// never set it is the point (0, 0).
        /// </summary>
        public System.Drawing.Point WindowLocation { get; set; }

        /// <summary>
        /// Show progress while performing tasks.
        /// </summary>
        /// <param name="text">Text should be enough to tell the user what is happening.
        /// Eg: "Generating rules."</param>
        public ProgressDisplay(string text)
        {
            InfoText = text;

            InitializeComponent();
            ClientControl.Instance.RegisterUIControlForAutoTheming(this);
            infoLabel.Text = InfoText;
            this.marqueeBar1.Start();
        }

        /// <summary>
        /// Stops the progress animation and displays the given text.
        /// <br/>If autoClose is true, the dialog is closed after closeMessageDuration milliseconds.
        /// </summary>
        /// <param name="text">Text that needs to be displayed when the operation has finished.</param>
        /// <param name="autoClose">true if the dialog has to be closed after a delay.</param>
        /// <param name="closeMessageDuration">Delay in milliseconds before the dialog is closed.</param>
        public void Close(string text, bool autoClose = false, int closeMessageDuration = 0)
        {
            // Without autoClose the form stays open showing the final text until the user or
            // caller closes it.
            this.marqueeBar1.Stop();
            this.marqueeBar1.Visible = false;
            infoLabel.Text = text;
            if (autoClose)
            {
                // The delay task is not awaited, so this method returns at once; a failure is
                // handed to LogError with the given message.
                DelayedCloseAsync(closeMessageDuration).LogError("Failed to close progress display");
            }
        }

        private async Task DelayedCloseAsync(int delay)
        {
            // The await resumes on the calling synchronization context, so when this is started
            // from the UI thread, base.Close also runs on the UI thread.
            await Task.Delay(delay);
            base.Close();
        }

        private void ProgressDisplay_Load(object sender, EventArgs e)
        {
            this.Location = WindowLocation;
        }
    }
}
