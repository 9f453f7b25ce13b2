/*
 * Base class for model states. Each instance takes a unique, increasing Id from a static counter
 * shared by all subclasses, and that Id also serves as its hash code. An instance built with a
 * ComputerState adds itself to that computer's children. Each instance keeps its own children in a
 * StateCollection. Subclasses supply the pattern and a simple name, and may override the blacklist
 * check.
 */
using System.Collections.Generic;

using ChuckCore.Collections;
using ChuckCore.Model.Interfaces;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Model
{
    /// <summary>
    /// Abstract state superclass. Provides some basic functionality to all states.
    /// </summary>
    public abstract class AbstractState : IHasChildStates<AbstractState>
	{
		private readonly ComputerState _computer;
        private readonly ICollection<AbstractState> _childStates = new StateCollection<AbstractState>();
        /// <summary>
        /// Shared by every subclass; because Id is set as ++_highestId, the first state gets 1, the
        /// next 2, and so on.
        /// </summary>
        private static int _highestId = 0;
        private static readonly object HighestIdLock = new object();

        #region Constructors
        public AbstractState()
        {
            GenerateId();
        }

        public AbstractState(ComputerState computer)
        {
            _computer = computer;
            // The instance is added to the computer before GenerateId runs, so its Id is still 0
            // at that moment.
            _computer.AddChildState(this);
            GenerateId();
        }
        #endregion

        #region Id

        private void GenerateId()
        {
            lock (HighestIdLock)
            {
                // The increment and the read happen together under the lock, so two states built
                // on different threads never get the same Id.
                Id = ++_highestId;
            }
        }

        protected int Id { get; private set; }

        #endregion

        #region Properties

        public ComputerState Computer
        {
            get { return _computer; }
        }

        #endregion

        #region Abstract methods

        /// <summary>
        /// Gets the pattern.
        /// </summary>
        /// <value>The pattern.</value>
        public abstract CPattern Pattern { get; }

        public abstract string GetSimpleName();

        #endregion

        #region Virtual methods

        /// <summary>
        /// Adds the state to child states.
        /// </summary>
        /// <param name="state">The state.</param>
        public void AddChildState(AbstractState state)
        {
            _childStates.Add(state);
        }

        /// <summary>
        /// Removes the state from child states.
        /// </summary>
        /// <param name="state">The state.</param>
        public void RemoveChildState(AbstractState state)
        {
            _childStates.Remove(state);
        }

        public void ClearChildStates()
        {
            _childStates.Clear();
        }

        #endregion

        public object ParallelsSyncLock = new object();

        /// <summary>
        /// By default no state counts as blacklisted; subclasses override this to consult their
        /// pattern.
        /// </summary>
        public virtual bool IsBlacklisted(IDictionary<long, bool> ignoredPatternIds)
        {
            return false;
        }

        /// <summary>
        /// Returns the creation-order Id, so hash-based collections spread states by their Id.
        /// </summary>
        public override int GetHashCode()
        {
            return Id;
        }
    }
}
