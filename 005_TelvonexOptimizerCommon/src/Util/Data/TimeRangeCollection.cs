namespace Telvonex.OptimizerCommon.Util.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;

    /// <summary>
    ///     A collection with sorted unique non-overlapping <see cref="TimeRange"/> items.
    /// </summary>
    [DataContract]
    [Localizable(false)]
    public class TimeRangeCollection
    {
        private SortedSet<TimeRange> timeRanges = new SortedSet<TimeRange>();

        /// <summary>
        ///     Initializes a new instance of the <see cref="TimeRangeCollection"/> class.
        /// </summary>
        public TimeRangeCollection()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="TimeRangeCollection"/> class.
        /// </summary>
        /// <param name="timeRange">Initial value.</param>
        public TimeRangeCollection(TimeRange timeRange)
        {
            if (!timeRange.IsEmpty)
            {
                this.timeRanges.Add(timeRange);
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="TimeRangeCollection"/> class.
        /// </summary>
        /// <param name="from">Initial <see cref="TimeRange"/> from.</param>
        /// <param name="to">Initial <see cref="TimeRange"/> to.</param>
        public TimeRangeCollection(DateTime from, DateTime to)
            : this(new TimeRange(from, to))
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="TimeRangeCollection"/> class.
        /// </summary>
        /// <param name="timeRangeCollection">The current timerange collection.</param>
        public TimeRangeCollection(TimeRangeCollection timeRangeCollection)
            : this(timeRangeCollection.Items)
        {
        }

        [JsonConstructor]
        private TimeRangeCollection(IReadOnlyList<TimeRange> items)
        {
            this.Items = items;
        }

        /// <summary>
        ///     Gets all items inside.
        /// </summary>
        [DataMember(Name = nameof(Items))]
        public IReadOnlyList<TimeRange> Items
        {
            get => this.timeRanges.ToList();

            set
            {
                if (HasOverlaps(value))
                {
                    throw new ArgumentException("Item list can not contain overlapping time intervals.");
                }

                if (value.Any(t => t.IsEmpty))
                {
                    throw new ArgumentException("Item list should not contain empty time intervals.");
                }

                this.timeRanges = new SortedSet<TimeRange>(value);
            }
        }

        /// <summary>
        ///     Gets if is empty.
        /// </summary>
        public bool IsEmpty => this.timeRanges.Count == 0;

        /// <summary>
        ///     Gets date from.
        /// </summary>
        public DateTime From => this.IsEmpty ? TimeRange.Empty.From : this.timeRanges.First().From;

        /// <summary>
        ///     Gets date to.
        /// </summary>
        public DateTime To => this.IsEmpty ? TimeRange.Empty.To : this.timeRanges.Last().To;

        /// <summary>
        ///     Gets <see cref="TimeRange"/> from <see cref="From"/> to <see cref="To"/>.
        /// </summary>
        public TimeRange Total => new TimeRange(this.From, this.To);

        /// <summary>
        ///     Gets duration of all timeranges
        /// </summary>
        public TimeSpan Duration => new TimeSpan(this.timeRanges.Sum(t => t.Duration.Ticks));

        /// <summary>
        ///     Gets DateTimeKind of the range.
        /// </summary>
        public DateTimeKind Kind => this.IsEmpty ? DateTimeKind.Unspecified : this.timeRanges.First().Kind;

        /// <summary>
        ///     Gets the spaces between the time ranges.
        /// </summary>
        public TimeRangeCollection Gaps
        {
            get
            {
                var result = new List<TimeRange>();
                TimeRange? previous = null;

                foreach (var timeRange in this.timeRanges)
                {
                    if (previous != null)
                    {
                        result.Add(new TimeRange(AddOneTick(previous.Value.To), SubtractOneTick(timeRange.From)));
                    }

                    previous = timeRange;
                }

                return new TimeRangeCollection(result);
            }
        }

        public static TimeRangeCollection operator +(TimeRangeCollection a, TimeRangeCollection b)
        {
            var result = new TimeRangeCollection(a.Items);

            foreach (var timeRange in b.Items)
            {
                result.Add(timeRange);
            }

            return result;
        }

        /// <summary>
        ///     Minus a time range from a collection.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static TimeRangeCollection operator -(TimeRangeCollection a, TimeRangeCollection b)
        {
            var result = new TimeRangeCollection(a.Items);

            foreach (var item in b.Items)
            {
                result.Remove(item);
            }

            return result;
        }

        /// <summary>
        ///     Adds a time range to the current time range
        /// </summary>
        /// <param name="newTimeRange"></param>
        /// <exception cref="ArgumentException"></exception>
        public void Add(TimeRange newTimeRange)
        {
            if (newTimeRange.IsEmpty)
            {
                return;
            }

            if (!this.IsEmpty && this.Kind != newTimeRange.Kind)
            {
                throw new ArgumentException("Mixing different DateTimeKind is not supported");
            }

            var overlappingTimeRanges = this.GetOverlappingTimeRanges(newTimeRange);

            foreach (var timeRange in overlappingTimeRanges)
            {
                newTimeRange += timeRange;
                this.timeRanges.Remove(timeRange);
            }

            this.timeRanges.Add(newTimeRange);
        }

        /// <summary>
        ///     Removes a time range from this time range collection.
        /// </summary>
        /// <param name="newTimeRange">Timerange to be remove.</param>
        /// <exception cref="ArgumentException">Invalid time range.</exception>
        public void Remove(TimeRange newTimeRange)
        {
            if (newTimeRange.IsEmpty)
            {
                return;
            }

            if (!this.IsEmpty && this.Kind != newTimeRange.Kind)
            {
                throw new ArgumentException("Mixing different DateTimeKind is not supported");
            }

            var overlappingTimeRanges = this.GetOverlappingTimeRanges(newTimeRange);

            foreach (var timeRange in overlappingTimeRanges)
            {
                this.timeRanges.Remove(timeRange);

                if (newTimeRange.From > timeRange.From && newTimeRange.To < timeRange.To)
                {
                    this.timeRanges.Add(new TimeRange(timeRange.From, SubtractOneTick(newTimeRange.From)));
                    this.timeRanges.Add(new TimeRange(AddOneTick(newTimeRange.To), timeRange.To));
                }
                else
                {
                    var remainingTrToAdd = timeRange - newTimeRange;

                    if (!remainingTrToAdd.IsEmpty)
                    {
                        this.timeRanges.Add(remainingTrToAdd);
                    }
                }
            }
        }

        /// <summary>
        ///     Intersection between datetimes of commoon timerange.
        ///     01/10/2021T10:00 - 01/10/2021T16:00
        ///     01/10/2021T14:00 - 01/10/2021T16:00
        ///     |01/10/2021T14:00 - 01/10/2021T16:00|
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public TimeRangeCollection Intersection(TimeRangeCollection b)
        {
            if (this.IsEmpty || b.IsEmpty)
            {
                return new TimeRangeCollection();
            }

            var gap = b.Gaps;

            gap.Add(new TimeRange(new DateTime(DateTime.MinValue.Ticks, this.Kind), SubtractOneTick(b.Items.First().From)));
            gap.Add(new TimeRange(AddOneTick(b.Items.Last().To), new DateTime(DateTime.MaxValue.Ticks, this.Kind)));

            return this - gap;
        }

        public bool Contains(DateTime dateTime)
        {
            if (!this.IsEmpty && this.Kind != dateTime.Kind)
            {
                throw new ArgumentException("Mixing different DateTimeKind is not supported");
            }

            return this.timeRanges.Any(t => t.From <= dateTime && dateTime <= t.To);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (!(obj is TimeRangeCollection timeRangeCollection))
            {
                return false;
            }

            var items = this.Items;
            var otherItems = timeRangeCollection.Items;

            if (items.Count != otherItems.Count)
            {
                return false;
            }

            for (var index = 0; index < this.timeRanges.Count; index++)
            {
                if (!items[index].Equals(otherItems[index]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            var hash = -1781160927; // use differente value than 0 to begin with to avoid trivial collisions.

            foreach (var timeRange in this.Items)
            {
                hash = hash ^ timeRange.GetHashCode();
            }

            return hash;
        }

        public override string ToString()
        {
            if (this.IsEmpty)
            {
                return "<Empty>";
            }

            return $"{this.timeRanges.Count} range(s) from {this.timeRanges.First().From.ToLocalTime()}"
                + $" to {this.timeRanges.Last().To.ToLocalTime()}"
                + $" with total duration: {this.Duration:d\\.hh\\:mm\\:ss}";
        }

        private static bool HasOverlaps(IEnumerable<TimeRange> timeRangeList)
        {
            DateTime? to = null;
            foreach (var tr in timeRangeList)
            {
                if (to != null && Overlaps(to.Value, tr.From))
                {
                    return true;
                }

                to = tr.To;
            }

            return false;
        }

        /// <summary>
        ///     Check time range overlaps between two datetimes.
        ///     1662246302978 - 1662246304407
        ///     1662246304408
        ///     Should not overlap
        /// </summary>
        /// <param name="to"></param>
        /// <param name="from"></param>
        /// <returns></returns>
        private static bool Overlaps(DateTime to, DateTime from)
        {
            return to >= SubtractOneTick(from);
        }

        private static DateTime AddOneTick(DateTime dateTime)
        {
            return dateTime == DateTime.MaxValue ? DateTime.MaxValue : dateTime.AddTicks(1);
        }

        private static DateTime SubtractOneTick(DateTime dateTime)
        {
            return dateTime == DateTime.MinValue ? DateTime.MinValue : dateTime.AddTicks(-1);
        }

        /// <summary>
        ///     Gets overlapping time ranges in relation to the current time range.
        /// </summary>
        /// <param name="timeRange"></param>
        /// <returns></returns>
        private List<TimeRange> GetOverlappingTimeRanges(TimeRange timeRange)
        {
            var overlappingTimeRanges = new List<TimeRange>();

            foreach (var existingRange in this.timeRanges)
            {
                if (Overlaps(timeRange.To, existingRange.From) && Overlaps(existingRange.To, timeRange.From))
                {
                    overlappingTimeRanges.Add(existingRange);
                }
                else if (existingRange.From > timeRange.To)
                {
                    break;
                }
            }

            return overlappingTimeRanges;
        }
    }
}
