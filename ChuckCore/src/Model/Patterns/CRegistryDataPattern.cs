/*
 * Describes registry value data that is to be checked, set or deleted under a parent
 * CRegistryPattern. It also holds the value kind, when to act, whether to create a missing key,
 * whether to invert the search, and two lists of state ids required before executing. The parent
 * sits in an [XmlIgnore] property whose setter copies the parent's Id into a public field for
 * serialization. RemoveReferences clears that link when the parent is removed, and whitelisting is
 * left to the parent.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using ChuckCore.Model.Enums;

using Microsoft.Win32;

namespace ChuckCore.Model.Patterns
{
	/// <summary>
	/// Represents a data value that should be set or 'unset' (delete).
	/// </summary>
	public class CRegistryDataPattern : CPattern
	{
		/// <summary>
		/// Backing field of ParentRegistryKey property.
		/// </summary>
		private CRegistryPattern _parentRegistryPattern;

		// needed for serialization
		public long ParentRegistryPatternId;

		#region Constructors
		/// <summary>
		/// Leaves Id at 0 and PatternType at its default, and the lists null, unless they are set
		/// afterwards.
		/// </summary>
		public CRegistryDataPattern()
		{
		}

		/// <summary>
		/// Gives a name, a clock-based Id and the REGISTRY_DATA type, but no parent and no data
		/// settings.
		/// </summary>
		public CRegistryDataPattern(string name)
			: base(name, PatternType.REGISTRY_DATA)
		{
		}

		public CRegistryDataPattern(string name, CRegistryPattern parentRegistryKey, RegistryValueKind dataType,
                                    Action actionWhenToPerform, string dataToBeChecked,
		                            string dataToBeSet, bool createKeyAndDataIfItDoesntExist, bool invertSearch,
		                            List<long> requiredIdsBeforeExecuting, List<long> requiredIdsBeforeExecutingInverse)
			: base(name, PatternType.REGISTRY_DATA)
		{
			// Assigns through the property so that ParentRegistryPatternId is filled in as well.
			ParentRegistryKey = parentRegistryKey;
			DataType = dataType;
			ActionWhenToPeroform = actionWhenToPerform;
			DataToBeCheckedFor = dataToBeChecked;
			DataToBeSet = dataToBeSet;
			CreateKeyIfItDoesntExist = createKeyAndDataIfItDoesntExist;
			InvertSearch = invertSearch;
			ReqiredStateIdsBeforeExecuting = requiredIdsBeforeExecuting;
			ReqiredStateIdsInverseBeforeExecuting = requiredIdsBeforeExecutingInverse;
		}
		#endregion

		#region Properties
		[XmlIgnore]
		public CRegistryPattern ParentRegistryKey
		{
			get
			{
				return _parentRegistryPattern;
			}
			set
			{
				_parentRegistryPattern = value;
				// long.MinValue stands for "no parent" once serialized.
				ParentRegistryPatternId = value == null ? long.MinValue : value.Id;
			}
		}
		public RegistryValueKind DataType { get; set; }
		public string DataToBeSet { get; set; }
		public string DataToBeCheckedFor { get; set; }
		public Action ActionWhenToPeroform { get; set; }
		public bool CreateKeyIfItDoesntExist { get; set; }
		public bool InvertSearch { get; set; }
		public List<long> ReqiredStateIdsBeforeExecuting { get; set; }
		public List<long> ReqiredStateIdsInverseBeforeExecuting { get; set; }
		#endregion

		public void RemoveReferences(CPattern patternToBeRemoved)
		{
			var patternAsParentRegistryKey = patternToBeRemoved as CRegistryPattern;
			// The link is cleared only when the removed pattern is this pattern's own parent;
			// removing any other pattern changes nothing.
			if (ParentRegistryKey != null && patternAsParentRegistryKey != null && ParentRegistryKey == patternAsParentRegistryKey)
			{
				ParentRegistryKey = null;
			}
		}

		public bool IsWhitelisted(IEnumerable<long> onlySearchThesePatterns)
		{
			// Whether this data pattern is whitelisted is decided entirely by its parent key
			// pattern.
			return ParentRegistryKey.IsWhitelisted(onlySearchThesePatterns);
		}
	}
}
