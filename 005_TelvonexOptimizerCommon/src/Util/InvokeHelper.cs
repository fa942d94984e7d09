using System.Windows.Forms;

namespace Telvonex.OptimizerCommon.Util
{
    /// <summary>
    /// Provides helper method for performing checks before invoking delegates.
    /// This is useful when a control is ready for showing (has been created) but its handle is not yet created.
    /// </summary>
    public static class InvokeHelper
    {
        public static void InvokeIfRequired(this Control control, MethodInvoker action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action.Invoke();
            }
        }
    }
}
