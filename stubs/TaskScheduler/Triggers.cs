// Stand-in for the outside library TaskScheduler (triggers of the Windows task scheduler, a host
// program): plain trigger descriptions that AbScheduler.ScheduleTask takes.
using System;

namespace TaskScheduler
{
    [Flags]
    public enum DaysOfTheWeek : short
    {
        Sunday = 0x1,
        Monday = 0x2,
        Tuesday = 0x4,
        Wednesday = 0x8,
        Thursday = 0x10,
        Friday = 0x20,
        Saturday = 0x40
    }

    public abstract class Trigger
    {
    }

    /// <summary>Runs the task when the computer becomes idle.</summary>
    public class OnIdleTrigger : Trigger
    {
    }

    /// <summary>Runs the task at hour:minute every daysInterval days.</summary>
    public class DailyTrigger : Trigger
    {
        public short Hour { get; private set; }
        public short Minute { get; private set; }
        public short DaysInterval { get; private set; }

        public DailyTrigger(short hour, short minutes, short daysInterval)
        {
            Hour = hour;
            Minute = minutes;
            DaysInterval = daysInterval;
        }
    }

    /// <summary>Runs the task at hour:minute on the given days of every weeksInterval-th week.</summary>
    public class WeeklyTrigger : Trigger
    {
        public short Hour { get; private set; }
        public short Minute { get; private set; }
        public DaysOfTheWeek WeekDays { get; private set; }
        public short WeeksInterval { get; private set; }

        public WeeklyTrigger(short hour, short minutes, DaysOfTheWeek weekDays)
            : this(hour, minutes, weekDays, 1)
        {
        }

        public WeeklyTrigger(short hour, short minutes, DaysOfTheWeek weekDays, short weeksInterval)
        {
            Hour = hour;
            Minute = minutes;
            WeekDays = weekDays;
            WeeksInterval = weeksInterval;
        }
    }
}
