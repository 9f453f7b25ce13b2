namespace ChuckCore.Perform
{
    /// <summary>
    /// Triggered when a step of the action is started or finished
    /// </summary>
    public delegate void ActionStepChanged(ActionStep actionStepType);
}
