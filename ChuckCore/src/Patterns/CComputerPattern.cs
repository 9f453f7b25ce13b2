/*
 * Holds the operating-system versions that a computer pattern applies to.
 */
using System.Collections.Generic;
using ChuckCore.Model;
using ChuckCore.Model.Enums;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Patterns
{
    public class CComputerPattern : CPattern
    {
        public List<OsVersion> OsVersions { get; set; }

        public CComputerPattern(string patternName, List<OsVersion> osVersions)
            : base(patternName, PatternType.COMPUTER)
        {
            OsVersions = osVersions;
        }
        /// <summary>
        /// Leaves OsVersions null.
        /// </summary>
        public CComputerPattern()
            : base(PatternType.COMPUTER)
        {
        }

        /// <summary>
        /// Does nothing, because this pattern keeps no links to other patterns.
        /// </summary>
        public void RemoveReferences(CPattern patternToBeRemoved)
        {
        }
    }
}
