using System.Windows.Forms;

namespace Telvonex.OptimizerCommon.UI
{
    /// <summary>
    /// Create a DateTimeRangePicker inside a control that can be added to a toolstrip
    /// </summary>
    public class ToolStripDateTimePicker : ToolStripControlHost
    {
        public ToolStripDateTimePicker()
            : base(new DateTimeRangePickerControl())
        {
        }

        public DateTimeRangePickerControl Picker
        {
            get { return Control as DateTimeRangePickerControl; }
        }
    }
}
