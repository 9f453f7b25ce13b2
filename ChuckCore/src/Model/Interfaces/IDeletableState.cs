namespace ChuckCore.Model.Interfaces
{
	/// <summary>
	/// State that can be deleted.
	/// </summary>
	public interface IDeletableState
	{
		/// <summary>
		/// Delete returns false when the deletion did not succeed.
		/// </summary>
		bool Delete();

		/// <summary>
		/// The lock object is shared by callers so that shredding does not run concurrently.
		/// </summary>
		bool DeleteWithShredder(global::Shredder.Shredder.DeleteMethods deleteMethod, object syncLockForFileShredder);

		string GetName();

		long Size { get; }

		bool DeletePrevented { get; set; }
	}
}
