/*
 * Edits a TimeRange through two DateTimePicker parts, one for the start and one for the end, and
 * raises Apply and Cancel from optional template buttons. OnApplyTemplate copies the range into
 * the pickers, builds their templates, blacks out impossible days and only then subscribes to
 * their DateTimeChanged events. A user edit keeps the start strictly before the end by moving the
 * edited picker by a minute, then rebuilds the other picker's blackout and writes the range back.
 * An external TimeRange change is pushed into both pickers with isUpdatingTimeRange set so those
 * handlers stay silent.
 */
#nullable enable
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Telvonex.OptimizerCommon.Util.Data;
using CommunityToolkit.Mvvm.Input;

namespace Telvonex.OptimizerCommon.UI.Wpf.Controls.Time
{
    [Localizable(false)]
    public class DateTimeRangePicker : UserControl
    {
        /// <summary>
        /// The default spans from one day before the moment the class was initialized up to that
        /// moment, computed once and shared by every instance without its own range.
        /// </summary>
        public static readonly DependencyProperty TimeRangeProperty =
            DependencyProperty.Register(
                nameof(TimeRange),
                typeof(TimeRange),
                typeof(DateTimeRangePicker),
                new FrameworkPropertyMetadata(new TimeRange(DateTime.UtcNow.ToLocalTime().AddDays(-1), DateTime.UtcNow.ToLocalTime()), OnTimeRangeChanged)
                {
                    BindsTwoWayByDefault = true
                });

        public static readonly DependencyProperty ShowTimeSelectionProperty =
            DependencyProperty.Register(
                nameof(ShowTimeSelection),
                typeof(bool),
                typeof(DateTimeRangePicker),
                new PropertyMetadata(true, OnShowTimeSelectionChanged));

        private const string FromElementName = "PART_FromDateTime";
        private const string ToElementName = "PART_ToDateTime";
        private const string ApplyElementName = "PART_Apply";
        private const string CancelElementName = "PART_Cancel";
        private DateTimePicker? fromPicker;
        private DateTimePicker? toPicker;
        /// <summary>
        /// Set while OnTimeRangeChanged writes both pickers, so the handlers do not clamp or write
        /// back an intermediate range that compares the new start with the old end.
        /// </summary>
        private bool isUpdatingTimeRange;
        /// <summary>
        /// Created in the constructor so OnTimeRangeChanged can call NotifyCanExecuteChanged before
        /// any template exists.
        /// </summary>
        private RelayCommand applyCommand;

