using System.Collections.Generic;

using ChuckCore.Model.Patterns;

namespace ChuckCore.Model.Results
{
	public class ResultCategory
	{
		private string _name;
        private CCategoryPattern _categoryPattern;
        private readonly List<ResultCategory> _childCategories = new List<ResultCategory>();
        private List<AbstractState> _childStates = new List<AbstractState>();

        public CCategoryPattern CategoryPattern
        {
            get { return _categoryPattern; }
        }

        public List<ResultCategory> Categories
		{
			get { return _childCategories; }
		}

	    public List<AbstractState> States
        {
            get { return _childStates; }
        }

        public ResultCategory(CCategoryPattern categoryPattern)
		{
			_name = categoryPattern.Name;
            _categoryPattern = categoryPattern;
		}

		public void AddChildCategory(ResultCategory cat)
		{
			if (!_childCategories.Contains(cat))
			{
				_childCategories.Add(cat);
			}
		}

		public void AddChildState(AbstractState state)
		{
			if (!_childStates.Contains(state))
			{
				_childStates.Add(state);
			}
		}

        /// <summary>
        /// Removes the states that are not in the group, and the categories left empty.
        /// </summary>
        /// <param name="group">The group.</param>
	    public void TruncateForGroup(CGroup group)
        {
            var removeCahildCategoryList = new List<ResultCategory>();
            // only the states of the group stay
            _childStates.RemoveAll(state => !group.States.Contains(state));
           
            // iterate through all child categories
            foreach (ResultCategory resCategory in _childCategories)
            {
                // call the truncation recursively
                resCategory.TruncateForGroup(group);
                // if all files and all child categories were removed, also remove the parent category
                if (resCategory.Categories.Count == 0 && resCategory.States.Count == 0)
                {	    
                    removeCahildCategoryList.Add(resCategory);
                }
            }

            // remove child categories list in the removeCategory list
            foreach (var child in removeCahildCategoryList)
            {
                _childCategories.Remove(child);
            }
	    }
	}
}
