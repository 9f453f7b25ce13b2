namespace ChuckCore.CModel.Enums
{
    /// <summary>
    /// Used when the value can be either true, false or undefined.
    /// Used in ini-files
    /// </summary>
    public enum ThreeStateBoolean
    {
        TRUE,
        FALSE,
        UNDEFINED,
    }

}
