using ChuckCore.Model;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform.RegexInterpreter
{
	/// <summary>
	/// Interface for the interpreters that search and replace the contents of files.
	/// </summary>
	public interface IRegexInterpreter
	{
		/// <summary>
		/// Returns the text with the matches replaced.
		/// </summary>
		/// <returns>The replaced text</returns>
		string GetReplacedText(string text);

		/// <summary>
		/// Checks if the content matches.
		/// </summary>
		/// <param name="content">Text for that the regular expression is to be tested.</param>
		/// <returns>True if the content matches. False otherwise.</returns>
		bool IsMatch(string content);

		/// <summary>
		/// Gets the number of entries in the given content
		/// </summary>
		/// <returns></returns>
		int GetEntriesCount(string content = null);

		/// <summary>
		/// Gets the size of the content for the given file content
		/// </summary>
		long GetDataSize(string content);
	}
}
