namespace ChuckCore.Model.Enums
{
	/// <summary>
	/// Type of a pattern.
	/// </summary>
	public enum PatternType
	{
		COMPUTER,
		UNKNOWN,
		CATEGORY,
		DISK,
		DIRECTORY,
		FILE,
		GROUP,
		REGISTRY_VALUE,
		FILE_CONTENT,
		REGISTRY_DATA,
	}
}
