/*
 * CPattern gives every pattern a Name, a PatternType and a long Id. Only the named constructor
 * assigns the Id, from clock ticks, so that each Id is larger than the one before.
 * CFileContentPattern describes file content to replace by regex. It links to a parent
 * CFilePattern, copies that parent's Id into a serializable field, and sets DeletePrevented on the
 * parent. Its blacklist check falls back to the parent, and its whitelist check defers to the
 * parent.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;

using ChuckCore.Model.Enums;
using ChuckCore.Perform;

using Action = ChuckCore.Model.Enums.Action;

namespace ChuckCore.Model.Patterns
{
	/// <summary>
	/// The basic class for all pattern classes.
	/// </summary>
	public abstract class CPattern
	{
		private static readonly object SyncLock = new object();
		/// <summary>
		/// Holds the last Id issued by any subclass; it is read and written only under SyncLock.
		/// </summary>
		private static long _minId;

		protected CPattern(string patternName, PatternType type)
		{
			Name = patternName;

			//make sure that ticks ids are are not to close together
			lock (SyncLock)
			{
				// Ticks come in 100 ns units. If the clock has not moved past the last Id, the
				// loop sleeps 10 ms and reads again. For example, a second pattern created in the
				// same tick waits until the clock reads a later tick, so its Id ends up strictly
				// larger.
				Id = DateTime.Now.Ticks;
				while (Id <= _minId)
				{
					Thread.Sleep(10);
					Id = DateTime.Now.Ticks;
				}
				_minId = Id;
			}
			
			PatternType = type;
		}

		/// <summary>
		/// These constructors leave Id at 0 unless it is assigned afterwards through the public
		/// setter.
		/// </summary>
		protected CPattern(PatternType type)
		{
			PatternType = type;
		}

        protected CPattern()
		{
		}

        public string Name { get; set; }
		public PatternType PatternType { get; set; }
		public long Id { get; set; }
	}

    /// <summary>
	/// A file content pattern marks a area in a file that should be deleted (e.g. passwords).
	/// </summary>
	public class CFileContentPattern : CPattern
	{
		private CFilePattern _parentFilePattern = null;

		/// <summary>
		/// The id of the parent file pattern. This is neede for xml serialisation only.
		/// </summary>
		public long ParentFilePatternId;

		#region constructors
		public CFileContentPattern(string name, CFilePattern filePattern, string regex, string regexReplacement,
		                           bool invertRegex, Action replaceRegexAction, int contentRegexReplacedGroup,
		                           RegexFileInterpreterType regexType)
			: base(name, PatternType.FILE_CONTENT)
		{
			ParentFilePattern = filePattern;
			ContentRegex = regex;
			ContentRegexReplacement = regexReplacement;
			InvertRegex = invertRegex;
			ReplaceRegexAction = replaceRegexAction;
			ContentRegexReplacedGroup = contentRegexReplacedGroup;
			RegexType = regexType;
			// DeletePrevented is set on the parent both here and in the ParentFilePattern setter,
			// so any file that has a content pattern carries the flag.
			filePattern.DeletePrevented = true;
		}

        public CFileContentPattern() 
        {
        }
		#endregion

		#region properties

		[XmlIgnore]
		public CFilePattern ParentFilePattern
		{
			get
			{
				return _parentFilePattern;
			}
			set
			{
				_parentFilePattern = value;
				// Int64.MinValue stands for "no parent" in the serialized id field.
				ParentFilePatternId = value == null ? Int64.MinValue : value.Id;
				if (value != null)
				{
					ParentFilePattern.DeletePrevented = true;
				}
			}
		}
		public string ContentRegex { get; set; }
		public string ContentRegexReplacement { get; set; }
		public bool InvertRegex { get; set; }
		public Action ReplaceRegexAction { get; set; }
		public int ContentRegexReplacedGroup { get; set; }
		public RegexFileInterpreterType RegexType { get; set; }

		#endregion

		public void RemoveReferences(CPattern patternToBeRemoved)
		{
			var patternAsParentFilePattern = patternToBeRemoved as CFilePattern;
			if (ParentFilePattern != null && patternAsParentFilePattern != null && ParentFilePattern == patternAsParentFilePattern)
			{
				ParentFilePattern = null;
			}
		}

        public bool IsBlacklisted(IDictionary<long, bool> ignoredPatternIds)
		{
			if (ignoredPatternIds == null)
			{
				return false;
			}
			if (ignoredPatternIds.Count == 0)
			{
				return false;
			}
			// An explicit entry for this pattern's Id wins whether it is true or false. For
			// example, with {42: false} and Id 42 the result is false, whatever the parent says;
			// without an entry, the parent decides.
			if (ignoredPatternIds.Keys.Contains(Id))
			{
				return ignoredPatternIds[Id];
			}
			return ParentFilePattern.IsBlacklisted(ignoredPatternIds);
		}

		public bool IsWhitelisted(IEnumerable<long> onlySearchThesePatterns)
		{
			// A null list means no restriction, so the pattern counts as whitelisted; otherwise
			// the parent file pattern decides.
			return onlySearchThesePatterns == null || _parentFilePattern.IsWhitelisted(onlySearchThesePatterns);
		}
	}
}
