namespace ChuckCore.Model.Datatypes
{
	/// <summary>
	/// Registry hives in which a pattern can be searched.
	/// </summary>
	public enum RegistryHiveTypes
	{
		HKEY_CLASSES_ROOT,
		HKEY_CURRENT_USER,
		HKEY_LOCAL_MACHINE,
		HKEY_USERS,
		HKEY_CURRENT_CONFIG,
		HKEY_PERFORMANCE_DATA,
		UNDEFINED,
	}
}
