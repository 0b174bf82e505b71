using System;
using System.IO;

namespace TALDAVIA.DC.CSV
{
    /// <summary>
    /// The archive the writer fills: one zip file whose entries are written one at a time through
    /// CreateSubStream. The zip work itself is done by SharpZipLib. A non-empty password protects
    /// every entry of the archive.
    /// </summary>
    public class ZipOutputStream
    {
        private ICSharpCode.SharpZipLib.Zip.ZipOutputStream _zip;

        public ZipOutputStream(string fileName, string password, string comment)
        {
            _zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(fileName));
            _zip.SetComment(comment);
            if (!string.IsNullOrEmpty(password))
                _zip.Password = password;
        }

        /// <summary>
        /// Starts a new entry and returns the stream its text is written to. Closing that stream
        /// finishes the entry, which must happen before the next entry is started.
        /// </summary>
        public Stream CreateSubStream(string entryName, bool encrypt)
        {
            _zip.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(entryName));
            return new SubStream(_zip);
        }

        public void Flush()
        {
            _zip.Flush();
        }

        /// <summary>
        /// Writes the archive's central directory and closes the file.
        /// </summary>
        public void Close()
        {
            _zip.Finish();
            _zip.Close();
        }

        /// <summary>
        /// Write-only view of the current entry; closing it closes the entry, not the archive.
        /// </summary>
        private class SubStream : Stream
        {
            private ICSharpCode.SharpZipLib.Zip.ZipOutputStream _zip;

            public SubStream(ICSharpCode.SharpZipLib.Zip.ZipOutputStream zip)
            {
                _zip = zip;
            }

            public override bool CanRead { get { return false; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return _zip != null; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                _zip.Write(buffer, offset, count);
            }

            public override void Flush()
            {
                _zip.Flush();
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && _zip != null)
                {
                    _zip.CloseEntry();
                    _zip = null;
                }
                base.Dispose(disposing);
            }

            public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }
    }
}
