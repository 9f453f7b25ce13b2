// Stand-in for the outside library AbScheduler (jobs of the Windows task scheduler, a host
// program). There is no task scheduler here: jobs are kept in this process by name, so creating
// and removing them works, but nothing is started by them.
using System.Collections.Generic;
using TaskScheduler;

namespace AbScheduler
{
    public class ScheduleTask
    {
        private static readonly Dictionary<string, ScheduleTask> s_jobs = new Dictionary<string, ScheduleTask>();

        private readonly string m_executable;
        private readonly string m_name;
        private readonly string m_arguments;
        private Trigger m_trigger;

        public ScheduleTask(string executable, string name, string arguments)
        {
            m_executable = executable;
            m_name = name;
            m_arguments = arguments;
        }

        /// <summary>Registers the job to run at user logon, replacing a job of the same name.</summary>
        public void CreateLogonTask()
        {
            CreateTask(null);
        }

        /// <summary>Registers the job with the trigger, replacing a job of the same name.</summary>
        public void CreateTask(Trigger trigger)
        {
            m_trigger = trigger;
            lock (s_jobs)
                s_jobs[m_name] = this;
        }

        /// <summary>Removes the job of that name; an unknown name is no error.</summary>
        public static void RemoveJobFromScheduler(string name)
        {
            lock (s_jobs)
                s_jobs.Remove(name);
        }
    }
}
