/*
 * Lists the RegexFileInterpreterType members in one public static array. The array holds three
 * general interpreters (regular expression, INI, SQLite), then nine cleaner types, then jump
 * lists, for thirteen entries in all.
 */
namespace ChuckCore.Model.Enums
{
	public class RegexFileInterpreterTypes
	{
		/// <summary>
		/// The field is not readonly, so any caller can replace the array or change its elements.
		/// </summary>
		public static RegexFileInterpreterType[] AllRegexFileInterpreterType = new[]
			{
                RegexFileInterpreterType.REGULAR_EXPRESSION,
                RegexFileInterpreterType.INI_FILE,
                RegexFileInterpreterType.SQLITE_DATABASE,

                 RegexFileInterpreterType.OFFICE_FILE_METADATA_CLEANER,
                 RegexFileInterpreterType.WINDOWS_EVENT_LOGS_CLEANER,
                 RegexFileInterpreterType.WINDOWS_RESORE_POINTS_CLEANER,
                 RegexFileInterpreterType.WINDOWS_INDEX_DAT_BROWSER_HISTORY_CONTENT_CLEANER,
                 RegexFileInterpreterType.WINDOWS_RECYCLE_BIN_CLEANER,
                 RegexFileInterpreterType.EMAIL_OUTLOOK_CLEANER,
                 RegexFileInterpreterType.EMAIL_OUTLOOK_EXPRESS_CLEANER,
                 RegexFileInterpreterType.EMAIL_WINMAIL_CLEANER,
                 RegexFileInterpreterType.EMAIL_THUNDERBIRD_CLEANER,

                RegexFileInterpreterType.JUMP_LISTS
			};
	}
}
