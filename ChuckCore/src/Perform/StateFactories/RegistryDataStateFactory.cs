using System.Collections.Generic;
using System.Linq;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform.StateFactories
{
	/// <summary>
	/// Uses a RegistryKeyPatternState and a CRegistryDataPattern to scan for the registry data.
	/// </summary>
	internal class RegistryDataStateFactory : StateFactory<CRegistryDataPattern, RegistryDataState>
	{

		private readonly List<RegistryKeyState> _registryKeyStates;
		private readonly CRegistryDataPattern _cRegistryDataPattern;

		private List<AbstractState> _allExistingStates; //contains all states that could be used by rules

		public RegistryDataStateFactory(CRegistryDataPattern pattern, List<RegistryKeyState> registryKeyStates, List<AbstractState> allExistingStates)
			: base(pattern)
		{
			_cRegistryDataPattern = pattern;
			_registryKeyStates = registryKeyStates;
			_allExistingStates = allExistingStates;

		}

		/// <summary>
		/// A state is created only when the pattern matches, every required pattern id already has
		/// a state, and no inverse-required id has one. All three checks are evaluated before that
		/// decision.
		/// </summary>
		internal override void ExecuteScanForPattern()
		{
			bool patternExists = CheckIfPatternExists();
			bool neededStatesExist = CheckNeededStatesDoExist();
			bool permittedStatesExist = CheckPermittedStatesDoExist();

			if (patternExists)
			{
				if (neededStatesExist && !permittedStatesExist)
				{
					CreateRegistryDataState();
				}
			}
		}


		/// <summary>
		/// Checks if the states whose id is referenced by this pattern in "RequiredStateIdsBeforeExecuting" exist.
		/// (e.g. Rule: "Delete _id has to have occured for execution of _i-d" evaluates to true if "_id" exists)
		/// </summary>
		/// <returns></returns>
		private bool CheckNeededStatesDoExist()
		{
			// A null or empty list sets no precondition, so it passes. Otherwise each listed id
			// needs at least one state in _allExistingStates.
			return _cRegistryDataPattern.ReqiredStateIdsBeforeExecuting == null || _cRegistryDataPattern.ReqiredStateIdsBeforeExecuting.Count == 0 ||
				   _cRegistryDataPattern.ReqiredStateIdsBeforeExecuting.All(id => _allExistingStates.Any(st => st.Pattern.Id == id));
		}

		/// <summary>
		/// Checks if the states whose id is referenced by this pattern in "RequiredStateIdsInverseBeforeExecuting" exist.
		/// (e.g. Rule: "Delete _id has to have occured for execution of _i-d" evaluates to true if "_id" exists)
		/// </summary>
		/// <returns></returns>
		private bool CheckPermittedStatesDoExist()
		{
			// A null or empty list blocks nothing. A single existing state for any listed id is
			// enough to block creation.
			return _cRegistryDataPattern.ReqiredStateIdsInverseBeforeExecuting != null && _cRegistryDataPattern.ReqiredStateIdsInverseBeforeExecuting.Count > 0 &&
				   _cRegistryDataPattern.ReqiredStateIdsInverseBeforeExecuting.Any(id => _allExistingStates.Any(st => st.Pattern.Id == id));
		}

		/// <summary>
		/// Checks if the registry data pattern exists according to the InvertSearch and CreateKeyIfItDoesntExist flag
		/// </summary>
		/// <returns></returns>
		private bool CheckIfPatternExists()
		{
			//registry key pattern with which this value is associated
			bool registryKeyPatternExists = CheckIfRegistryKeyPatternExists();


			//if the registry pattern does not exist yet but should be created then return true
			if (!registryKeyPatternExists && _cRegistryDataPattern.CreateKeyIfItDoesntExist)
				return true;

			// With InvertSearch, a missing key counts as a match. An existing key matches when at
			// least one of its value states lacks the expected data.
			if (_cRegistryDataPattern.InvertSearch)
			{
				//if the registry key does not exist then create one because it does not contain the wrong value or has the wrong type
				if (!registryKeyPatternExists)
					return true;

				return !RegistryValueHasCorrectData();
			}

			// Without inversion, the key must exist and every value state under it must hold the
			// expected data.
			return registryKeyPatternExists && RegistryValueHasCorrectData();
		}

		private bool CheckIfRegistryKeyPatternExists()
		{
			long registryPatternId = _cRegistryDataPattern.ParentRegistryPatternId;
			return _registryKeyStates.Any(e => e.Pattern.Id == registryPatternId);
		}

		/// <summary>
		/// Returns true when no key state belongs to the parent pattern. One mismatching state
		/// makes the result false.
		/// </summary>
		private bool RegistryValueHasCorrectData()
		{
			long registryPatternId = _cRegistryDataPattern.ParentRegistryPatternId;

			//all registry values that belong to this registry data pattern
			IEnumerable<RegistryKeyState> registryKeyStates = _registryKeyStates.Where(element => element.Pattern.Id == registryPatternId);

			foreach (RegistryKeyState keyState in registryKeyStates)
			{
				object registryValue = keyState.Value;
				if (!RegistryValueHasCorrectData(registryValue, _cRegistryDataPattern.DataType, _cRegistryDataPattern.DataToBeCheckedFor))
					return false;
			}

			return true;

		}

		/// <summary>
		/// Checks if the registry value has the correct data (either the correct value or the correct type depending on the pattern)
		/// </summary>
		/// <param name="registryValue"></param>
		/// <param name="dataType"></param>
		/// <param name="dataToBeCheckedFor"></param>
		/// <returns></returns>
		private bool RegistryValueHasCorrectData(object registryValue, Microsoft.Win32.RegistryValueKind dataType, string dataToBeCheckedFor)
		{
			//both exist but are empty
			if (registryValue == null && string.IsNullOrEmpty(dataToBeCheckedFor))
				return true;
			string registryValueString;
			// Only DWord and String are compared; every other kind throws. Both sides are trimmed
			// and compared case-sensitively, so " 1" and "1" match but "abc" and "ABC" do not.
			switch (dataType)
			{
				case Microsoft.Win32.RegistryValueKind.Binary:
					throw new System.NotImplementedException();
				case Microsoft.Win32.RegistryValueKind.DWord:
					if (registryValue == null)
						return false;

					// DWord values are compared as decimal text, so the pattern must hold "16"
					// rather than "0x10".
					registryValueString = registryValue.ToString().Trim();

					//for DWord always exact value match
					return dataToBeCheckedFor.Trim().Equals(registryValueString);
				case Microsoft.Win32.RegistryValueKind.ExpandString:
					throw new System.NotImplementedException();
				case Microsoft.Win32.RegistryValueKind.MultiString:
					throw new System.NotImplementedException();
				case Microsoft.Win32.RegistryValueKind.None:
					throw new System.NotImplementedException();
				case Microsoft.Win32.RegistryValueKind.QWord:
					throw new System.NotImplementedException();
				case Microsoft.Win32.RegistryValueKind.String:

					if (registryValue == null)
						return false;

					registryValueString = registryValue.ToString().Trim();

					//for String exact value match
					return dataToBeCheckedFor.Trim().Equals(registryValueString);
				case Microsoft.Win32.RegistryValueKind.Unknown:
					throw new System.NotImplementedException();
				default:
					throw new System.NotImplementedException();
			}
		}


		private void CreateRegistryDataState()
		{
			var state = new RegistryDataState(_cRegistryDataPattern);
			AddState(state, true);
		}
	}
}
