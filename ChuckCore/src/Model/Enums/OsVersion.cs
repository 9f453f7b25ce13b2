namespace ChuckCore.Model.Enums
{
	/// <summary>
	/// Operating system versions a pattern can be restricted to.
	/// </summary>
	public enum OsVersion
	{
		WINDOWS_XP,
		WINDOWS_XP_64,
		WINDOWS_VISTA,
		WINDOWS_VISTA_64,
		WINDOWS_7,
		WINDOWS_7_64,
		IGNORE,
	}
}
