/*
 * Factory that returns a Device_x64 wrapping the named volume.
 */
using System;

namespace zNTFS
{
    class _64Bit
    {
        public IDevice GetDevice(String name)
        {
            return new Device_x64(name);
        }
    }
}
