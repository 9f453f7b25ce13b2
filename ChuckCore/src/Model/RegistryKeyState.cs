using System.Linq;
using System.Text;

using ChuckCore.Model.Interfaces;
using ChuckCore.Model.Patterns;
using ChuckCore.Perform;

using Microsoft.Win32;

namespace ChuckCore.Model
{
	public class RegistryKeyState : AbstractState, ICountableEntriesState
	{
		private readonly RegistryKey _key;
		private readonly string _registryValueName;
		private readonly object _registryValueObject;
		private int _numberOfTraces;
		private readonly CRegistryPattern _pattern;

		#region ICountableEntriesState

		/// <summary>
		/// Computed once in the constructor; later changes to the key are not reflected.
		/// </summary>
		public long NumberOfCountableEntries
		{
			get
			{
				return _numberOfTraces;
			}
		}

		#endregion

        public CRegistryPattern RegistryKeyPattern
		{
			get
			{
				return _pattern;
			}
		}

		public RegistryKey Key
		{
			get
			{
				return _key;
			}
		}

		/// <summary>
		/// May return null if it is the default value
		/// </summary>
		public string ValueName
		{
			get
			{
				// An empty name (the default value) is returned as null.
				if (!string.IsNullOrEmpty(_registryValueName))
				{
					return _registryValueName;
				}
				return null;
			}
		}

		public object Value
		{
			get
			{
				return _registryValueObject;
			}
		}

		/// <summary>
		/// Returns true if this registry state `only` represents a registry key
		/// </summary>
		public bool IsOnlyRegistryKey
		{
			get
			{
				// A state created without a value object represents only a key, so a value whose
				// data is null also counts as a key.
				return _registryValueObject == null;
			}
		}

		/// <summary>
		/// Returns true if this registry state represents a key and a value
		/// </summary>
		public bool IsRegistryValue
		{
			get
			{
				return !IsOnlyRegistryKey;
			}
		}

		public RegistryKeyState(RegistryKey key, CRegistryPattern registryKeyPattern, object registryValueObject = null,
		                        string registryValueName = null)
		{
			_key = key;
			_registryValueName = registryValueName;
			_registryValueObject = registryValueObject;
            _pattern = registryKeyPattern;
			// Must run after _key and _registryValueObject are set.
			CalculateNumberOfTraces();
		}

		/// <summary>
		/// This method tries to set the number of traces of this registry key.
		/// If an exception occurs, one trace is set.
		/// </summary>
		private void CalculateNumberOfTraces()
		{
			try
			{
				// A value is one trace. A key counts itself plus each direct subkey and value: 2
				// subkeys and 3 values give 6.
				if (_registryValueObject != null)
					_numberOfTraces = 1;
				else
					_numberOfTraces = _key.GetSubKeyNames().Count() + _key.GetValueNames().Count() + 1;
			}
			catch (System.Exception e)
			{
				// Any failure, such as an unreadable key, falls back to 1 so the key is still
				// counted.
				ActionPerformer.Log.LogInfo("Can't calculate number of traces for reg key:",e);
				_numberOfTraces = 1;
			}
		}

		#region ToString

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append(_key.Name);

			// Format: key name, then "|name" or "|(default)" when there is a value with no name,
			// then the value in brackets, e.g. key|Foo (5).
			if(!string.IsNullOrEmpty(_registryValueName))
			{
				sb.Append("|" + _registryValueName);
			}
			if(_registryValueObject != null)
			{
				if(string.IsNullOrEmpty(_registryValueName))
				{
					sb.Append("|(default)");
				}
				sb.Append(" (" + _registryValueObject + ")");
			}
			return sb.ToString();
		}

		#endregion

		#region Overrides of AbstractState

		public override CPattern Pattern
		{
			get
			{
				return RegistryKeyPattern;
			}
		}

		public override string GetSimpleName()
		{
			return _key.ToString();
		}

		#endregion

        #region Overrides of AbstractState

        /// <summary>
        /// Defers to the key pattern instead of the base default of false.
        /// </summary>
        public override bool IsBlacklisted(System.Collections.Generic.IDictionary<long, bool> ignoredPatternIds)
        {
            return RegistryKeyPattern.IsBlacklisted(ignoredPatternIds);
        }

        #endregion

    }
}
