/*
 * Combines a calendar and a TimePicker taken from the control template into one DateTime value
 * that binds two-way by default. OnApplyTemplate finds both parts, pushes the current value into
 * them and then subscribes to their change events. User edits in either part flow back through
 * UpdateDateTime, which recombines the selected date and the time of day. Changes to the DateTime
 * property flow the other way in OnDateTimeChanged, which sets isUpdating so the parts' change
 * events do not write a value back.
 */
#nullable enable
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Telvonex.OptimizerCommon.UI.Wpf.Controls.Time
{
    [Localizable(false)]
    public class DateTimePicker : UserControl
    {
        /// <summary>
        /// The default is the local time read once when the class is initialized, so every picker
        /// without its own value starts at that same moment, not at its creation time.
        /// </summary>
        public static readonly DependencyProperty DateTimeProperty =
            DependencyProperty.Register(
                "DateTime",
                typeof(DateTime),
                typeof(DateTimePicker),
                new FrameworkPropertyMetadata(DateTime.UtcNow.ToLocalTime(), OnDateTimeChanged) { BindsTwoWayByDefault = true });

        public static readonly DependencyProperty ShowTimeSelectionProperty =
            DependencyProperty.Register(
                "ShowTimeSelection",
                typeof(bool),
                typeof(DateTimePicker),
                new FrameworkPropertyMetadata(true, OnShowTimeSelectionChanged));

        /// <summary>
        /// OnApplyTemplate dereferences both parts, so a template lacking either throws there; the
        /// exception is tracked and the picker stays unwired.
        /// </summary>
        private const string CalendarElementName = "PART_Date";
        private const string TimePickerElementName = "PART_Time";
        private Calendar? calendar;
        private TimePicker? timePicker;
        /// <summary>
        /// Set while OnDateTimeChanged writes into the parts, so their change handlers skip
        /// UpdateDateTime instead of writing back a half-updated value, such as a new date combined
        /// with the old time.
        /// </summary>
        private bool isUpdating;

        static DateTimePicker()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DateTimePicker),
                new FrameworkPropertyMetadata(typeof(DateTimePicker)));
        }

        public DateTimePicker()
        {
            // Subscribed on the picker itself because capture events bubble up from the calendar's
            // inner elements, which the handler picks out by OriginalSource.
            GotMouseCapture += Calendar_GotMouseCapture;
        }

        public event EventHandler? DateTimeChanged;

        public DateTime DateTime
        {
            get { return (DateTime)GetValue(DateTimeProperty); }
            set { SetValue(DateTimeProperty, value); }
        }

        public bool ShowTimeSelection
        {
            get { return (bool)GetValue(ShowTimeSelectionProperty); }
            set { SetValue(ShowTimeSelectionProperty, value); }
        }

        /// <summary>
        /// Null until OnApplyTemplate has found the calendar; DateTimeRangePicker uses this
        /// collection to block days outside its range.
        /// </summary>
        public CalendarBlackoutDatesCollection? BlackoutDates => calendar?.BlackoutDates;

        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();

                calendar = GetTemplateChild(CalendarElementName) as Calendar;
                timePicker = GetTemplateChild(TimePickerElementName) as TimePicker;

                // SpecifyKind only relabels the value as local without converting it, so 10:30
                // stays 10:30 whatever Kind it carried.
                var localDateTime = DateTime.SpecifyKind(DateTime, DateTimeKind.Local);
                calendar!.SelectedDate = localDateTime.Date;
                calendar.DisplayDate = localDateTime.Date;
                // Subscribing after the initial values are set keeps that setup from calling
                // UpdateDateTime.
                calendar.SelectedDatesChanged += Calendar_SelectedDatesChanged;

                timePicker!.Time = localDateTime.TimeOfDay;
                timePicker.TimeChanged += TimePicker_TimeChanged;
                timePicker.Visibility = ShowTimeSelection ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception e)
            {
                Tracker.Instance.TrackException(e);
            }
        }

        private static void OnDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (d is DateTimePicker dateTimePicker)
                {
                    // Raised before the parts are synchronised; DateTimeRangePicker's handlers
                    // read only the DateTime property, not the parts.
                    dateTimePicker.DateTimeChanged?.Invoke(dateTimePicker, EventArgs.Empty);

                    dateTimePicker.isUpdating = true;

                    var localDateTime = DateTime.SpecifyKind(dateTimePicker.DateTime, DateTimeKind.Local);

                    if (dateTimePicker.calendar != null)
                    {
                        dateTimePicker.calendar.SelectedDate = localDateTime.Date;
                        dateTimePicker.calendar.DisplayDate = localDateTime.Date;
                    }

                    if (dateTimePicker.timePicker != null)
                    {
                        dateTimePicker.timePicker.Time = localDateTime.TimeOfDay;
                    }

                    dateTimePicker.isUpdating = false;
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
                if (d is DateTimePicker dateTimePicker && dateTimePicker.timePicker != null)
                {
                    dateTimePicker.timePicker.Visibility = dateTimePicker.ShowTimeSelection ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex);
            }
        }

        private void TimePicker_TimeChanged(object? sender, EventArgs e)
        {
            try
            {
                if (isUpdating == false)
                {
                    UpdateDateTime();
                }
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex);
            }
        }

        private void Calendar_SelectedDatesChanged(object? sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (isUpdating == false)
                {
                    UpdateDateTime();
                }
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex);
            }
        }

        /// <summary>
        /// Only capture taken by a calendar day button or calendar item is released; other elements
        /// keep theirs.
        /// </summary>
        private void Calendar_GotMouseCapture(object sender, MouseEventArgs e)
        {
            try
            {
                // This fixes a strange behaviour
                // If the datetime picker is used inside a Popup (such as the ComboTreeView),
                // select a date and then open the ComboTreeView again, the calendar
                // will sometimes select a random day when moving with the mouse.
                // This solves the issue.
                if (e.OriginalSource is UIElement element
                    && (element is CalendarDayButton || element is CalendarItem))
                {
                    element.ReleaseMouseCapture();
                }
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex);
            }
        }

        private void UpdateDateTime()
        {
            // Adds the time part's TimeSpan to the selected day at midnight, so a selected day
            // plus 14:05 gives that day at 14:05. SetCurrentValue keeps any binding on DateTime.
            // If no date is selected, .Value throws, the calling handler tracks it, and DateTime
            // is left unchanged.
            SetCurrentValue(DateTimeProperty, DateTime.SpecifyKind(calendar!.SelectedDate!.Value, DateTimeKind.Local) + timePicker!.Time);
        }
    }
}
