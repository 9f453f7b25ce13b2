/*
 * The static constructor runs before the first use of NTFS. It copies the embedded boost_thread
 * DLL that matches the process bitness into the application's base directory. GetDevice then
 * chooses the 32-bit or 64-bit device wrapper using the same pointer-size test.
 */
using System;

namespace zNTFS
{
    public static class NTFS
    {
        static NTFS()
        {
            string name = null;
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so the embedded resource
            // matches the running process.
            if (IntPtr.Size == 4)
            {
                name = "zNTFS.boost_thread-vc100-mt-1_46_1.dll_x86";
            }
            else
            {
                name = "zNTFS.boost_thread-vc100-mt-1_46_1.dll_x64";
            }
            // File.Create overwrites any existing file at this path.
            string tempFile = AppDomain.CurrentDomain.BaseDirectory + "boost_thread-vc100-mt-1_46_1.dll";
            using (System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                using (System.IO.FileStream destStream = System.IO.File.Create(tempFile))
                {
                    int read = 0;
                    byte[] buf = new byte[2048];
                    // The copy runs in 2048-byte chunks until Read returns 0. The last Write then
                    // writes no bytes.
                    do
                    {
                        read = stream.Read(buf, 0, buf.Length);
                        destStream.Write(buf, 0, read);
                    } while (read > 0);
                }
                
            }
        }

        public static IDevice GetDevice(string name)
        {
            // return 32Bit or 64bit
            if (System.IntPtr.Size > 4)
            {
                return new _64Bit().GetDevice(name);
            }

            // standard return value is 32Bit
            return new _32Bit().GetDevice(name);
        }
    }
}
