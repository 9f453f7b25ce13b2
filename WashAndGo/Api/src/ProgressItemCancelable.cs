using System;
using System.Collections.Generic;

namespace WashAndGo.Api
{
    /// <summary>
    /// Base of the long running jobs (search, backup, clean, restore). Running jobs are listed, so
    /// CancelAll can stop all of them when the program closes.
    /// </summary>
    public abstract class ProgressItemCancelable
    {
        private static readonly List<ProgressItemCancelable> s_running = new List<ProgressItemCancelable>();

        public abstract void Cancel();

        public static void CancelAll()
        {
            List<ProgressItemCancelable> items;
            lock (s_running)
            {
                items = new List<ProgressItemCancelable>(s_running);
            }
            foreach (var item in items)
            {
                item.Cancel();
            }
        }

        /// <summary>
        /// Raises one of the job's events; with a search given, a handler that fails is logged, not
        /// passed on.
        /// </summary>
        protected void Raise(EventHandler handler, Search search = null)
        {
            if (handler == null)
            {
                return;
            }
            try
            {
                handler(this, EventArgs.Empty);
            }
            catch (Exception ex) when (search != null)
            {
                search.LogException("Event handler failed.", ex);
            }
        }

        protected void SetRunning(bool running)
        {
            lock (s_running)
            {
                if (running)
                {
                    if (!s_running.Contains(this))
                    {
                        s_running.Add(this);
                    }
                }
                else
                {
                    s_running.Remove(this);
                }
            }
        }
    }
}
