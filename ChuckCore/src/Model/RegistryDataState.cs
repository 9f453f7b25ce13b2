/*
 * Wraps one CRegistryDataPattern, exposing it both as the general Pattern and under its own type.
 * The simple name joins the parent key pattern's Name and the data pattern's Name with " -> ".
 */
using ChuckCore.Model.Interfaces;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Model
{
	public class RegistryDataState : AbstractState
	{
		private readonly CRegistryDataPattern _pattern;

		/// <summary>
		/// Uses the parameterless base constructor, so the state is added to no computer and
		/// Computer stays null.
		/// </summary>
		internal RegistryDataState(CRegistryDataPattern pattern)
		{
			_pattern = pattern;
		}

		#region Overrides of AbstractState

		public override CPattern Pattern
		{
			get
			{
				return _pattern;
			}
		}

		public CRegistryDataPattern RegistryDataPattern
		{
			get
			{
				return _pattern;
			}
		}

		public override string GetSimpleName()
		{
			return _pattern.ParentRegistryKey.Name + " -> " + _pattern.Name;
		}

		public override string ToString()
		{
			return GetSimpleName();
		}

		#endregion
	}
}
