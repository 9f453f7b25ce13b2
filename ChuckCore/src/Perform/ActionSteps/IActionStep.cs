namespace ChuckCore.Perform.ActionSteps
{
    /// <summary>
    /// Interface for the tasks described in the StepActionProcess.
    /// </summary>
    internal interface IActionStep
    {
        /// <summary>
        /// Performs the step's action.
        /// </summary>
        void DoAction();
    }
}
