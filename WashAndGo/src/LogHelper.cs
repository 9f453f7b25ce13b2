/*
 * Sets up logging and rotates old log files at start. InitLogging must run before Logger or
 * ErrorHandler is used, since both are null until then. It first compresses and prunes the
 * numbered log files, then configures log4net from the application config. It then creates the
 * logger and builds the ErrorHandler with a version number taken from the assembly version.
 * LogCompress keeps at most a given number of gzip archives, moving older ones up one number for
 * each new file it compresses.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.IO.Compression;

using AbCommons;
using AbLogger;
using AbSettingsKeeper;
using AbWpfRegistration;
using GuiUtils;
using log4net;


namespace WashAndGo
{
    internal static class Log
    {
        private static ErrorHandler _errorHandler;
        private static log4net.ILog _logger;

        internal static ErrorHandler ErrorHandler { get { return _errorHandler; } }
        internal static log4net.ILog Logger { get { return _logger; } }

        internal static void InitLogging (Type type)
        {
            // Runs before log4net is configured, so this process's appenders have not yet opened
            // the files being moved or deleted; at most three archives are kept.
            LogCompress.CompressAndCleanup(3, Settings.ApplicationName);
            log4net.Config.XmlConfigurator.Configure();
            _logger = log4net.LogManager.GetLogger(type);

            // Builds "Major.Minor" and parses it with the invariant culture, so '.' is the
            // separator whatever the user's locale; version 3.2 gives 3.2f.
            float version = float.Parse(String.Format("{0}.{1}", App.GetVersion().Major, App.GetVersion().Minor), CultureInfo.InvariantCulture.NumberFormat);

            _errorHandler = new ErrorHandler(_logger, Settings.Language, Settings.ApplicationName, version, App.LicenseType, Settings.SettingsKeeper);
        }
    }

    internal class LogCompress
    {
        public static void CompressAndCleanup(int maxNo, String progName)
        {
            DateTime start = DateTime.Now;

            String logDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Obrotia\\" + progName + "\\log\\";
            // Only names beginning with "<progName>.log." count as numbered logs; a file named
            // just "<progName>.log" does not match.
            String prefix = progName + ".log.";

            DirectoryInfo di = new DirectoryInfo(logDir);
            int no = -1;

            if (di.Exists)
            {
                //Bestimmen, wie viele Dateien offen sind
                foreach (FileInfo fi in di.GetFiles())
                {
                    if (fi.Name.StartsWith(prefix) && !fi.Name.EndsWith(".gz"))
                    {
                        try
                        {
                            // Only the last character is parsed, so "x.log.12" counts as 2; a name
                            // ending in a non-digit throws and is skipped by the empty catch.
                            int tNo = Int32.Parse("" + fi.Name[fi.Name.Length -1]);
                            if (tNo > no) no = tNo;
                        }
                        catch (Exception e)
                        {

                        }
                    }
                }
            }

            // With no uncompressed file numbered 1 or higher, nothing is shifted or archived.
            if (no < 1)
            {
                return;
            }

            //Etwaig vorhandene gipp-Dateien verschieben
            for (int x = 0; x < no; x++)
            {
                // One shift per uncompressed file: counting down from maxNo, the top archive is
                // deleted and each other moves up one number, so no rename hits an existing name.
                // With maxNo 3 and no 2, the first pass deletes 3.gz and moves 2 to 3 and 1 to 2;
                // the second pass deletes 3.gz and moves 2 to 3.
                for (int y = maxNo; y > 0; y--)
                {
                    try
                    {
                        FileInfo tfi = new FileInfo(logDir + progName + ".log." + y + ".gz");
                        if (tfi.Exists)
                        {
                            if (y == maxNo) tfi.Delete();
                            else
                                tfi.MoveTo(logDir + progName + ".log." + (y + 1) + ".gz");
                        }
                    }
                    catch (Exception e)
                    {
                        //Ignore
                    }
                }
            }

            //Dateien komprimieren und löschen
            foreach (FileInfo fi in di.GetFiles())
            {
                if (fi.Name.StartsWith(prefix) && !fi.Name.EndsWith(".gz"))
                {
                    try
                    {
                        int i = Int32.Parse("" + fi.Name[fi.Name.Length - 1]);
                        // Files numbered above maxNo are deleted. Others are written to
                        // "<name>.gz", for example prog.log.1 to prog.log.1.gz, in a slot the
                        // shift above freed, and the original is deleted afterwards.
                        if (i > maxNo)
                        {
                            fi.Delete();
                        }
                        else
                        {
                            Compress(fi);
                            fi.Delete();
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }
            }
            {
                TimeSpan rest = DateTime.Now - start;
                System.Console.WriteLine("Compressed old log files in " + (int)rest.TotalMilliseconds + " milliseconds.");
            }
        }
        public static void Compress(FileInfo fi)
        {
            // Get the stream of the source file.
            using (FileStream inFile = fi.OpenRead())
            {
                // Create the compressed file.
                using (FileStream outFile = File.Create(fi.FullName + ".gz"))
                {
                    // Disposed before outFile, so the gzip trailer is written before the file
                    // closes.
                    using (GZipStream Compress = new GZipStream(outFile, CompressionMode.Compress))
                    {
                        // Copy the source file into
                        // the compression stream.
                        byte[] buffer = new byte[4096];
                        int numRead;
                        while ((numRead = inFile.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            Compress.Write(buffer, 0, numRead);
                        }
                    }
                }
            }
        }
    } 
}
