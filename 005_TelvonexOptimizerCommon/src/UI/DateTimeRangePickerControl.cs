/*
 * Hosts the WPF date-time range picker in a WinForms user control and relays its Apply and Cancel
 * events. On Apply, the picker's TimeRange is copied into savedTimeRange before OnApply is raised.
 * StartDate and EndDate therefore give the last applied range, not the live selection. Cancel
 * leaves the saved range as it was. Theme changes reapply the hosted WPF resources to the picker.
 */
using Telvonex.OptimizerCommon.UI.Wpf.Controls.Time;
using Telvonex.OptimizerCommon.UI.Wpf.Theme;
using Telvonex.OptimizerCommon.Util.Data;
using System;
using System.Windows.Forms;

namespace Telvonex.OptimizerCommon.UI
{
    public partial class DateTimeRangePickerControl : UserControl
    {
        private TimeRange savedTimeRange;

        public DateTimeRangePickerControl()
        {
            // InitializeComponent must run first because it creates dateTimeRangePicker, which the
            // next line subscribes to; Dispose in the designer part unsubscribes the same
            // handlers.
            InitializeComponent();
            InitWpfDateTimePicker();
            ThemeHandler.Instance.ThemeChanged += Instance_ThemeChanged;
        }

        public event EventHandler OnApply;
        public event EventHandler OnCancel;

        public DateTimeRangePicker WpfDateTimePicker { get { return dateTimeRangePicker; } }
        public DateTime StartDate => savedTimeRange.From;
        public DateTime EndDate => savedTimeRange.To;

        private void InitWpfDateTimePicker()
        {
            dateTimeRangePicker.Apply += DateTimeRangePicker_Apply;
            dateTimeRangePicker.Cancel += DateTimeRangePicker_Cancel;
        }

        private void DateTimeRangePicker_Apply(object sender, System.EventArgs e)
        {
            try
            {
                savedTimeRange = dateTimeRangePicker.TimeRange;
                OnApply?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                // Exceptions thrown by subscribers are tracked, not rethrown, so they do not
                // escape the WPF event.
                Tracker.Instance.TrackException(ex);
            }
        }

        private void DateTimeRangePicker_Cancel(object sender, System.EventArgs e)
        {
            try
            {
                OnCancel?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex);
            }
        }

        private void Instance_ThemeChanged(object sender, System.EventArgs e)
        {
            try
            {
                HostedWpfResourcesHelper.SetHostedWpfControlResources(dateTimeRangePicker);
            }
            catch (System.Exception ex)
            {
                Tracker.Instance.TrackException(ex);
            }
        }
    }
}
