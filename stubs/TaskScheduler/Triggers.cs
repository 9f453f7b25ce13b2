// Stand-in for the outside library TaskScheduler (triggers of the Windows task scheduler, a host
// program): plain trigger descriptions that AbScheduler.ScheduleTask takes; the scheduler stand-in
// never runs a task, so nothing reads them.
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
        public DailyTrigger(short hour, short minutes, short daysInterval)
        {
        }
    }

    /// <summary>Runs the task at hour:minute on the given days of every weeksInterval-th week.</summary>
    public class WeeklyTrigger : Trigger
    {
        public WeeklyTrigger(short hour, short minutes, DaysOfTheWeek weekDays)
        {
        }

        public WeeklyTrigger(short hour, short minutes, DaysOfTheWeek weekDays, short weeksInterval)
        {
        }
    }
}
