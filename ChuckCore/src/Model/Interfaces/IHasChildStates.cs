namespace ChuckCore.Model.Interfaces
{
	/// <summary>
	/// State that contains child states.
	/// </summary>
	public interface IHasChildStates<in T>
	{
		void AddChildState(T state);

		void RemoveChildState(T state);

		void ClearChildStates();
	}
}
