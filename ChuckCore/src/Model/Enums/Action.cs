namespace ChuckCore.Model.Enums
{
	/// <summary>
	/// Action that is performed for a pattern.
	/// </summary>
	public enum Action
	{
		DO_NOTHING,
		DELETE,
		BACKUP,
		REPLACE_REGEXES,
		CHANGE_REGISTRY_VALUES,
	}
}
