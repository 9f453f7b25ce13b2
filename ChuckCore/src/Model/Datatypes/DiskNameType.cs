namespace ChuckCore.Model.Datatypes
{
	/// <summary>
	/// Describes how a disk is named in a pattern.
	/// </summary>
	public enum DiskNameType
	{
		LETTER,
		SYSTEM_DRIVE,
		ALL_DISKS,
	}
}
