using System;
using WashAndGo.Api;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text;

namespace WashAndGo
{
    /// <summary>
    /// Puts the SQLite library matching the process architecture next to the executable. This has
    /// to happen before the library is first loaded, because it cannot be swapped afterwards.
    /// </summary>
    internal class Assembly32Or64Checker
    {
        /// <summary>
        /// Compares the Sqlite-dll based on the current application-architecture (32 /64bit)
        /// and, in case it does not match, overrides it in application directory.
        /// Both Sqlite32.dll and Sqlite64.dll are expected to exist (if the arch does not match).
        /// 
        /// This must be done before reading/writing to the database, because at run-time the dll 
        /// cannot be exchanged (any longer).
        /// </summary>
        private const string ASSEMBLY32_SUBDIR = @"Dll\x86";
        private const string ASSEMBLY64_SUBDIR = @"Dll\x64";



        /// <summary>
        /// Copies from Dll\x86 or Dll\x64, whichever matches the running architecture, into the
        /// startup folder. An empty or null name throws.
        /// </summary>
        public void ReplaceSqliteDllIfNeeded(string assemblyName, bool performBinaryCheckIfNeeded)
        {
            if (String.IsNullOrEmpty(assemblyName))
            {
                throw new ArgumentNullException("assemblyName");
            }


            string copyToSqliteDllPath = Path.Combine(Application.StartupPath, assemblyName);

            string copyFromSqliteDllPath32 = Path.Combine(Application.StartupPath, ASSEMBLY32_SUBDIR, assemblyName);
            string copyFromSqliteDllPath64 = Path.Combine(Application.StartupPath, ASSEMBLY64_SUBDIR, assemblyName);

            //based on current process-arch. CAUTION: if the process arch could be 'Any', using just Environment.Is64BitOperatingSystem would lead to inexact results.           
            string copyFromSqliteDllPath = Environment.Is64BitProcess ? copyFromSqliteDllPath64 : copyFromSqliteDllPath32;

            // Without a source file there is nothing to copy, and the existing library is left as
            // it is.
            if (!File.Exists(copyFromSqliteDllPath))
            { return; }


            FileInfo sourceFileInfo = new FileInfo(copyFromSqliteDllPath);
            var currentLength = sourceFileInfo.Length;

            FileInfo targetFileInfo = new FileInfo(copyToSqliteDllPath);
            // long.MinValue for a missing target can never equal a real length, so a missing
            // target is always copied.
            var lengthToOverwrite = targetFileInfo.Exists ? targetFileInfo.Length : long.MinValue;

            if (currentLength == lengthToOverwrite)
            {
                //if they have the same size, the dll/arch already match
                if(!performBinaryCheckIfNeeded || FilesAreBinaryEqual(targetFileInfo, sourceFileInfo))
                { return; }
            }

            // Overwrites the target in place.
            sourceFileInfo.CopyTo(targetFileInfo.FullName, true);
        }


        /// <summary>
        /// this is NECESSARY: some AntiVirus-software compress the dll, so that sizes match, but the content does not
        /// </summary>
        private static bool FilesAreBinaryEqual(FileInfo fiOriginal, FileInfo fiToBeUsed)
        {
            // Both files are read whole into memory for hashing.
            string originalMd5 = GetMd5HashFromFile(fiOriginal.FullName);
            string secondMd5 = GetMd5HashFromFile(fiToBeUsed.FullName);

            return originalMd5.Equals(secondMd5);
        }

        public static string GetMd5HashFromFile(string filename)
        {
            using (var md5 = new MD5CryptoServiceProvider())
            {
                var hash = md5.ComputeHash(File.ReadAllBytes(filename));
                var sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // Two lowercase hex digits per byte, so the 16-byte MD5 gives a 32-character
                    // string.
                    sb.Append(hash[i].ToString("x2"));
                }

                return sb.ToString();
            }
        }
    }
}
