namespace ChuckCore.Model.Interfaces
{
	/// <summary>
	/// State that consists of a number of countable entries.
	/// </summary>
	public interface ICountableEntriesState
	{
		long NumberOfCountableEntries { get; }
	}
}
