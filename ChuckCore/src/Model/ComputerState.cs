using System;
using ChuckCore.Model.Patterns;
using ChuckCore.Patterns;

namespace ChuckCore.Model
{
    /// <summary>
    /// Root state: the computer whose disks, files and registry are scanned.
    /// </summary>
    public class ComputerState : AbstractState
    {
        private readonly CComputerPattern _pattern;

        public ComputerState(CComputerPattern pattern)
        {
            _pattern = pattern;
        }

        public override CPattern Pattern
        {
            get { return _pattern; }
        }

        public override string GetSimpleName()
        {
            return Environment.MachineName;
        }
    }
}
