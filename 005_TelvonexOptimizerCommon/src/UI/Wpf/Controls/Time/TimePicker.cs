/*
 * Edits a TimeSpan of hours and minutes through two text boxes and two repeat buttons from the
 * template. Each text change is checked, and text that does not parse to an hour in 0–23 or a
 * minute in 0–59 reverts to the last valid text. A value is committed to Time only when a box
 * loses focus. The repeat buttons step whichever field last got focus, stopping at the range ends.
 * When Time changes, OnTimeChanged raises TimeChanged and rewrites both boxes with isUpdatingTime
 * set so validation ignores that rewrite.
 */
#nullable enable
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CommunityToolkit.Mvvm.Input;

namespace Telvonex.OptimizerCommon.UI.Wpf.Controls.Time
{
    [Localizable(false)]
    public class TimePicker : UserControl
    {
        /// <summary>
        /// Any TimeSpan is accepted, but only its Hours and Minutes components are shown, so 1 day
        /// 2 hours 30 seconds displays as 02:00. Each user edit rebuilds the value with zero
        /// seconds.
        /// </summary>
        public static readonly DependencyProperty TimeProperty =
            DependencyProperty.Register(nameof(Time), typeof(TimeSpan), typeof(TimePicker),
                new FrameworkPropertyMetadata(TimeSpan.Zero, OnTimeChanged) { BindsTwoWayByDefault = true });

        private const string HoursElementName = "PART_Hours";
        private const string MinutesElementName = "PART_Minutes";
        private const string NextElementName = "PART_Next";
        private const string PreviousElementName = "PART_Previous";
        private TextBox? hoursTextBox;
        private TextBox? minutesTextBox;
        /// <summary>
        /// While set, ValidateHours and ValidateMinutes return at once, so OnTimeChanged's own text
        /// writes are not validated.
        /// </summary>
        private bool isUpdatingTime;
        /// <summary>
        /// Last valid text of each box; a keystroke that makes the text invalid restores it.
        /// </summary>
        private string? currMinutesText;
        private string? currHoursText;
        /// <summary>
        /// Not reset on lost focus, so the buttons keep stepping the last focused field. It starts
        /// false, so hours are stepped until the minutes box is focused.
        /// </summary>
        private bool minutesInFocus;

