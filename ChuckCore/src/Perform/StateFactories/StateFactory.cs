using System.Collections.Generic;
using System.Threading;
using ChuckCore.Helpers;
using ChuckCore.Model;
using ChuckCore.Patterns;

namespace ChuckCore.Perform.StateFactories
{
	public abstract class StateFactory<T, S>
	{
		internal abstract void ExecuteScanForPattern();

		private const int INITIAL_STATES_SIZE = 1000; //initial size of states to be added

		public event ThreadExceptionEventHandler ThreadException;

		protected void InvokeThreadException(ThreadExceptionEventArgs e)
		{
			var handler = ThreadException;

			if (handler != null) handler(this, e);
		}

		internal delegate void DPatternScanStep();

		internal event DPatternScanStep ScanStarted;

		protected void InvokeScanStarted()
		{
			var handler = ScanStarted;

			if (handler != null) handler();
		}

		internal event DPatternScanStep ScanFinished;

		protected void InvokeScanFinished()
		{
			var handler = ScanFinished;

			if (handler != null) handler();
		}

		public delegate void DStateCreated(S state);

		internal event DStateCreated StateCreated;

		/// <summary>
		/// With invokeAsync, handlers run on pool threads, so they may run out of order and
		/// alongside the scan.
		/// </summary>
		private void InvokeStateCreated(S newState, bool invokeAsync = false)
		{
		 DStateCreated handler = StateCreated;
			if (handler == null)
				return;

			if (invokeAsync)
			{
				ThreadPool.QueueUserWorkItem(c => handler(newState));
				return;
			}

			handler (newState);
		}

		private readonly T _pattern;

		internal T Pattern
		{
			get
			{
				return _pattern;
			}
		}

		private List<S> _states = new List<S>(INITIAL_STATES_SIZE);

		internal List<S> States
		{
			get
			{
				return _states;
			}
		}

		internal StateFactory(T pattern)
		{
			_pattern = pattern;
		}

		/// <summary>
		/// The state is added to the list before the event fires, so handlers can find it in
		/// States.
		/// </summary>
		protected void AddState(S state, bool invokeStateCreated=true)
		{
			States.Add(state);
			if(invokeStateCreated)
				InvokeStateCreated(state,true);
		}
	}
}
