/*
 * Orders groups ascending by ExecutionOrderIndex; a negative result places x before y.
 */
using System.Collections.Generic;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Patterns {
    class CGroupComparer : IComparer<CGroup> {
        public int Compare(CGroup x, CGroup y) {
            return x.ExecutionOrderIndex - y.ExecutionOrderIndex;
        }
    }
}
