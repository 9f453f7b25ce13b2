namespace ChuckCore.Model.Datatypes
{
	/// <summary>
	/// Types of devices.
	/// </summary>
	public enum DeviceTypes
	{
		UNDEFINED,
	}
}
