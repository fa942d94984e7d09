/*
 * Base form that sets the window icon from the Optimizer resource after the base load handling
 * runs.
 */
using System.Windows.Forms;
using Telvonex.OptimizerCommon.Properties;

namespace Telvonex.OptimizerCommon.UI
{
    public class OptimizerForm : Form
    {
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);

            this.Icon = Resources.Optimizer;
        }
    }
}