        static TimePicker()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TimePicker),
                new FrameworkPropertyMetadata(typeof(TimePicker)));
        }

        public event EventHandler? TimeChanged;

        public TimeSpan Time
        {
            get { return (TimeSpan)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();

                hoursTextBox = GetTemplateChild(HoursElementName) as TextBox;
                if (hoursTextBox != null)
                {
                    // Two-digit format turns 7 hours into 07; the same text becomes the first
                    // revert point.
                    hoursTextBox.Text = Time.Hours.ToString("D2");
                    currHoursText = hoursTextBox.Text;
                    hoursTextBox.LostFocus += HoursTextBox_LostFocus;
                    hoursTextBox.TextChanged += HoursTextBox_TextChanged;
                    // Both boxes share this handler, which tells them apart by reference.
                    hoursTextBox.GotFocus += TextBox_GotFocus;
                }
                minutesTextBox = GetTemplateChild(MinutesElementName) as TextBox;
                if (minutesTextBox != null)
                {
                    minutesTextBox.Text = Time.Minutes.ToString("D2");
                    currMinutesText = minutesTextBox.Text;
                    minutesTextBox.LostFocus += MinutesTextBox_LostFocus;
                    minutesTextBox.TextChanged += MinutesTextBox_TextChanged;
                    minutesTextBox.GotFocus += TextBox_GotFocus;
                }

                if (GetTemplateChild(PreviousElementName) is RepeatButton previous)
                {
                    previous.Command = new RelayCommand(Decrement);
                }

                if (GetTemplateChild(NextElementName) is RepeatButton next)
                {
                    next.Command = new RelayCommand(Increment);
                }
            }
            catch (Exception e)
            {
                Tracker.Instance.TrackException(e);
            }
        }

        private static void OnTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (d is TimePicker timePicker)
                {
                    // Raised before the boxes are rewritten; DateTimePicker's handler reads only
                    // Time.
                    timePicker.TimeChanged?.Invoke(timePicker, EventArgs.Empty);
                    timePicker.isUpdatingTime = true;

                    if (timePicker.hoursTextBox != null)
                    {
                        // Assigning Text raises TextChanged and so ValidateHours, which returns
                        // early because of the flag.
                        timePicker.hoursTextBox.Text = timePicker.Time.Hours.ToString("D2");
                    }
                    if (timePicker.minutesTextBox != null)
                    {
                        timePicker.minutesTextBox.Text = timePicker.Time.Minutes.ToString("D2");
                    }

                    timePicker.isUpdatingTime = false;
                }
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex);
            }
        }

        private void Increment()
        {
            try
            {
                // Steps one unit without wrapping: 23:10 with hours selected stays 23:10, and
                // 10:59 with minutes selected stays 10:59.
                Time = minutesInFocus
                    ? new TimeSpan(Time.Hours, Math.Min(59, Time.Minutes + 1), 0)
                    : new TimeSpan(Math.Min(23, Time.Hours + 1), Time.Minutes, 0);
            }
            catch (Exception e)
            {
                Tracker.Instance.TrackException(e);
            }
        }

        private void Decrement()
        {
            try
            {
                // Floors at zero: 00:05 with hours selected stays 00:05.
                Time = minutesInFocus
                    ? new TimeSpan(Time.Hours, Math.Max(0, Time.Minutes - 1), 0)
                    : new TimeSpan(Math.Max(0, Time.Hours - 1), Time.Minutes, 0);
            }
            catch (Exception e)
            {
                Tracker.Instance.TrackException(e);
            }
        }

        private void HoursTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Padding on leaving the box turns 7 into 07 and an empty box into 00 before both
            // boxes are committed to Time.
            ValidateHours(pad: true);
            UpdateTime();
        }

        private void HoursTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // No padding while typing, so a single digit can stand on the way to two.
            ValidateHours(pad: false);
        }

        private void MinutesTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateMinutes(pad: true);
            UpdateTime();
        }

        private void MinutesTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateMinutes(pad: false);
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                minutesInFocus = ReferenceEquals(sender, minutesTextBox);
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex);
            }
        }

        private void ValidateHours(bool pad)
        {
            try
            {
                if (isUpdatingTime == false)
                {
                    // Any valid text, including empty, becomes the new revert point.
                    if (TryGetHours(out var _))
                    {
                        if (pad)
                        {
                            hoursTextBox!.Text = hoursTextBox.Text.PadLeft(2, '0');
                        }
                        currHoursText = hoursTextBox!.Text;
                    }
                    else if (string.IsNullOrEmpty(hoursTextBox!.Text) == false)
                    {
                        // Typing 5 after 2 gives 25, which fails the 0–23 check and reverts to 2
                        // with the caret at the end. This assignment re-enters the method through
                        // TextChanged, where the restored text passes.
                        hoursTextBox.Text = currHoursText!;
                        hoursTextBox.CaretIndex = hoursTextBox.Text.Length;
                    }
                }
            }
            catch (Exception e)
            {
                Tracker.Instance.TrackException(e);
            }
        }

        /// <summary>
        /// Same rules as ValidateHours, with the range 0–59 and the minutes revert text.
        /// </summary>
        private void ValidateMinutes(bool pad)
        {
            try
            {
                if (isUpdatingTime == false)
                {
                    if (TryGetMinutes(out var _))
                    {
                        if (pad)
                        {
                            minutesTextBox!.Text = minutesTextBox.Text.PadLeft(2, '0');
                        }
                        currMinutesText = minutesTextBox!.Text;
                    }
                    else if (string.IsNullOrEmpty(minutesTextBox!.Text) == false)
                    {
                        minutesTextBox.Text = currMinutesText!;
                        minutesTextBox.CaretIndex = minutesTextBox.Text.Length;
                    }
                }
            }
            catch (Exception e)
            {
                Tracker.Instance.TrackException(e);
            }
        }

        private bool TryGetHours(out int hours)
        {
            // An empty box counts as 0, so clearing a field and leaving it sets that part of the
            // time to zero.
            if (hoursTextBox!.Text.Length == 0)
            {
                hours = 0;
                return true;
            }
            // int.TryParse accepts a leading sign and surrounding whitespace by default, so text
            // such as +5 also reaches the range check.
            return int.TryParse(hoursTextBox.Text, out hours) && hours >= 0 && hours <= 23;
        }

        private bool TryGetMinutes(out int minutes)
        {
            if (minutesTextBox!.Text.Length == 0)
            {
                minutes = 0;
                return true;
            }
            return int.TryParse(minutesTextBox.Text, out minutes) && minutes >= 0 && minutes <= 59;
        }

        private void UpdateTime()
        {
            // Both boxes are re-read, so leaving one box also commits the valid text in the other.
            // SetCurrentValue keeps any binding on Time.
            if (TryGetHours(out var hours) && TryGetMinutes(out var minutes))
            {
                SetCurrentValue(TimeProperty, new TimeSpan(hours, minutes, 0));
            }
        }
    }
}
