namespace ChuckCore.Model.Datatypes
{
	/// <summary>
	/// Status of the system scan.
	/// </summary>
	public struct SystemScanStatus
	{
		public string ApplicationName;
		public string AdditionalInfo;
		public long NumberOfPerformedSeaches;
	}
}