        static DateTimeRangePicker()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DateTimeRangePicker),
                new FrameworkPropertyMetadata(typeof(DateTimeRangePicker)));
        }

        public DateTimeRangePicker()
        {
            // CanExecute reads TimeRange.IsEmpty at query time, so each range change must be
            // followed by NotifyCanExecuteChanged for a bound button to update its enabled state.
            applyCommand = new RelayCommand(
                () => Apply?.Invoke(this, EventArgs.Empty),
                () => !TimeRange.IsEmpty);
        }

        public event EventHandler? Apply;

        public event EventHandler? Cancel;

        public bool ShowTimeSelection
        {
            get { return (bool)GetValue(ShowTimeSelectionProperty); }
            set { SetValue(ShowTimeSelectionProperty, value); }
        }

        public TimeRange TimeRange
        {
            get { return (TimeRange)GetValue(TimeRangeProperty); }
            set { SetValue(TimeRangeProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();

                fromPicker = GetTemplateChild(FromElementName) as DateTimePicker;
                toPicker = GetTemplateChild(ToElementName) as DateTimePicker;
                fromPicker!.ShowTimeSelection = ShowTimeSelection;
                toPicker!.ShowTimeSelection = ShowTimeSelection;

                // These values are set before the handlers are subscribed below, so this first
                // copy triggers no clamping and no UpdateTimeRange.
                fromPicker.DateTime = DateTime.SpecifyKind(TimeRange.From, DateTimeKind.Local);
                toPicker.DateTime = DateTime.SpecifyKind(TimeRange.To, DateTimeKind.Local);

                // Forces the child pickers to build their templates now; otherwise their calendars
                // are still null, BlackoutDates returns null, and the blackout calls below throw.
                fromPicker.ApplyTemplate();
                toPicker.ApplyTemplate();

                BlackOutFromPicker();
                BlackOutToPicker();

                fromPicker.DateTimeChanged += FromPicker_DateTimeChanged;
                toPicker.DateTimeChanged += ToPicker_DateTimeChanged;

                if (GetTemplateChild(ApplyElementName) is Button applyButton)
                {
                    applyButton.Command = applyCommand;
                }
                if (GetTemplateChild(CancelElementName) is Button cancelButton)
                {
                    cancelButton.Command = new RelayCommand(() => Cancel?.Invoke(this, EventArgs.Empty));
                }
            }
            catch (Exception e)
            {
                Tracker.Instance.TrackException(e);
            }
        }

        private static void OnTimeRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (d is DateTimeRangePicker dateTimeRangePicker)
                {
                    // An empty range is not pushed into the pickers, which keep their last values;
                    // only the apply command is re-evaluated, which disables it.
                    if (dateTimeRangePicker.TimeRange.IsEmpty)
                    {
                        dateTimeRangePicker.applyCommand.NotifyCanExecuteChanged();
                        return;
                    }

                    dateTimeRangePicker.isUpdatingTimeRange = true;

                    if (dateTimeRangePicker.fromPicker != null && dateTimeRangePicker.toPicker != null)
                    {
                        // Clearing first matters because the calendar rejects a selected date that
                        // lies inside its blackout dates, and the old blackouts could cover the
                        // new start or end.
                        dateTimeRangePicker.fromPicker.BlackoutDates.Clear();
                        dateTimeRangePicker.toPicker.BlackoutDates.Clear();

                        dateTimeRangePicker.fromPicker.DateTime = DateTime.SpecifyKind(dateTimeRangePicker.TimeRange.From, DateTimeKind.Local);
                        dateTimeRangePicker.toPicker.DateTime = DateTime.SpecifyKind(dateTimeRangePicker.TimeRange.To, DateTimeKind.Local);
                        dateTimeRangePicker.BlackOutFromPicker();
                        dateTimeRangePicker.BlackOutToPicker();
                    }

                    dateTimeRangePicker.isUpdatingTimeRange = false;
                    dateTimeRangePicker.applyCommand.NotifyCanExecuteChanged();
                }
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex);
            }
        }

        private static void OnShowTimeSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (d is DateTimeRangePicker dateTimeRangePicker)
                {
                    // Before a template is applied the pickers are null, so this throws and is
                    // tracked; OnApplyTemplate copies the value later.
                    dateTimeRangePicker.fromPicker!.ShowTimeSelection = dateTimeRangePicker.ShowTimeSelection;
                    dateTimeRangePicker.toPicker!.ShowTimeSelection = dateTimeRangePicker.ShowTimeSelection;
                }
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex);
            }
        }

        private void ToPicker_DateTimeChanged(object? sender, EventArgs e)
        {
            try
            {
                if (isUpdatingTimeRange == false)
                {
                    // Keeps the end at least one minute after the start: with start 10:00 and a
                    // new end of 09:30, the end becomes 10:01. That assignment re-enters this
                    // handler, which now finds the order valid and runs the blackout and range
                    // update.
                    if (fromPicker!.DateTime >= toPicker!.DateTime)
                    {
                        toPicker.DateTime = fromPicker.DateTime.AddMinutes(1);
                    }
                    BlackOutFromPicker();
                    UpdateTimeRange();
                }
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex);
            }
        }

        private void FromPicker_DateTimeChanged(object? sender, EventArgs e)
        {
            try
            {
                if (isUpdatingTimeRange == false)
                {
                    // With end 10:00 and a new start of 10:15, the start becomes 09:59; as in the
                    // end handler, the assignment re-enters this method once.
                    if (fromPicker!.DateTime >= toPicker!.DateTime)
                    {
                        fromPicker.DateTime = toPicker.DateTime.AddMinutes(-1);
                    }
                    BlackOutToPicker();
                    UpdateTimeRange();
                }
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex);
            }
        }

        private void UpdateTimeRange()
        {
            // Only a strictly ordered pair is written, so an equal or reversed pair leaves
            // TimeRange unchanged. SetCurrentValue keeps any binding on TimeRange. When WPF sees a
            // changed value it runs OnTimeRangeChanged, which rewrites the pickers with the same
            // values and rebuilds both blackouts.
            if (fromPicker!.DateTime < toPicker!.DateTime)
            {
                SetCurrentValue(TimeRangeProperty, new TimeRange(fromPicker.DateTime, toPicker.DateTime));
                applyCommand.NotifyCanExecuteChanged();
            }
        }

        private void BlackOutFromPicker()
        {
            fromPicker!.BlackoutDates.Clear();
            // Blocks days from the day after the end onward in the start calendar, so with the end
            // on day 10, days 11 and later cannot be picked as a start.
            fromPicker.BlackoutDates.Add(new CalendarDateRange(toPicker!.DateTime.AddDays(1), DateTime.MaxValue));
        }

        private void BlackOutToPicker()
        {
            toPicker!.BlackoutDates.Clear();
            // The end calendar blocks every day before the start's day, so an end can be picked on
            // the start's day or later.
            toPicker.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, fromPicker!.DateTime.AddDays(-1)));
        }
    }
}
