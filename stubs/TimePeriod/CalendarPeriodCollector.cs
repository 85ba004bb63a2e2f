// Stand-in for the Itenso.TimePeriod library, whose package is not served here: the types that
// SqlCalendarService.GetListOfFreeTime uses, collecting whole free hours.
namespace Itenso.TimePeriod
{
    public enum SeekDirection
    {
        Forward
    }

    public class TimeBlock
    {
        public TimeBlock(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; }
        public DateTime End { get; }
    }

    public class CalendarTimeRange : TimeBlock
    {
        public CalendarTimeRange(DateTime start, DateTime end) : base(start, end)
        {
        }
    }

    /// <summary>
    /// Hours of the day from StartHour up to EndHour; (0, 24) is the whole day.
    /// </summary>
    public class HourRange
    {
        public HourRange(int startHour, int endHour)
        {
            StartHour = startHour;
            EndHour = endHour;
        }

        public int StartHour { get; }
        public int EndHour { get; }
    }

    public class CalendarPeriodCollectorFilter
    {
        public List<HourRange> CollectingHours { get; } = new List<HourRange>();
        public List<TimeBlock> ExcludePeriods { get; } = new List<TimeBlock>();
    }

    public class CalendarPeriodCollector
    {
        private readonly CalendarPeriodCollectorFilter _filter;
        private readonly TimeBlock _limits;

        public CalendarPeriodCollector(CalendarPeriodCollectorFilter filter, TimeBlock limits, SeekDirection seekDirection)
        {
            _filter = filter;
            _limits = limits;
        }

        public List<TimeBlock> Periods { get; } = new List<TimeBlock>();

        /// <summary>
        /// Adds each clock-aligned whole hour inside the limits and the collecting hours that
        /// overlaps no excluded period.
        /// </summary>
        public void CollectHours()
        {
            var hour = _limits.Start.Date.AddHours(Math.Ceiling((_limits.Start - _limits.Start.Date).TotalHours));
            for (; hour.AddHours(1) <= _limits.End; hour = hour.AddHours(1))
            {
                var end = hour.AddHours(1);
                if (_filter.CollectingHours.Any(x => hour.Hour >= x.StartHour && hour.Hour < x.EndHour)
                    && !_filter.ExcludePeriods.Any(x => x.Start < end && x.End > hour))
                {
                    Periods.Add(new TimeBlock(hour, end));
                }
            }
        }
    }
}
