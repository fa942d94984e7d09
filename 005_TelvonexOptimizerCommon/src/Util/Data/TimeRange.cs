namespace Telvonex.OptimizerCommon.Util.Data
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;

    /// <summary>
    ///     A DateTime range with from and to dates.
    /// </summary>
    [DataContract]
    [Localizable(false)]
    public struct TimeRange : IComparable<TimeRange>
    {
        /// <summary>
        ///     Creates a new <see cref="TimeRange"/> instance.
        /// </summary>
        /// <param name="from">The begining of the range.</param>
        /// <param name="to">The end of the range.</param>
        [JsonConstructor]
        public TimeRange(DateTime from, DateTime to)
        {
            if (from.Kind != to.Kind)
            {
                throw new ArgumentException("Cannot create time range with mixed kind");
            }

            if (to < from)
            {
                throw new ArgumentException("To must be later than From");
            }

            this.From = from;
            this.To = to;
        }

        /// <summary>
        ///     Gets an empty time range.
        /// </summary>
        public static TimeRange Empty => new TimeRange(new DateTime(0, DateTimeKind.Utc), new DateTime(0, DateTimeKind.Utc));

        /// <summary>
        ///     Gets the begining of the range.
        /// </summary>
        [DataMember(Name = nameof(From))]
        public DateTime From { get; }

        /// <summary>
        ///     Gets the end of the range.
        /// </summary>
        [DataMember(Name = nameof(To))]
        public DateTime To { get; }

        /// <summary>
        ///     Gets if this instance if an empty time range.
        /// </summary>
        public bool IsEmpty => this.To.Ticks == 0 && this.From.Ticks == 0;

        /// <summary>
        ///     Gets the duration of the time range.
        /// </summary>
        public TimeSpan Duration => this.To - this.From;

        /// <summary>
        ///     Gets DateTimeKind of the range.
        /// </summary>
        public DateTimeKind Kind => this.From.Kind;

        /// <summary>
        ///     Extends a time range up to a date time.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static TimeRange operator +(TimeRange a, DateTime b)
        {
            if (a.IsEmpty)
            {
                return new TimeRange(b, b);
            }

            if (a.Kind != b.Kind)
            {
                throw new ArgumentException("Mixing different DateTimeKind is not supported");
            }

            if (b < a.To)
            {
                return a;
            }

            return new TimeRange(a.From, b);

        }

        /// <summary>
        ///     Adds a time range to another time range.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static TimeRange operator +(TimeRange a, TimeRange b)
        {
            if (a.IsEmpty)
            {
                return b;
            }

            if (b.IsEmpty)
            {
                return a;
            }

            if (a.Kind != b.Kind)
            {
                throw new ArgumentException("Mixing different DateTimeKind is not supported");
            }

            if (a.To.Ticks < b.From.Ticks - 1 || b.To.Ticks < a.From.Ticks - 1)
            {
                throw new ArgumentException($"Cannot create continous time range ([{a}] + [{b}])");
            }

            return new TimeRange(GetMinTime(a.From, b.From), GetMaxTime(a.To, b.To));
        }

        /// <summary>
        ///     Minus a time range from another time range.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static TimeRange operator -(TimeRange a, TimeRange b)
        {
            if (a.IsEmpty)
            {
                return Empty;
            }

            if (b.IsEmpty)
            {
                return a;
            }

            if (a.Kind != b.Kind)
            {
                throw new ArgumentException("Mixing different DateTimeKind is not supported");
            }

            DateTime minDate;
            DateTime maxDate;

            if (b.From <= a.From)
            {
                minDate = GetMaxTime(a.From, AddOneTick(b.To));
                maxDate = a.To;
            }
            else if (b.To >= a.To)
            {
                minDate = a.From;
                maxDate = GetMinTime(a.To, SubtractOneTick(b.From));
            }
            else
            {
                throw new ArgumentException($"Cannot create continous time range ([{a}] - [{b}])");
            }

            if (minDate > maxDate)
            {
                return Empty;
            }

            return new TimeRange(minDate, maxDate);
        }

        public static bool operator ==(TimeRange a, TimeRange b) => a.Equals(b);

        public static bool operator !=(TimeRange a, TimeRange b) => !a.Equals(b);

        public override bool Equals(object obj)
        {
            if (obj is TimeRange)
            {
                var other = (TimeRange)obj;
                return this.From == other.From && this.To == other.To;
            }

            return false;
        }

        public override int GetHashCode()
        {
            var hashCode = -1676728671;
            hashCode = (hashCode * -1521134295) + this.From.GetHashCode();
            return (hashCode * -1521134295) + this.To.GetHashCode();
        }

        public override string ToString()
        {
            if (this.IsEmpty)
            {
                return "<Empty>";
            }

            return $"{this.From.ToLocalTime()} -> {this.To.ToLocalTime()}";
        }

        public int CompareTo(TimeRange other)
        {
            var fromResult = this.From.CompareTo(other.From);
            return fromResult != 0
                ? fromResult
                : this.To.CompareTo(other.To);
        }

        private static DateTime AddOneTick(DateTime dateTime)
        {
            return dateTime == DateTime.MaxValue ? DateTime.MaxValue : dateTime.AddTicks(1);
        }

        private static DateTime SubtractOneTick(DateTime dateTime)
        {
            return dateTime == DateTime.MinValue ? DateTime.MinValue : dateTime.AddTicks(-1);
        }

        private static DateTime GetMinTime(DateTime a, DateTime b)
        {
            return new DateTime(Math.Min(a.Ticks, b.Ticks), a.Kind);
        }

        private static DateTime GetMaxTime(DateTime a, DateTime b)
        {
            return new DateTime(Math.Max(a.Ticks, b.Ticks), a.Kind);
        }
    }
}
