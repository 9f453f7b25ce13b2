using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Ionic.Zip;

namespace WashAndGo.Api
{
    /// <summary>
    /// Record of one clean. Save writes it as &lt;backup&gt;.xml beside the backup archive, together
    /// with the protocol for the user, zipped as &lt;backup&gt;.txt.zip or &lt;backup&gt;.pdf.zip.
    /// </summary>
    public class CleanProtocol
    {
        /// <summary>
        /// FormPath looks for "*.bk.xml", so a record is listed again only when BackupFilePath ends
        /// in ".bk".
        /// </summary>
        private const string RECORD_EXTENSION = ".xml";

        public CleanProtocol()
        {
            Lines = new List<string>();
        }

        /// <summary>
        /// Raised after any protocol was saved, with the protocol as sender.
        /// </summary>
        public static event EventHandler CleanProtocolSaved;

        public DateTime Time { get; set; }
        public double FileGarbageMegaBytes { get; set; }
        public long TracesCount { get; set; }
        public string BackupFilePath { get; set; }
        public bool HasUserDefinedPassword { get; set; }

        /// <summary>
        /// XmlIgnore members are not kept in the record. A protocol read back has type 0
        /// (PDF_Protocol), IsGerman false and empty Lines.
        /// </summary>
        [XmlIgnore]
        public ProtocolsType ProtocolsType { get; set; }

        [XmlIgnore]
        public bool IsGerman { get; set; }

        /// <summary>
        /// Body of the protocol: application names, each followed by the traces removed.
        /// </summary>
        [XmlIgnore]
        public List<string> Lines { get; private set; }

        [XmlIgnore]
        public bool HasBackup
        {
            // False both when the archive was deleted and when no backup was written.
            get { return !string.IsNullOrEmpty(BackupFilePath) && File.Exists(BackupFilePath); }
        }

        /// <summary>
        /// The zipped protocol to show, the PDF one if there is one; empty when there is none.
        /// </summary>
        [XmlIgnore]
        public string PdfFile
        {
            get
            {
                // The PDF is preferred over the text. The result is empty when neither zip exists.
                foreach (string file in new[] { BackupFilePath + ".pdf.zip", BackupFilePath + ".txt.zip" })
                {
                    if (File.Exists(file))
                    {
                        return file;
                    }
                }
                return "";
            }
        }

        public void Save()
        {
            // The folder is created here because without a backup nothing else has made it.
            Directory.CreateDirectory(Path.GetDirectoryName(BackupFilePath));
            if (ProtocolsType == ProtocolsType.PDF_Protocol)
            {
                // The temporary file is named after the backup and deleted once it is zipped.
                string pdf = Path.Combine(Path.GetTempPath(), Path.GetFileName(BackupFilePath) + ".pdf");
                PdfProtocol.Write(GetText(), pdf);
                ZipSingleFile(pdf, BackupFilePath + ".pdf.zip");
            }
            else if (ProtocolsType == ProtocolsType.Text_Protocol)
            {
                string text = Path.Combine(Path.GetTempPath(), Path.GetFileName(BackupFilePath) + ".txt");
                File.WriteAllLines(text, GetText().ToArray(), Encoding.UTF8);
                ZipSingleFile(text, BackupFilePath + ".txt.zip");
            }
            // The record is written for every type, No_Protocol too, so FormPath still lists the
            // clean.
            var serializer = new XmlSerializer(typeof(CleanProtocol));
            using (var stream = File.Create(BackupFilePath + RECORD_EXTENSION))
            {
                serializer.Serialize(stream, this);
            }
            // Copied first, so an unsubscribe between the check and the call cannot leave null.
            var handler = CleanProtocolSaved;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private List<string> GetText()
        {
            var text = new List<string>
            {
                IsGerman ? "Bereinigungsprotokoll" : "Clean protocol",
                (IsGerman ? "Zeit: " : "Time: ") + Time,
                (IsGerman ? "Spuren: " : "Traces: ") + TracesCount.ToString("N0"),
                (IsGerman ? "Datenmüll: " : "File garbage: ") + FileGarbageMegaBytes.ToString("N2") + " MB",
                (IsGerman ? "Sicherung: " : "Backup: ") + (HasBackup ? BackupFilePath : "-"),
                "",
            };
            // Five header lines and a blank line come before the body.
            text.AddRange(Lines);
            return text;
        }

        private static void ZipSingleFile(string file, string zipFile)
        {
            using (var zip = new ZipFile())
            {
                // An empty directory puts the file at the top of the archive. OpenZippedProtocol
                // then finds it under its bare file name.
                zip.AddFile(file, "");
                zip.Save(zipFile);
            }
            // The temporary file is deleted only after the zip was saved.
            File.Delete(file);
        }

        /// <summary>
        /// All protocols saved in the folder, oldest first.
        /// </summary>
        public static List<CleanProtocol> FormPath(Uri folder)
        {
            var protocols = new List<CleanProtocol>();
            if (!Directory.Exists(folder.LocalPath))
            {
                return protocols;
            }
            var serializer = new XmlSerializer(typeof(CleanProtocol));
            foreach (string file in Directory.GetFiles(folder.LocalPath, "*.bk" + RECORD_EXTENSION))
            {
                using (var stream = File.OpenRead(file))
                {
                    // A record that cannot be deserialized throws out of FormPath.
                    protocols.Add((CleanProtocol)serializer.Deserialize(stream));
                }
            }
            return protocols.OrderBy(protocol => protocol.Time).ToList();
        }

        /// <summary>
        /// Unpacks the protocol into the temporary folder and opens it with its program.
        /// </summary>
        public static void OpenZippedProtocol(string zipFile)
        {
            using (var zip = ZipFile.Read(zipFile))
            {
                // First throws when the archive holds no file.
                var entry = zip.Entries.First(item => !item.IsDirectory);
                // Overwriting lets the same protocol be opened again.
                entry.Extract(Path.GetTempPath(), ExtractExistingFileAction.OverwriteSilently);
                // Shell execute opens the file with the program registered for its extension.
                Process.Start(new ProcessStartInfo(Path.Combine(Path.GetTempPath(), entry.FileName)) { UseShellExecute = true });
            }
        }

        public void OpenZippedProtocol()
        {
            if (!string.IsNullOrEmpty(PdfFile))
            {
                OpenZippedProtocol(PdfFile);
            }
        }

        public void DeleteBackup()
        {
            if (HasBackup)
            {
                File.Delete(BackupFilePath);
            }
        }

        public Restore Restore()
        {
            return new Restore(this);
        }
    }
}
