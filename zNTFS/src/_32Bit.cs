/*
 * Factory that returns a Device_x86 wrapping the named volume.
 */
using System;

namespace zNTFS
{
    class _32Bit
    {
        public IDevice GetDevice(String name)
        {
            return new Device_x86(name);
        }
    }
}
