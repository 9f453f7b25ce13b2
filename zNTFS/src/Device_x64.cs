/*
 * Adapts a zNTFS.x64.Device to IDevice, and each member passes its call and arguments straight to
 * that device. The class also keeps four filter lists. The parameterless Search turns them into
 * arrays and uses the four-array overload, so the lists act as stored search settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace zNTFS
{
    class Device_x64 : IDevice
    {
        /// <summary>
        /// Created once in the constructor. Every member calls into it, and Dispose releases it.
        /// </summary>
        private zNTFS.x64.Device m_device;

        /// <summary>
        /// These lists are read only by the parameterless Search. Setting one to null makes that
        /// Search throw.
        /// </summary>
        public List<String> StartsWith { get; set; }
        public List<String> EndsWith { get; set; }
        public List<String> ExcludeStartsWith { get; set; }
        public List<String> ExcludeEndsWith { get; set; }

        public List<MFTFile> Search()
        {
            // ToArray takes a copy of each list's current contents, so later edits to the lists do
            // not change the arrays passed here.
            return Search(StartsWith.ToArray(),
                EndsWith.ToArray(),
                ExcludeStartsWith.ToArray(),
                ExcludeEndsWith.ToArray());
        }

        public Device_x64(String name)
        {
            m_device = new zNTFS.x64.Device(name);
            // The lists start empty, so the parameterless Search runs without any setup.
            StartsWith = new List<String>();
            EndsWith = new List<String>();
            ExcludeStartsWith = new List<String>();
            ExcludeEndsWith = new List<String>();
        }

        public void Load()
        {
            m_device.Load();
        }


        public long AllFileCount()
        {
            return m_device.AllFileCount();
        }

        public long HardlinksCount()
        {
            return m_device.HardlinksCount();
        }


        public long DirCount()
        {
            return m_device.DirCount();
        }

        public string GetDir(long dirId)
        {
            return m_device.GetDir(dirId);
        }

        public List<MFTFile> Search(string[] startsWith, string[] endsWith)
        {
            return m_device.Search(startsWith, endsWith);
        }

        public List<MFTFile> Search(string[] startsWith, string[] endsWith, string[] excludeStartsWith, string[] excludeEndsWith)
        {
            return m_device.Search(startsWith, endsWith, excludeStartsWith, excludeEndsWith);
        }


        public List<MFTFile> Search(string[] startsWith, string[] endsWith, string[] excludeStartsWith, string[] excludeEndsWith, ulong offset, ulong count)
        {
            return m_device.Search(startsWith, endsWith, excludeStartsWith, excludeEndsWith, offset, count);
        }


        public void Dispose()
        {
            m_device.Dispose();
        }


        public List<string> GetStandardExcludeStartsWith()
        {
            return m_device.GetStandardExcludeStartsWith();
        }
    }
}
