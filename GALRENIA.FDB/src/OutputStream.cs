using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace TALDAVIA.DC.FDB
{
    /// <summary>
    /// The output file: a zip archive holding one entry per sub stream. Only one sub stream is open
    /// at a time; creating the next one closes the previous entry. Entries created with encrypt
    /// are protected with the password, the others are stored readable.
    /// </summary>
    public class OutputStream
    {
        private readonly ZipOutputStream _zip;
        private readonly string _password;
        private SubStream _current;

        public OutputStream(string aPath, string aPassword)
        {
            _zip = new ZipOutputStream(File.Create(aPath));
            _password = aPassword;
        }

        public Stream CreateSubStream(string aName, bool aEncrypt)
        {
            CloseSubStream(_current);

            // The archive encrypts an entry when a password is set at the time the entry starts.
            _zip.Password = aEncrypt ? _password : null;
            _zip.PutNextEntry(new ZipEntry(aName));

            _current = new SubStream(this);
            return _current;
        }

        private void CloseSubStream(SubStream aSubStream)
        {
            if (aSubStream != null && aSubStream == _current)
            {
                _zip.CloseEntry();
                _current = null;
            }
        }

        public void Close()
        {
            CloseSubStream(_current);
            _zip.Finish();
            _zip.Close();
        }

        /// <summary>
        /// One entry of the output file, write only. Closing it ends the entry; the archive stays
        /// open.
        /// </summary>
        public class SubStream : Stream
        {
            private readonly OutputStream _owner;

            internal SubStream(OutputStream aOwner)
            {
                _owner = aOwner;
            }

            public long BytesWritten { get; private set; }

            public override bool CanRead { get { return false; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return _owner._current == this; } }
            public override long Length { get { return BytesWritten; } }

            public override long Position
            {
                get { return BytesWritten; }
                set { throw new NotSupportedException(); }
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (!CanWrite)
                { throw new ObjectDisposedException(GetType().Name); }
                _owner._zip.Write(buffer, offset, count);
                BytesWritten += count;
            }

            public override void Flush()
            {
                if (CanWrite)
                { _owner._zip.Flush(); }
            }

            public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                { _owner.CloseSubStream(this); }
                base.Dispose(disposing);
            }
        }
    }
}
