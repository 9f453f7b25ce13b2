using System;
using System.IO;
using System.Linq;
using System.Text;

namespace ChuckCore.Perform.ActionSteps
{
    /// <summary>
    /// Reads the text of a file, which may be open in another program. The file stays open, for
    /// reading and shared, from the first GetContent until Dispose.
    /// </summary>
    public class ReadFileContentAction : IDisposable
    {
        private readonly FileInfo _file;
        private FileStream _stream;
        private string _content;

        public ReadFileContentAction(FileInfo file)
        {
            _file = file;
        }

        /// <summary>
        /// The encoding found by GetContent: that of the byte order mark, else the system's.
        /// </summary>
        public Encoding Encoding { get; private set; }

        /// <summary>
        /// True when the file starts with the byte order mark of Encoding.
        /// </summary>
        public bool HasPreamble { get; private set; }

        public string GetContent()
        {
            if (_content != null)
                return _content;
            _stream = new FileStream(_file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            var bytes = new byte[_stream.Length];
            var read = 0;
            while (read < bytes.Length)
            {
                var n = _stream.Read(bytes, read, bytes.Length - read);
                if (n == 0) break;
                read += n;
            }
            using (var reader = new StreamReader(new MemoryStream(bytes, 0, read), Encoding.Default, true))
            {
                _content = reader.ReadToEnd();
                Encoding = reader.CurrentEncoding;
            }
            var preamble = Encoding.GetPreamble();
            HasPreamble = preamble.Length > 0 && read >= preamble.Length && bytes.Take(preamble.Length).SequenceEqual(preamble);
            return _content;
        }

        public void Dispose()
        {
            if (_stream != null)
                _stream.Dispose();
        }
    }
}
