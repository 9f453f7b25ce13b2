/*
 * Holds a name and a DateTime, assigned in the constructor and read-only outside the class.
 */
using System;

namespace zNTFS
{
    public class MFTFile
    {
        // Properties
        public string Name { get; private set; }
        public DateTime Filetime { get; private set; }


        public MFTFile(string name, DateTime filetime)
        {
            Name = name;
            Filetime = filetime;
        }
    }
}
